/*
 * Reports and clears six kinds of disk and browser data: temporary internet files, the system temp
 * folder, the recycle bins of fixed drives, cookies, history with typed URLs, and saved form
 * passwords. Each kind has one mutex that serializes its size or count getter against its empty
 * routine. The constructor queues six updateValue calls; the sixth to finish sets Ready, and
 * before that the getters return 0 and the empty routines return at once. After each empty
 * operation, updateValue re-reads the matching figure and passes it to DiskModelUpdateEvent
 * subscribers. Recycle-bin work also needs the remote MemCheck proxy that Connect sets up, and
 * skips any drive the service reports as locked.
 */
using System;
using System.IO;
using System.Collections;
using Microsoft.Win32;
using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.Remoting.Channels.Ipc;
using System.Security.Principal;
using System.Runtime.Remoting.Channels;
using System.Runtime.Serialization.Formatters;
using ePerformance.Model.Interface;
using ePerformance.Library;
using MemCheck.Interface;

namespace ePerformance.Model
{
    /// <summary>
    /// Provide functions for disk model.
    /// </summary>
    public class DiskModel : IDiskModel, IDisposable
    {
        /// <summary>
        /// Shell flags for SHEmptyRecycleBin, ORed together in emptyRecycleBin so the bins are
        /// emptied with no confirmation prompt, no progress window and no sound.
        /// </summary>
        private const uint SHERB_NOCONFIRMATION = 0x00000001;
        private const uint SHERB_NOPROGRESSUI = 0x00000002;
        private const uint SHERB_NOSOUND = 0x00000004;

        /// <summary>
        /// Backing field for Ready. Every read and write goes through the property, which locks on
        /// this instance.
        /// </summary>
        private bool ready = false;
        /// <summary>
        /// Query buffer reused by every RecycleBinSize call. Its cbSize is set once in the
        /// constructor, and access to it is serialized by mutexRecycleBin.
        /// </summary>
        private RecycleBinControl.SHQUERYRBININFO rb;
        /// <summary>
        /// Callbacks are built once in the constructor and reused for every queued work item.
        /// </summary>
        private WaitCallback cb = null;
        private WaitCallback cbEmptyTmpInternetFiles = null;
        private WaitCallback cbEmptyTmpSystemFiles = null;
        private WaitCallback cbEmptyRecycleBin = null;
        private WaitCallback cbEmptyInternetCookies = null;
        private WaitCallback cbEmptyRecentlyAccessedURLs = null;
        private WaitCallback cbEmptySavedInternetPWDs = null;
        /// <summary>
        /// One mutex per data kind, created unowned. A getter and an empty routine for the same
        /// kind never overlap, but different kinds can run at the same time.
        /// </summary>
        private Mutex mutexTmpInternetFiles = new Mutex(false);
        private Mutex mutexTmpSystemFiles = new Mutex(false);
        private Mutex mutexRecycleBin = new Mutex(false);
        private Mutex mutexInternetCookies = new Mutex(false);
        private Mutex mutexRecentlyAccessedURLs = new Mutex(false);
        private Mutex mutexSavedInternetPWDs = new Mutex(false);
        /// <summary>
        /// Set when Connect creates a channel and cleared when registration fails or Dispose runs,
        /// so Dispose unregisters it at most once.
        /// </summary>
        private IpcChannel m_IpcChan = null;
        /// <summary>
        /// Stays null when the service is absent or inactive, or when registration throws. A null
        /// value turns off both recycle-bin size and recycle-bin emptying.
        /// </summary>
        private MemCheck.Interface.IMemCheck memCheck = null;
        /// <summary>
        /// Same key as ie7PwdRegistryPath, but used through internetPWDsHandler.
        /// </summary>
        private readonly string InternetPWDsRegPath = @"HKCU\SOFTWARE\Microsoft\Internet Explorer\IntelliForms\Storage2\";
        private static readonly string ie6PwdRegistryPath = @"HKCU\SOFTWARE\Microsoft\Internet Explorer\IntelliForms\SPW\";
        private static readonly string ie7PwdRegistryPath = @"HKCU\SOFTWARE\Microsoft\Internet Explorer\IntelliForms\Storage2\";
        /// <summary>
        /// Countdown of the six start-up updates the constructor queues. Ready turns true when it
        /// reaches zero.
        /// </summary>
        private int initFinish = 6;
        private readonly string typedUrlPath = @"HKCU\SOFTWARE\Microsoft\Internet Explorer\TypedURLs\url";
        /// <summary>
        /// Private delegate that shares its name with the delegate type; the DiskModelUpdateEvent
        /// accessors add handlers to it and remove them.
        /// </summary>
        private DiskModelUpdateEventHandler DiskModelUpdateEventHandler = null;

        /// <summary>
        /// Selects whether internetPWDsHandler only counts the values under the key or deletes
        /// them.
        /// </summary>
        private enum InternetPWDsActionType
        {
            ENUM,
            DEL
        }

        /// <summary>
        /// Constructor for DiskModel class.
        /// </summary>
        public DiskModel()
        {
            // Connect runs before the updates are queued, so memCheck is already set, or known to
            // be null, when the recycle-bin update runs.
            Connect();
            rb = new RecycleBinControl.SHQUERYRBININFO();
            // The shell query reads cbSize to learn the structure's size. It must hold the
            // marshalled size before the first SHQueryRecycleBin call.
            rb.cbSize = (uint)Marshal.SizeOf(typeof(RecycleBinControl.SHQUERYRBININFO));
            cb = new WaitCallback(updateValue);
            cbEmptyTmpInternetFiles = new WaitCallback(emptyTmpInternetFiles);
            cbEmptyTmpSystemFiles = new WaitCallback(emptyTmpSystemFiles);
            cbEmptyRecycleBin = new WaitCallback(emptyRecycleBin);
            cbEmptyInternetCookies = new WaitCallback(emptyInternetCookies);
            cbEmptyRecentlyAccessedURLs = new WaitCallback(emptyRecentlyAccessedURLs);
            cbEmptySavedInternetPWDs = new WaitCallback(emptySavedInternetPWDs);
            // Six work items, one per data kind, matching initFinish = 6. Each one ends in
            // updateValue and so decrements the countdown once.
            ManagedThreadPool.QueueUserWorkItem(cb, DiskModelUpdateItem.TmpInternetFiles);
            ManagedThreadPool.QueueUserWorkItem(cb, DiskModelUpdateItem.TmpSystemFiles);
            ManagedThreadPool.QueueUserWorkItem(cb, DiskModelUpdateItem.RecycleBin);
            ManagedThreadPool.QueueUserWorkItem(cb, DiskModelUpdateItem.InternetCookies);
            ManagedThreadPool.QueueUserWorkItem(cb, DiskModelUpdateItem.RecentlyAccessedURLs);
            ManagedThreadPool.QueueUserWorkItem(cb, DiskModelUpdateItem.SavedInternetPWDs);
        }

        /// <summary>
        /// Connect to ipc service MemCheck.
        /// </summary>
        private void Connect()
        {
            // With the service missing or stopped, no channel is created and memCheck stays null.
            if (ServicesInfo.MemCheck.Present && ServicesInfo.MemCheck.Active)
            {
                IDictionary properties = new Hashtable();
                properties["name"] = "ipc ePerformance client 2.5 - disk";
                // A fresh GUID gives each instance its own port name, so two instances do not
                // collide on the same named pipe.
                properties["portName"] = Guid.NewGuid().ToString();
                // Connection timeout for the IPC channel, in milliseconds.
                properties["connectionTimeout"] = 500;
                SecurityIdentifier sid = new SecurityIdentifier(WellKnownSidType.BuiltinAdministratorsSid, null);
                // Only members of the built-in Administrators group, named by their translated
                // account name, may connect to this channel's server side.
                properties["authorizedGroup"] = sid.Translate(typeof(NTAccount)).ToString();
                BinaryServerFormatterSinkProvider serverProvider = new BinaryServerFormatterSinkProvider();
                // Low filter level limits which types the server-side binary formatter will
                // deserialize.
                serverProvider.TypeFilterLevel = TypeFilterLevel.Low;
                BinaryClientFormatterSinkProvider clientProvider = new BinaryClientFormatterSinkProvider();
                m_IpcChan = new IpcChannel(properties, clientProvider, serverProvider);
                try
                {
                    // Channel names must be unique within the process. The name here carries a "-
                    // disk" suffix, so it differs from the channel MemoryModel registers.
                    ChannelServices.RegisterChannel(m_IpcChan, (object)m_IpcChan is ISecurableChannel);
                    // GetObject only builds a proxy. The service is first contacted when a member
                    // such as IsDriveLocked is called.
                    memCheck = (MemCheck.Interface.IMemCheck)(Activator.GetObject(typeof(MemCheck.Interface.IMemCheck), "ipc://MemCheckv25/MemCheck"));
                }
                catch
                {
                    // memCheck is assigned after registration, so a failed registration leaves it
                    // null.
                    m_IpcChan = null;
                }
            }
        }

        /// <summary>
        /// Get the size of directory, include all files' size in all subdirectories.
        /// </summary>
        /// <param name="path">The path of target directory.</param>
        /// <returns>The size of directory.</returns>
        private static long sizeOfDirectory(string path)
        {
            // Sums file lengths depth-first. An unreadable file or subtree adds nothing instead of
            // stopping the walk. Example: 100 bytes at the root plus a subfolder holding 50 gives
            // 150.
            long returnValue = 0;
            DirectoryInfo directoryInfo = new DirectoryInfo(path);
            // Errors listing the root itself are not caught and reach the caller.
            FileInfo[] fileInfos = directoryInfo.GetFiles();
            foreach (FileInfo fileInfo in fileInfos)
            {
                try
                {
                    returnValue += fileInfo.Length;
                }
                catch
                {
                }
            }
            DirectoryInfo[] directoryInfos = directoryInfo.GetDirectories();
            foreach (DirectoryInfo subDirectoryInfo in directoryInfos)
            {
                try
                {
                    // A subtree that throws while being listed is skipped as a whole.
                    returnValue += sizeOfDirectory(subDirectoryInfo.FullName);
                }
                catch
                {
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Empty a directory.
        /// </summary>
        /// <param name="path">The path of target directory.</param>
        private static void emptyDirectory(string path)
        {
            // Deletes as much as it can and ignores each failure. A missing or unreadable root
            // still throws to the caller.
            DirectoryInfo directoryInfo = new DirectoryInfo(path);
            FileInfo[] fileInfos = directoryInfo.GetFiles();
            foreach (FileInfo fileInfo in fileInfos)
            {
                try
                {
                    // Attributes are reset first, because Delete fails on a read-only file.
                    fileInfo.Attributes = FileAttributes.Normal;
                    fileInfo.Delete();
                }
                catch
                {
                }
            }
            DirectoryInfo[] directoryInfos = directoryInfo.GetDirectories();
            foreach (DirectoryInfo subDirectoryInfo in directoryInfos)
            {
                try
                {
                    emptyDirectory(subDirectoryInfo.FullName);
                    // The subfolder is removed only when no files are left directly inside it. A
                    // non-recursive Delete that still finds subfolders throws, and the catch
                    // swallows that, so such a folder survives.
                    if (subDirectoryInfo.GetFiles().Length == 0)
                    {
                        subDirectoryInfo.Attributes = FileAttributes.Normal;
                        subDirectoryInfo.Delete();
                    }
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Empty or get internet passwords number.
        /// </summary>
        /// <param name="action">The actin want to take.</param>
        private long internetPWDsHandler(InternetPWDsActionType action)
        {
            // ENUM returns the number of values under the key. DEL deletes them all and returns 0.
            // If the key cannot be opened, either action returns 0.
            long returnValue = 0;
            // The key is opened for reading when counting and for writing when deleting. Element 0
            // of the returned list is the key.
            ArrayList arrayList = RegControl.OpenRegValue(InternetPWDsRegPath, action == InternetPWDsActionType.ENUM ? RegControl.RegOpenType.Read : RegControl.RegOpenType.Write);
            if (arrayList != null)
            {
                RegistryKey registryKey = arrayList[0] as RegistryKey;
                if (registryKey != null)
                {
                    switch (action)
                    {
                        case InternetPWDsActionType.ENUM:
                            returnValue = registryKey.GetValueNames().Length;
                            break;
                        case InternetPWDsActionType.DEL:
                            string[] valueNames;
                            valueNames = registryKey.GetValueNames();
                            foreach (string valueName in valueNames)
                            {
                                registryKey.DeleteValue(valueName);
                            }
                            break;
                    }
                    registryKey.Close();
                }
            }
            return returnValue;
        }

        /// <summary>
        /// Update DiskModel property when corresponding event happens(for example, invoking EmptyTmpInternetFiles method.
        /// </summary>
        /// <param name="state">Indicates the updated DiskModel propert.</param>
        private void updateValue(Object state)
        {
            // A null state, such as a work item queued without an argument, is ignored and does
            // not touch the countdown.
            if (state == null)
            {
                return;
            }
            // Each base item and its Finish variant read the same getter. The item itself is
            // passed through to listeners, so they can tell a start-up refresh from a refresh that
            // follows an empty.
            DiskModelUpdateItem item = (DiskModelUpdateItem)state;
            long value = 0;
            switch (item)
            {
                case DiskModelUpdateItem.TmpInternetFiles:
                case DiskModelUpdateItem.TmpInternetFilesFinish:
                    value = TmpInternetFilesSize;
                    break;
                case DiskModelUpdateItem.TmpSystemFiles:
                case DiskModelUpdateItem.TmpSystemFilesFinish:
                    value = TmpSystemFilesSize;
                    break;
                case DiskModelUpdateItem.RecycleBin:
                case DiskModelUpdateItem.RecycleBinFinish:
                    value = RecycleBinSize;
                    break;
                case DiskModelUpdateItem.InternetCookies:
                case DiskModelUpdateItem.InternetCookiesFinish:
                    value = InternetCookiesNumber;
                    break;
                case DiskModelUpdateItem.RecentlyAccessedURLs:
                case DiskModelUpdateItem.RecentlyAccessedURLsFinish:
                    value = RecentlyAccessedURLsNumber;
                    break;
                case DiskModelUpdateItem.SavedInternetPWDs:
                case DiskModelUpdateItem.SavedInternetPWDsFinish:
                    value = SavedInternetPWDsNumber;
                    break;
                // An unknown item returns here, before the countdown, so it cannot make the model
                // ready.
                default:
                    return;
            }
            // The same lock guards Ready and the event accessors. Exactly one caller moves
            // initFinish from 1 to 0 and raises the None notification.
            lock (this)
            {
                if (initFinish > 0)
                {
                    // Once initFinish is 0 the outer check stops further decrements, so later
                    // Finish updates leave it at 0.
                    if (--initFinish == 0)
                    {
                        Ready = true;
                        if (DiskModelUpdateEventHandler != null)
                        {
                            DiskModelUpdateEventHandler(DiskModelUpdateItem.None, 0);
                        }
                    }
                }
            }
            // A value of -1 is never passed on to listeners.
            if (value != -1)
            {
                // The delegate is copied first so that a handler removed on another thread cannot
                // make the call hit null after the check.
                DiskModelUpdateEventHandler handler = DiskModelUpdateEventHandler;
                if (handler != null)
                {
                    handler(item, value);
                }
            }
        }

        /// <summary>
        /// Empty temporary internet files.
        /// </summary>
        /// <param name="state">Status object.</param>
        private void emptyTmpInternetFiles(Object state)
        {
            // Does nothing until the start-up countdown has finished.
            if (!Ready)
            {
                return;
            }
            mutexTmpInternetFiles.WaitOne();
            InternetCacheControl.InternetCacheHandler(CacheType.TMPFILES, ActionType.DEL);
            mutexTmpInternetFiles.ReleaseMutex();
            // Runs after the mutex is released, because the getter that updateValue calls waits on
            // the same mutex.
            updateValue(DiskModelUpdateItem.TmpInternetFilesFinish);
        }

        /// <summary>
        /// Empty temperary system files.
        /// </summary>
        /// <param name="state">Status object.</param>
        private void emptyTmpSystemFiles(Object state)
        {
            if (!Ready)
            {
                return;
            }
            mutexTmpSystemFiles.WaitOne();
            // Empties the current user's temp folder as given by Path.GetTempPath.
            emptyDirectory(Path.GetTempPath());
            mutexTmpSystemFiles.ReleaseMutex();
            updateValue(DiskModelUpdateItem.TmpSystemFilesFinish);
        }

        /// <summary>
        /// Empty recycle bin.
        /// </summary>
        /// <param name="state">Status object.</param>
        private void emptyRecycleBin(Object state)
        {
            if (!Ready)
            {
                return;
            }
            // Released in finally, so an exception while walking the drives still frees the
            // recycle-bin mutex.
            mutexRecycleBin.WaitOne();
            try
            {
                string drive;
                NativeAPI.DriveType driveType;
                // false selects the letters whose bits are set, which are the drives that exist.
                char[] drives = getDrives(false);
                if (drives != null)
                {
                    if (drives.Length > 0)
                    {
                        foreach (char c in drives)
                        {
                            // The shell call takes the root form "C:\", while the service check
                            // takes the device form "\\.\C:".
                            drive = string.Format("{0}:\\", c);
                            driveType = NativeAPI.GetDriveType(drive);
                            if (driveType == NativeAPI.DriveType.DRIVE_FIXED)
                            {
                                // A drive is emptied only when memCheck is connected and reports
                                // the drive as not locked. Without the service, no bin is emptied.
                                if (memCheck != null && !memCheck.IsDriveLocked(string.Format(@"\\.\{0}:", c)))
                                {
                                    RecycleBinControl.SHEmptyRecycleBin(UIntPtr.Zero, drive, SHERB_NOCONFIRMATION | SHERB_NOPROGRESSUI | SHERB_NOSOUND);
                                }
                            }
                        }
                    }
                }
            }
            finally
            {
                mutexRecycleBin.ReleaseMutex();
            }
            // Called after the finally block, so RecycleBinSize can take the mutex again when it
            // re-reads the size.
            updateValue(DiskModelUpdateItem.RecycleBinFinish);
        }

        /// <summary>
        /// Empty Internet Cookies.
        /// </summary>
        /// <param name="state">Status object.</param>
        private void emptyInternetCookies(Object state)
        {
            if (!Ready)
            {
                return;
            }
            mutexInternetCookies.WaitOne();
            InternetCacheControl.InternetCacheHandler(CacheType.COOKIES, ActionType.DEL);
            mutexInternetCookies.ReleaseMutex();
            updateValue(DiskModelUpdateItem.InternetCookiesFinish);
        }

        /// <summary>
        /// Empty TypedURLs in registry.
        /// </summary>
        private void emptyTypedURL()
        {
            // Walks the numbered values url1, url2 and so on, deleting each one until a value is
            // missing or not a string. Example: with url1 and url2 present and url3 absent, two
            // values are deleted and the loop stops on the third.
            int index = 1;
            // Element 0 of the returned list is the key and element 1 is the value name.
            ArrayList regInfo = RegControl.OpenRegValue(typedUrlPath + index.ToString(), RegControl.RegOpenType.Write);
            if (regInfo == null)
            {
                return;
            }
            RegistryKey regKey = regInfo[0] as RegistryKey;
            string regValue = regInfo[1] as string;
            while (regKey != null)
            {
                string data = regKey.GetValue(regValue) as string;
                if (data != null)
                {
                    regKey.DeleteValue(regValue);
                    regKey.Close();
                    index++;
                    // Opens the next index. A null result ends the walk.
                    regInfo = RegControl.OpenRegValue(typedUrlPath + index.ToString(), RegControl.RegOpenType.Write);
                    if (regInfo == null)
                    {
                        return;
                    }
                    regKey = regInfo[0] as RegistryKey;
                    regValue = regInfo[1] as string;
                }
                else
                {
                    // A missing or non-string value marks the end of the sequence.
                    regKey.Close();
                    break;
                }
            }
        }

        /// <summary>
        /// Empty recently accessed URLs.
        /// </summary>
        /// <param name="state">Status object.</param>
        private void emptyRecentlyAccessedURLs(Object state)
        {
            if (!Ready)
            {
                return;
            }
            mutexRecentlyAccessedURLs.WaitOne();
            InternetCacheControl.InternetCacheHandler(CacheType.HISTORY, ActionType.DEL);
            emptyTypedURL();
            mutexRecentlyAccessedURLs.ReleaseMutex();
            updateValue(DiskModelUpdateItem.RecentlyAccessedURLsFinish);
        }

        /// <summary>
        /// Empty internet passwords from registry.
        /// </summary>
        /// <param name="registryPath">Indicate the registry path.</param>
        /// <returns>True if there are internet passwords in registry, otherwise false.</returns>
        private bool emptyValues(string registryPath)
        {
            // Returns true only when the key could be opened for writing. An existing but empty
            // key also returns true.
            ArrayList arrays = RegControl.OpenRegValue(registryPath, RegControl.RegOpenType.Write);
            if (arrays == null)
            {
                return false;
            }
            RegistryKey key = arrays[0] as RegistryKey;
            if (key == null)
            {
                return false;
            }
            string[] names = key.GetValueNames();
            // Deletes every value under the key; subkeys are left in place.
            for (int i = 0; i < names.Length; i++)
            {
                key.DeleteValue(names[i]);
            }
            key.Close();
            return true;
        }

        /// <summary>
        /// Empty saved internet password.
        /// </summary>
        /// <param name="state">Status object.</param>
        private void emptySavedInternetPWDs(Object state)
        {
            if (!Ready)
            {
                return;
            }
            // The non-short-circuit | runs emptyValues on both paths even when the first succeeds.
            // The handler's own delete runs only if at least one of them returned true.
            mutexSavedInternetPWDs.WaitOne();
            // for IntelliForms in IE7 changed, passwords will no longer be store in this key
            if (emptyValues(ie6PwdRegistryPath) | emptyValues(ie7PwdRegistryPath))
                internetPWDsHandler(InternetPWDsActionType.DEL);
            mutexSavedInternetPWDs.ReleaseMutex();
            updateValue(DiskModelUpdateItem.SavedInternetPWDsFinish);
        }

        #region IDiskModel Members

        /// <summary>
        /// Locked on the instance, the same lock updateValue holds while it counts down.
        /// </summary>
        public bool Ready
        {
            get
            {
                bool returnValue;
                lock (this)
                {
                    returnValue = ready;
                }
                return returnValue;
            }
            set
            {
                lock (this)
                {
                    ready = value;
                }
            }
        }

        /// <summary>
        /// Returns 0 before Ready; otherwise asks the cache helper for the temporary-files figure
        /// while holding that kind's mutex.
        /// </summary>
        public long TmpInternetFilesSize
        {
            get
            {
                if (!Ready)
                {
                    return 0;
                }
                mutexTmpInternetFiles.WaitOne();
                long returnValue = InternetCacheControl.InternetCacheHandler(CacheType.TMPFILES, ActionType.ENUM);
                mutexTmpInternetFiles.ReleaseMutex();
                return returnValue;
            }
        }

        public long TmpSystemFilesSize
        {
            get
            {
                if (!Ready)
                {
                    return 0;
                }
                mutexTmpSystemFiles.WaitOne();
                // Directory size in bytes of the user temp path, computed recursively by
                // sizeOfDirectory.
                long returnValue = sizeOfDirectory(Path.GetTempPath());
                mutexTmpSystemFiles.ReleaseMutex();
                return returnValue;
            }
        }

        /// <summary>
        /// Get drive letters of all drives or all valid drives.
        /// </summary>
        /// <param name="available">True if access available drives.</param>
        /// <returns>Char array.</returns>
        private static char[] getDrives(bool available)
        {
            // Reads the 26 low bits of the logical-drive mask, bit 0 for A through bit 25 for Z.
            // Example: mask 0b1101 gives "ACD" with available false, and "B" followed by E through
            // Z with available true. The result is never null; it can be empty.
            string drives = string.Empty;
            uint driveInfo = NativeAPI.GetLogicalDrives();
            int loop = 0;
            int base2 = 1;
            while (loop < 26)
            {
                // With available false a letter is added when its bit is set; with available true,
                // when its bit is clear.
                if ((driveInfo & base2) == (available ? 0 : base2))
                {
                    drives += (char)('A' + loop);
                }
                loop++;
                base2 = base2 << 1;
            }
            return drives.ToCharArray();
        }

        public long RecycleBinSize
        {
            get
            {
                // Adds up the recycle-bin sizes of fixed drives that the service reports as
                // unlocked. Without the service the total is 0.
                long returnValue = 0;
                if (!Ready)
                {
                    return returnValue;
                }
                mutexRecycleBin.WaitOne();
                try
                {
                    string drive;
                    NativeAPI.DriveType driveType;
                    char[] drives = getDrives(false);
                    if (drives != null)
                    {
                        if (drives.Length > 0)
                        {
                            foreach (char c in drives)
                            {
                                drive = string.Format("{0}:\\", c);
                                driveType = NativeAPI.GetDriveType(drive);
                                if (driveType == NativeAPI.DriveType.DRIVE_FIXED)
                                {
                                    if (memCheck != null && !memCheck.IsDriveLocked(string.Format(@"\\.\{0}:", c)))
                                    {
                                        // SHQueryRecycleBin returns 0 on success. A drive whose
                                        // query fails adds nothing.
                                        if (RecycleBinControl.SHQueryRecycleBin(drive, ref rb) == 0)
                                        {
                                            if (NativeAPI.IsWin64)
                                            {
                                                // there has code defect when executing the shift in 64-bit windows 
                                                // probably because of the overflow, but "/checked-" also cause the same problem
                                                // however, prior to .net 2.0, /checked- is the default, but now it is /checked+, so change to the code below
                                                // the size info should be calculated manually, otherwise it would be a negative value
                                                ulong size = ((rb.i64NumItems & 0x00000000FFFFFFFF) << 32) | (((rb.i64Size) >> 32));
                                                // Example: if the low 32 bits of i64NumItems are 0x1
                                                // and the high 32 bits of i64Size are 0x2, size
                                                // becomes 0x1_0000_0002, that is 1 shifted into the
                                                // upper half ORed with 2 in the lower half.
                                                returnValue += (long)size;
                                            }
                                            else
                                            {
                                                // On a 32-bit process the size field is used as it
                                                // stands.
                                                returnValue += (long)(rb.i64Size);
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                finally
                {
                    // The mutex is released even if a drive query or the service call throws.
                    mutexRecycleBin.ReleaseMutex();
                }
                return returnValue;
            }
        }

        public long InternetCookiesNumber
        {
            get
            {
                if (!Ready)
                {
                    return 0;
                }
                mutexInternetCookies.WaitOne();
                long returnValue = InternetCacheControl.InternetCacheHandler(CacheType.COOKIES, ActionType.ENUM);
                mutexInternetCookies.ReleaseMutex();
                return returnValue;
            }
        }

        public long RecentlyAccessedURLsNumber
        {
            get
            {
                if (!Ready)
                {
                    return 0;
                }
                mutexRecentlyAccessedURLs.WaitOne();
                long returnValue = InternetCacheControl.InternetCacheHandler(CacheType.HISTORY, ActionType.ENUM);
                mutexRecentlyAccessedURLs.ReleaseMutex();
                return returnValue;
            }
        }

        /// <summary>
        /// Get the number of values in registry key.
        /// </summary>
        /// <param name="registryPath">Indicate the registry path.</param>
        /// <returns>The number of values in registry key.</returns>
        private long getValuesNumber(string registryPath)
        {
            // Returns 0 when the key cannot be opened, so a path missing on this system counts as
            // empty.
            ArrayList arrays = RegControl.OpenRegValue(registryPath, RegControl.RegOpenType.Read);
            if (arrays == null)
            {
                return 0;
            }
            RegistryKey key = arrays[0] as RegistryKey;
            if (key == null)
            {
                return 0;
            }
            string[] names = key.GetValueNames();
            key.Close();
            return names.Length;
        }

        /// <summary>
        /// The sum of the value counts under both password keys, read while holding the passwords
        /// mutex. Returns 0 before Ready.
        /// </summary>
        public long SavedInternetPWDsNumber
        {
            get
            {
                if (!Ready)
                {
                    return 0;
                }
                mutexSavedInternetPWDs.WaitOne();
                // for IntelliForms in IE7 changed, passwords will no longer be store in this key
                long returnValue = getValuesNumber(ie6PwdRegistryPath) + getValuesNumber(ie7PwdRegistryPath);
                mutexSavedInternetPWDs.ReleaseMutex();
                return returnValue;
            }
        }

        /// <summary>
        /// With threaded true the work runs on the managed pool with a null state; otherwise it
        /// runs on the caller's thread. Either way it does nothing until Ready. The five methods
        /// that follow work the same way.
        /// </summary>
        public void EmptyTmpInternetFiles(bool threaded)
        {
            if (threaded)
            {
                ManagedThreadPool.QueueUserWorkItem(cbEmptyTmpInternetFiles);
            }
            else
            {
                emptyTmpInternetFiles(null);
            }
        }

        public void EmptyTmpSystemFiles(bool threaded)
        {
            if (threaded)
            {
                ManagedThreadPool.QueueUserWorkItem(cbEmptyTmpSystemFiles);
            }
            else
            {
                emptyTmpSystemFiles(null);
            }
        }

        public void EmptyRecycleBin(bool threaded)
        {
            if (threaded)
            {
                ManagedThreadPool.QueueUserWorkItem(cbEmptyRecycleBin);
            }
            else
            {
                emptyRecycleBin(null);
            }
        }

        public void EmptyInternetCookies(bool threaded)
        {
            if (threaded)
            {
                ManagedThreadPool.QueueUserWorkItem(cbEmptyInternetCookies);
            }
            else
            {
                emptyInternetCookies(null);
            }
        }

        public void EmptyRecentlyAccessedURLs(bool threaded)
        {
            if (threaded)
            {
                ManagedThreadPool.QueueUserWorkItem(cbEmptyRecentlyAccessedURLs);
            }
            else
            {
                emptyRecentlyAccessedURLs(null);
            }
        }

        public void EmptySavedInternetPWDs(bool threaded)
        {
            if (threaded)
            {
                ManagedThreadPool.QueueUserWorkItem(cbEmptySavedInternetPWDs);
            }
            else
            {
                emptySavedInternetPWDs(null);
            }
        }

        /// <summary>
        /// The Synchronized accessors lock on the instance, the same lock updateValue takes, so
        /// subscriptions never interleave with the ready notification.
        /// </summary>
        public event DiskModelUpdateEventHandler DiskModelUpdateEvent
        {
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            add
            {
                DiskModelUpdateEventHandler += value;
            }
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.Synchronized)]
            remove
            {
                DiskModelUpdateEventHandler -= value;
            }
        }

        /// <summary>
        /// Only the channel is released. The mutexes stay as they are.
        /// </summary>
        public void Dispose()
        {
            if (m_IpcChan != null)
            {
                ChannelServices.UnregisterChannel(m_IpcChan);
                m_IpcChan = null;
            }
        }

        #endregion
    }
}
