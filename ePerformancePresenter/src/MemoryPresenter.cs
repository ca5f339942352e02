using ePerformance.Model;
using System;
using ePerformance.Model.Interface;
using System.Timers;

namespace ePerformance.Presenter
{
    /// <summary>
    /// Provide some main interface for main window
    /// For update memory usage, notify delegate will call by timer's event
    /// IsConnected is used for split logic for sending Service Ready flag
    /// </summary>
    public delegate void MemoryPresenterUpdateEventHandler(
        object sender, MemoryPresenterUpdateItem item);

    /// <summary>
    /// Values mirror the model's update items, but the two sets are mapped case by case in
    /// memory_MemoryModelUpdateEvent, not by number.
    /// </summary>
    public enum MemoryPresenterUpdateItem
    {
        MemoryUsageChange  = 0,
        AutoMemOptStateChange = 1,
        AutoInformStateChange = 2,
        EndOfFreeMemory = 3
    }

    /// <summary>
    /// Wraps an IMemoryModel for the main window. It raises MemoryUsageChange once a second from
    /// its own timer and relays the model's state changes. It sends the ready signal once, the
    /// first time the service is seen as connected.
    /// </summary>
    public class MemoryPresenter
    {

        /// <summary>
        /// The model to accept view's requestment like free memory
        /// </summary>
        private IMemoryModel memory;

        /// <summary>
        /// Used for auto memory information refersh
        /// </summary>
        private System.Timers.Timer updateTimer;

        /// <summary>
        /// Record the request for service ready notification
        /// </summary>
        private bool ServiceReady;

        /// <summary>
        /// UpdateEvent is used to announce UI for memory usage change
        /// </summary>
        private MemoryPresenterUpdateEventHandler panelUpdateEvent;
        /// <summary>
        /// Accessors are synchronized so that subscribing and unsubscribing from different threads
        /// cannot lose a handler during the delegate combine.
        /// </summary>
        public event MemoryPresenterUpdateEventHandler MemoryPresenterUpdateEvent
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
        /// UpdateReadyFlagEvent is used to announce view that model is ready
        /// </summary>
        private System.EventHandler panelReadyEvent;
        /// <summary>
        /// Raised once per connection sequence, not per tick. If nobody is subscribed when the
        /// service connects, it is raised later, once a handler is present.
        /// </summary>
        public event System.EventHandler MemoryPresenterUpdateReadyFlagEvent
        {
            [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                panelReadyEvent += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(
            System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                panelReadyEvent -= value;
            }

        }

        private bool isConnected = false; 

        /// <summary>
        /// Returns the flag maintained by the ServiceConnected and ServiceDisConnected events, not
        /// a value read from the model on each call.
        /// </summary>
        public bool IsConnected
        {
            get
            {
                if (memory != null)
                {   
                    bool modelConnected = memory.IsConnected;
                }
                return isConnected;
            }
        }

        /// <summary>
        /// Using default MemoryModel as parameter
        /// </summary>
        public MemoryPresenter()
        {
            // A null model makes initMemoryPresenter build the default MemoryModel.
            initMemoryPresenter(null);
        }

        /// <summary>
        /// Init with memoryModel as parameter, for test propose
        /// </summary>
        public MemoryPresenter(IMemoryModel memory)
        {
            initMemoryPresenter(memory);
        }

        /// <summary>
        /// Construct and init 
        /// </summary>
        private void initMemoryPresenter(IMemoryModel memoryModel)
        {
            //get memory obj
            if ( memoryModel == null )
            {
                this.memory = new MemoryModel();
            }
            else
            {
                this.memory = memoryModel;
            }

            // Subscribe before the timer starts, so connection events are not missed while the
            // first ticks run.
            this.memory.MemoryModelUpdateEvent += 
                new ePerformance.Model.Interface.MemoryModelUpdateEventHandler(
                memory_MemoryModelUpdateEvent);

            //start update timer
            this.updateTimer = new System.Timers.Timer();
            // A 1000 ms period means the UI gets a MemoryUsageChange about once per second, on top
            // of any raised by the model.
            this.updateTimer.Interval = 1000; //ms
            this.updateTimer.Elapsed += 
                new System.Timers.ElapsedEventHandler(updateTimer_Elapsed);
            // The timer starts here, so ticks begin as soon as the presenter is constructed.
            // System.Timers.Timer raises Elapsed on a thread-pool thread, so handlers are not
            // called on the UI thread.
            this.updateTimer.Start();
        }

        /// <summary>
        /// Raise update event
        /// </summary>
        private void updateTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            //issue memory model's update routine
            if (this.memory != null)
            {
                // ServiceReady is set only once, at the first tick that sees the connection. After
                // that, only the resend branch can raise the ready event.
                if (ServiceReady == false)
                {
                    if (IsConnected)
                    {
                        if (panelReadyEvent != null)
                        {
                            panelReadyEvent(this, new EventArgs());
                        }
                        else
                        {
                            //mark resend flag
                            shouldResendReady = true;
                        }
                        // Set even when no handler received the signal. In that case
                        // shouldResendReady carries the pending notification to later ticks.
                        ServiceReady = true;
                    }

                }
                else if (shouldResendReady == true)
                {
                    // The resend is retried on each tick until a handler exists, and then it
                    // happens exactly once.
                    System.EventHandler readyHandler = panelReadyEvent;
                    if (readyHandler != null)
                    {
                        readyHandler(this, new EventArgs());
                        shouldResendReady = false;
                    }
                }

                
            }

            //keep refreshing
            MemoryPresenterUpdateEventHandler updateHandler = panelUpdateEvent;
            if (updateHandler != null)
            {
                // Raised on every tick regardless of connection state, so a subscriber may read
                // AvailPhysicalMemory before the service is ready.
                updateHandler(this, 
                    MemoryPresenterUpdateItem.MemoryUsageChange);
            }
        }

        /// <summary>
        /// Memory model's update event
        /// </summary>
        private void memory_MemoryModelUpdateEvent(
            object sender, MemoryModelUpdateItem item)
        {
            // Connection items only update isConnected. The timer tick turns that state into the
            // ready event, so the ready signal can lag by up to one second.
            switch (item)
            {
                case MemoryModelUpdateItem.OnTimerElapsed:
                    if (panelUpdateEvent != null)
                    {
                        this.panelUpdateEvent(this, 
                            MemoryPresenterUpdateItem.MemoryUsageChange);
                    }
                    break;
                case MemoryModelUpdateItem.AutoMemOptStateChange:
                    if (panelUpdateEvent != null)
                    {
                        this.panelUpdateEvent(this, 
                            MemoryPresenterUpdateItem.AutoMemOptStateChange);
                    }
                    break;
                case MemoryModelUpdateItem.AutoInformStateChange:
                    if (panelUpdateEvent != null)
                    {
                        this.panelUpdateEvent(this, 
                            MemoryPresenterUpdateItem.AutoInformStateChange);
                    }
                    break;
                case MemoryModelUpdateItem.EndOfFreeMemory:
                    if (panelUpdateEvent != null)
                    {
                        this.panelUpdateEvent(this,
                            MemoryPresenterUpdateItem.EndOfFreeMemory);
                    }
                    break;
                case MemoryModelUpdateItem.ServiceConnected:
                    this.isConnected = true;
                    break;
                case MemoryModelUpdateItem.ServiceDisConnected:
                    this.isConnected = false;
                    break;
                default:
                    break;
            }
        }

        /// <summary>
        /// Total physical memory
        /// Note: call only when model is ready
        /// </summary>
        public long TotalPhysicalMemory
        {
            get
            {
                // Reads straight through to the model with no readiness check; the caller must
                // wait for the ready event.
                return this.memory.TotalPhysicalMemory;
            }
        }

        /// <summary>
        /// Available memory, it's automatically updated by timer
        /// Suggest user to call when updateEvent raised
        /// </summary>
        public long AvailPhysicalMemory
        {
            get
            {
                return this.memory.AvailPhysicalMemory;
            }
        }

        /// <summary>
        /// Auto memory opt manner switcher
        /// </summary>
        public bool AutoMemOptEanbled
        {
            get
            {
                return this.memory.AutoMemOptEnabled;
            }

            set
            {
                this.memory.AutoMemOptEnabled = value;
            }
        }

        /// <summary>
        /// Auto memory information manner switcher
        /// </summary>
        public bool AutoInformEnabled
        {
            get
            {
                return this.memory.AutoInformEnabled;
            }

            set
            {
                this.memory.AutoInformEnabled = value;
            }
        }

        /// <summary>
        /// Memory usage upgrade needed?
        /// </summary>
        public bool MemoryUpgradRecommendation
        { 
            get
            {
                 return this.memory.MemoryUpgradeRecommendation;
            }
        }

        /// <summary>
        /// Free memory used by process
        /// </summary>
        public void FreeMemory(bool threaded)
        {
            // The threaded flag is passed to the model unchanged. Completion is reported through
            // EndOfFreeMemory on the update event.
            this.memory.FreePhysicallMemory(threaded);
        }

        /// <summary>
        /// We use this boolean to sync service and panel,
        /// send service ready signal to target even it not register
        /// </summary>
        private bool shouldResendReady;


    } //end class
}//end namespace
