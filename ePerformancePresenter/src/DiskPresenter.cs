/*
 * Polls the six disk clean-up totals (temporary internet files, temporary system files, recycle
 * bin, cookies, recently accessed URLs, saved passwords) from an IDiskModel and reports each one
 * to subscribers as a DiskPresenterUpdateItem with a long value. Updates arrive by two routes. The
 * model's own update events are relayed at once from construction onward. A five-second timer,
 * running only between StartQuery and StopQuery, queues one item per tick onto ManagedThreadPool,
 * where updateValue reads the current value and raises the event. AttachUpdateEvent also replays
 * the current totals to a newly attached handler. The presenter's lock on this guards the query
 * flag, value reads and handler list changes.
 */
using System;
using ePerformance.Model;
using ePerformance.Model.Interface;
using System.Threading;
using System.Timers;
using ePerformance.Library;

namespace ePerformance.Presenter
{
    /// <summary>
    /// Disk presenter's update event handler definition
    /// </summary>
    public delegate void DiskPresenterUpdateEventHandler(
        DiskPresenterUpdateItem item, long SizeOrNumber);

    /// <summary>
    /// DiskPresenter.DiskPresenterUpdateEvent update item
    /// </summary>
    public enum DiskPresenterUpdateItem
    {
        /// <summary>
        /// Values come in pairs: each even value reports a size or count for one category, and the
        /// odd value after it marks the end of emptying that category.
        /// </summary>
        TmpInternetFiles = 0,
        EndOfEmptyTmpInternetFiles = 1,
        TmpSystemFiles = 2, 
        EndOfEmptyTmpSystemFiles = 3,
        InternetCookies = 4,
        EndOfEmptyInternetCookies = 5,
        RecycleBinFiles = 6,
        EndOfEmptyRecycleBinFiles = 7,
        RecentlyAccessedURLs = 8,
        EndOfEmptyRecentlyAccessedURLs = 9,
        SavedInternetPWDs = 10,
        EndOfEmptySavedInternetPWDs = 11,
    }

    /// <summary>
    /// Disk Presenters
    /// </summary>
    public class DiskPresenter
    {

        /// <summary>
        /// The retrieve period
        /// </summary>
        private readonly int updateTimerInterval = 5000; //ms

        /// <summary>
        /// Used for query disk's spec
        /// </summary>
        private IDiskModel disk;

        /// <summary>
        /// Used for multi-thread control
        /// </summary>
        private WaitCallback cb;

        /// <summary>
        /// Used for sequence control for queries
        /// </summary>
        private System.Timers.Timer updateTimer;

        /// <summary>
        /// Backing flag for the query state
        /// </summary>
        private bool _queryStarted;

        /// <summary>
        /// Index of the next item to query
        /// </summary>
        private int updateCounter;

        /// <summary>
        /// Update notify event
        /// </summary>
        private DiskPresenterUpdateEventHandler panelUpdateEvent;
        /// <summary>
        /// Both accessors are Synchronized, so on an instance they take the same lock on this that
        /// AttachUpdateEvent, updateValue and queryStarted use.
        /// </summary>
        public event DiskPresenterUpdateEventHandler DiskPresenterUpdateEvent
        {
            [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                panelUpdateEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                panelUpdateEvent -= value;
            }

        }

        /// <summary>
        /// Using default dist model as parameter
        /// </summary>
        public DiskPresenter()
        {
            // Passing null makes initDiskPresenter build a default DiskModel.
            initDiskPresenter(null);
        }

        public DiskPresenter(IDiskModel disk)
        {
            initDiskPresenter(disk);
        }

        /// <summary>
        /// Wires the model, the work-item callback and the polling timer. Any handler subscribed
        /// later is reached through panelUpdateEvent, which every path reads at the moment it
        /// fires.
        /// </summary>
        private void initDiskPresenter(IDiskModel diskModel)
        {
            if (diskModel == null)
            {
                this.disk = new DiskModel();
            }
            else
            {
                this.disk = diskModel;
            }

            // This subscription starts relaying model events immediately, even before StartQuery,
            // so completion events from Empty* calls reach subscribers without polling.
            this.disk.DiskModelUpdateEvent +=
                new ePerformance.Model.Interface.DiskModelUpdateEventHandler(
                disk_DiskModelUpdateEvent);

            // One WaitCallback is built here and reused for every queued item. The item itself is
            // passed as the work-item state.
            this.cb = new WaitCallback(this.updateValue);

            // A System.Timers.Timer raises Elapsed on thread-pool threads, so updateTimer_Elapsed
            // runs off the caller's thread.
            this.updateTimer = new System.Timers.Timer();
            this.updateTimer.Interval = this.updateTimerInterval;
            this.updateTimer.Elapsed += 
                new System.Timers.ElapsedEventHandler(updateTimer_Elapsed);
            // Polling stays off until StartQuery enables it.
            this.updateTimer.Enabled = false;
        }

        /// <summary>
        /// Every read and write of the flag takes the lock on this.
        /// </summary>
        private bool queryStarted
        {
            get
            {
                bool started;

                //lock read
                lock (this)
                {   started = this._queryStarted;   }
                return started;
            }

            set
            {
                //lock write
                lock (this)
                {   _queryStarted = value;   }
            }
        }

        /// <summary>
        /// Set the query flag to begin the query sequence
        /// According to the flag state, begin/end the query timer
        /// </summary>
        public void StartQuery()
        {
            // The timer is enabled only on a stopped-to-started change. A repeated StartQuery just
            // sets the flag again.
            if (queryStarted == false)
            {
                //start updating
                updateTimer.Enabled = true;
            }
            queryStarted = true;
        }

        /// <summary>
        /// Set the query flag to stop the query sequence
        /// Stop the query timer
        /// </summary>
        public void StopQuery()
        {
            // Stopping does not reset updateCounter, so a later StartQuery resumes the cycle at
            // the item where it paused.
            if (queryStarted == true)
            {
                //stop updating
                this.updateTimer.Enabled = false;
            }
            queryStarted = false;
        }

        /// <summary>
        /// Post a current value to client in case it is required
        /// This can be happen before query activated
        /// </summary>
        public void AttachUpdateEvent(DiskPresenterUpdateEventHandler h)
        {
            // The handler is added under the same lock as the event accessors. Adding a handler
            // that is already attached adds a second copy.
            lock (this)
            {   this.panelUpdateEvent += h;   }

            // check if there are handler we've just attached and disk ready            
            if (this.panelUpdateEvent != null)
            {
                // The search for h covers the whole invocation list. Delegate equality compares
                // target and method, so the first matching entry triggers the replay. That replay
                // happens once, even when h is attached twice.
                Delegate[] list = this.panelUpdateEvent.GetInvocationList();
               
                foreach(Delegate handler in list)
                {
                    DiskPresenterUpdateEventHandler phandler =
                        handler as DiskPresenterUpdateEventHandler;

                    // When the disk is not Ready nothing is replayed, and the handler gets values
                    // later through polling or model events. A null h matches no entry.
                    if (phandler != null && 
                        phandler.Equals(h) && this.disk.Ready)
                    {
                        // The six current totals are pushed synchronously on the caller's thread,
                        // outside the lock, in this order: internet files, system files, recycle
                        // bin, cookies, URLs, passwords.
                        phandler(DiskPresenterUpdateItem.TmpInternetFiles,
                            this.TmpInternetFilesSize);
                        phandler(DiskPresenterUpdateItem.TmpSystemFiles,
                            this.TmpSystemFilesSize);
                        phandler(DiskPresenterUpdateItem.RecycleBinFiles,
                            this.RecycleBinSize);
                        phandler(DiskPresenterUpdateItem.InternetCookies,
                            this.InternetCookiesNumber);
                        phandler(DiskPresenterUpdateItem.RecentlyAccessedURLs,
                            this.RecentlyAccessedURLsNumber);
                        phandler(DiskPresenterUpdateItem.SavedInternetPWDs,
                            this.SavedInternetPWDsNumber);
                        // Returning after the first match stops a duplicate registration of h from
                        // being replayed twice.
                        return;
                    }
                }                
            }
        }

        /// <summary>
        /// Accept the update query
        /// </summary>
        /// <param name="state"></param>
        private void updateValue(Object state)
        {
            // A null state is ignored. Queued work from updateTimer_Elapsed always carries a boxed
            // DiskPresenterUpdateItem.
            if (state == null)
            {
                return;
            }

            // An unbox cast; the state must be a boxed DiskPresenterUpdateItem.
            DiskPresenterUpdateItem item = (DiskPresenterUpdateItem) state;
            // The value -1 means "nothing to report". Odd (EndOfEmpty) items fall to the default
            // case and keep -1, so they are never published from here. A model value of exactly -1
            // is also suppressed.
            long value = -1;
            // The model read happens under the lock on this, so it does not run alongside a
            // handler add or remove or a queryStarted access.
            lock (this)
            {
                switch (item)
                {
                    case DiskPresenterUpdateItem.TmpInternetFiles:
                        value = this.TmpInternetFilesSize;
                        break;

                    case DiskPresenterUpdateItem.TmpSystemFiles:
                        value = this.TmpSystemFilesSize;
                        break;

                    case DiskPresenterUpdateItem.RecycleBinFiles:
                        value = this.RecycleBinSize;
                        break;

                    case DiskPresenterUpdateItem.InternetCookies:
                        value = this.InternetCookiesNumber;
                        break;

                    case DiskPresenterUpdateItem.RecentlyAccessedURLs:
                        value = this.RecentlyAccessedURLsNumber;
                        break;

                    case DiskPresenterUpdateItem.SavedInternetPWDs:
                        value = this.SavedInternetPWDsNumber;
                        break;

                    default:
                        break;
                }
            }
            // Copying the delegate to a local first means a handler removed after the null check
            // cannot leave a null delegate to invoke.
            DiskPresenterUpdateEventHandler handler = this.panelUpdateEvent;
            if (value != -1 && handler != null)
            {
                handler(item, value);
            }
        }

        /// <summary>
        /// QUery. It should be automatically enabled once disk is ready
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void updateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // While the disk is not Ready the tick is skipped without advancing updateCounter, so
            // polling later resumes on the same item.
            if (this.disk.Ready == false)
            {
                return;
            }

            //quuery item selection
            DiskPresenterUpdateItem item;
            // updateCounter selects one item per tick, cycling 0 to 5.
            switch (this.updateCounter)
            {
                case 0:
                    item = DiskPresenterUpdateItem.TmpInternetFiles;
                    break;

                case 1:
                    item = DiskPresenterUpdateItem.TmpSystemFiles;
                    break;

                case 2:
                    item = DiskPresenterUpdateItem.RecycleBinFiles;
                    break;

                case 3:
                    item = DiskPresenterUpdateItem.InternetCookies;
                    break;

                case 4:
                    item = DiskPresenterUpdateItem.RecentlyAccessedURLs;
                    break;

                case 5:
                    item = DiskPresenterUpdateItem.SavedInternetPWDs;
                    break;

                // Counter value 6 resets the cycle and queues nothing on that tick. A full round
                // therefore takes seven ticks, or 35 s at the 5000 ms interval. Example: at
                // counter 5 SavedInternetPWDs is queued and the counter becomes 6. The next tick
                // resets it to 0, and the tick after that queues TmpInternetFiles.
                default:
                    this.updateCounter = 0;
                    return;

            }

            // The read and the event raise happen on a pool thread in updateValue. Handlers
            // therefore run on that thread, not on the timer thread.
            ManagedThreadPool.QueueUserWorkItem(this.cb, item);
            // The counter advances only after an item is queued. The reset path returns before
            // this line.
            this.updateCounter++;
        }

        /// <summary>
        /// The call back raised by worker
        /// </summary>
        /// <param name="item"></param>
        /// <param name="SizeOrNumber"></param>
        private void disk_DiskModelUpdateEvent(
            DiskModelUpdateItem item, long SizeOrNumber)
        {
            // Each model item maps one-to-one onto a presenter item: plain items become the
            // matching size or count item, and each *Finish item becomes the matching EndOfEmpty*
            // item. The value passes through unchanged, on whatever thread the model raises its
            // event. Unknown items are dropped.
            switch (item)
            {
                case DiskModelUpdateItem.TmpInternetFiles:
                    if (this.panelUpdateEvent != null)
                    {
                        this.panelUpdateEvent(
                            DiskPresenterUpdateItem.TmpInternetFiles, 
                            SizeOrNumber);
                    }
                    break;

                // Completion of an Empty* run is announced only through this relay, because
                // updateValue never publishes the odd items.
                case DiskModelUpdateItem.TmpInternetFilesFinish:
                    if (this.panelUpdateEvent != null)
                    {
                        this.panelUpdateEvent(
                            DiskPresenterUpdateItem.EndOfEmptyTmpInternetFiles,
                            SizeOrNumber);
                    }
                    break;

                case DiskModelUpdateItem.TmpSystemFiles:
                    if (this.panelUpdateEvent != null)
                    {
                        this.panelUpdateEvent(
                            DiskPresenterUpdateItem.TmpSystemFiles, SizeOrNumber);
                    }
                    break;

                case DiskModelUpdateItem.TmpSystemFilesFinish:
                    if (this.panelUpdateEvent != null)
                    {
                        this.panelUpdateEvent(
                            DiskPresenterUpdateItem.EndOfEmptyTmpSystemFiles,
                            SizeOrNumber);
                    }
                    break;

                case DiskModelUpdateItem.RecycleBin:
                    if (this.panelUpdateEvent != null)
                    {
                        this.panelUpdateEvent(
                            DiskPresenterUpdateItem.RecycleBinFiles, SizeOrNumber);
                    }
                    break;

                case DiskModelUpdateItem.RecycleBinFinish:
                    if (this.panelUpdateEvent != null)
                    {
                        this.panelUpdateEvent(
                            DiskPresenterUpdateItem.EndOfEmptyRecycleBinFiles,
                            SizeOrNumber);
                    }
                    break;

                case DiskModelUpdateItem.InternetCookies:
                    if (this.panelUpdateEvent != null)
                    {
                        this.panelUpdateEvent(
                            DiskPresenterUpdateItem.InternetCookies, SizeOrNumber);
                    }
                    break;

                case DiskModelUpdateItem.InternetCookiesFinish:
                    if (this.panelUpdateEvent != null)
                    {
                        this.panelUpdateEvent(
                            DiskPresenterUpdateItem.EndOfEmptyInternetCookies, 
                            SizeOrNumber);
                    }
                    break;

                case DiskModelUpdateItem.RecentlyAccessedURLs:
                    if (this.panelUpdateEvent != null)
                    {
                        this.panelUpdateEvent(
                            DiskPresenterUpdateItem.RecentlyAccessedURLs,
                            SizeOrNumber);
                    }
                    break;

                case DiskModelUpdateItem.RecentlyAccessedURLsFinish:
                    if (this.panelUpdateEvent != null)
                    {
                        this.panelUpdateEvent(
                            DiskPresenterUpdateItem.EndOfEmptyRecentlyAccessedURLs,
                            SizeOrNumber);
                    }
                    break;

                case DiskModelUpdateItem.SavedInternetPWDs:
                    if (this.panelUpdateEvent != null)
                    {
                        this.panelUpdateEvent(
                            DiskPresenterUpdateItem.SavedInternetPWDs, SizeOrNumber);
                    }
                    break;

                case DiskModelUpdateItem.SavedInternetPWDsFinish:
                    if (this.panelUpdateEvent != null)
                    {
                        this.panelUpdateEvent(
                            DiskPresenterUpdateItem.EndOfEmptySavedInternetPWDs,
                            SizeOrNumber);
                    }
                    break;

                default:
                    break;
            }
        }

        /// <summary>
        /// Temporary internet files files total size
        /// </summary>
        public long TmpInternetFilesSize
        {
            get
            {
                // None of these properties cache anything. Each read asks the model at the time of
                // the call, and updateValue and AttachUpdateEvent both go through them.
                return this.disk.TmpInternetFilesSize;
            }
        }

        /// <summary>
        /// Temporary system files total size
        /// </summary>
        public long TmpSystemFilesSize
        {
            get
            {
                return this.disk.TmpSystemFilesSize;
            }
        }

        /// <summary>
        /// Internet Cookies files total number
        /// </summary>
        public long InternetCookiesNumber
        {
            get
            {
                return this.disk.InternetCookiesNumber;
            }
        }
        
        /// <summary>
        /// RecycleBin total size
        /// </summary>
        public long RecycleBinSize
        {
            get
            {
                return this.disk.RecycleBinSize;
            }
        }

        /// <summary>
        /// The total URLS number recently accessed
        /// </summary>
        public long RecentlyAccessedURLsNumber
        {
            get
            {
                return this.disk.RecentlyAccessedURLsNumber;
            }
        }

        /// <summary>
        /// The total URLS number saved passwords (auto-complete included)
        /// </summary>
        public long SavedInternetPWDsNumber
        {
            get
            {
                return this.disk.SavedInternetPWDsNumber;
            }
        }


        #region Clean resource functions


        /// <summary>
        /// Empty Temporary internet files files
        /// </summary>
        public void EmptyTmpInternetFiles(bool thread)
        {
            // The thread flag is passed to the model unchanged. When the model raises its *Finish
            // event, disk_DiskModelUpdateEvent forwards it as the matching EndOfEmpty* item.
            this.disk.EmptyTmpInternetFiles(thread);
        }

        /// <summary>
        /// Empty temporary system files
        /// </summary>
        public void EmptyTmpSystemFiles(bool thread)
        {
            this.disk.EmptyTmpSystemFiles(thread);
        }

        /// <summary>
        /// Empty Internet Cookies files 
        /// </summary>
        public void EmptyInternetCookies(bool thread)
        {
            this.disk.EmptyInternetCookies(thread);
        }

        /// <summary>
        /// Empty RecycleBin
        /// </summary>
        public void EmptyRecycleBin(bool thread)
        {
            this.disk.EmptyRecycleBin(thread);
        }

        /// <summary>
        /// Empty reset accessed URLS
        /// </summary>
        public void EmptyRecentlyAccessedURLs(bool thread)
        {
            this.disk.EmptyRecentlyAccessedURLs(thread);
        }

        /// <summary>
        /// Empty saved internet pwds (auto-complete included)
        /// </summary>
        public void EmptySavedInternetPwds(bool thread)
        {
            // The presenter method name uses "Pwds", but it forwards to the model's
            // EmptySavedInternetPWDs.
            this.disk.EmptySavedInternetPWDs(thread);
        }

        #endregion

    }
}
