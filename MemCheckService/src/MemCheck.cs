/*
 * Tracks system memory load over time and offers it, together with memory and recycle-bin
 * controls, to remote callers through IMemCheck. A collector thread adds one load-percent sample
 * to a circular buffer every statistics interval. When auto-inform is on, it shows a balloon and
 * clears the buffer once enough samples are high. A second thread frees memory whenever load
 * reaches 80. OnStart must follow construction: it reloads the buffer from a backup file, one byte
 * per sample, and starts the threads. OnStop stops them and writes the buffer back, while the
 * registry holds both feature flags.
 */
using System;

using System.Threading;
using System.Runtime.InteropServices;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Lifetime;

using System.IO;
using System.Diagnostics;
using System.Security.AccessControl;
using System.Security.Principal;

using System.Windows.Forms;
using Microsoft.Win32;

using log4net;
using log4net.Config;

using ePerformance.Library;

using MemCheck.Interface;

namespace MemCheck.Service
{
    /// <summary>
    /// Derives from MarshalByRefObject, so remote callers all reach this one instance by reference,
    /// kept alive by the lease set in InitializeLifetimeService.
    /// </summary>
    internal class MemCheck : MarshalByRefObject, IMemCheck
    {
        #region private field
        // Real constant, non-changeable between different platforms.
        private readonly int bufferLength = 10000;
        /// <summary>
        /// Minimum sample count before getMemRatio returns a real ratio instead of -1. The balloon
        /// therefore cannot fire until 1000 samples, roughly a week at ten-minute spacing, have
        /// built up.
        /// </summary>
        private readonly int bufferThreshold = 1000;
        // Real constant, all platform sharing this registry
        private readonly int statisticsInterval = 600000;
        /// <summary>
        /// Built from the static frameworkRegisty, which is initialized before any instance field,
        /// so the full key path is available here.
        /// </summary>
        private readonly string autoMemOptRegistry = string.Format("{0}Plugins\\ePerformance\\Configuration\\AutoMemOpt", frameworkRegisty);
        // Real variable, different between different platform.
        private bool autoMemOptEnabled = true;
        private readonly string autoInformRegistry = string.Format("{0}Plugins\\ePerformance\\Configuration\\AutoInform", frameworkRegisty);
        private bool autoInformEnabled = true;
        #endregion

        #region static field
        private static readonly log4net.ILog logger = LogManager.GetLogger("ServiceLogger");
        private static readonly string frameworkRegisty = "HKLM\\SOFTWARE\\Alririo\\Empowering Technology 2.5\\Framework\\";
        private static readonly string ballonPath = "ePerformance.PopupWindow.exe";
        #endregion

        #region private variable
        private CircularBuffer<int> buffer;

        private Thread collectMemUsageThread;
        private Thread autoMemOptThread;

        /// <summary>
        /// Stays empty until DataBackupFile first resolves it, and is cached from then on.
        /// </summary>
        private string dataBackupFile = string.Empty;
        /// <summary>
        /// Refilled on every MemoryLoadPercent read, which can come from the collector thread, the
        /// optimizer thread or a remote caller.
        /// </summary>
        private MemoryInfo.MEMORYSTATUSEX memInfo = new MemoryInfo.MEMORYSTATUSEX();
        /// <summary>
        /// Created on the first PopupBalloon call and reused afterwards.
        /// </summary>
        private ProcessStartInfo balloon;
        #endregion

        #region public property
        /// <summary>
        /// Resolves the backup path once. It uses the BaseFolder registry value plus
        /// ePerformance\MemCheck.usg, or MemCheck.usg at the root of SYSTEMDRIVE when that value is
        /// missing or cannot be converted to a string.
        /// </summary>
        public string DataBackupFile
        {
            get
            {
                if (dataBackupFile == string.Empty)
                {
                    object baseFolder = RegControl.RegGetValue(string.Format("{0}BaseFolder", frameworkRegisty));
                    if (baseFolder != null)
                    {
                        try
                        {
                            dataBackupFile = Convert.ToString(baseFolder)
                                + "\\ePerformance\\MemCheck.usg";
                        }
                        catch
                        {
                            dataBackupFile = Environment.GetEnvironmentVariable("SYSTEMDRIVE")
                                + "\\MemCheck.usg";
                        }
                    }
                    else
                        dataBackupFile = Environment.GetEnvironmentVariable("SYSTEMDRIVE")
                            + "\\MemCheck.usg";
                }

                return dataBackupFile;
            }
        }
        #endregion

        #region public interface
        public byte MemoryLoadPercent
        {
            get
            {
                // Refreshes memInfo on each read and returns the load percent, 0 to 100, which
                // fits in a byte.
                MemoryInfo.GlobalMemoryStatusEx(ref memInfo);
                return (byte)memInfo.dwMemoryLoad;
            }
        }
        #endregion

        #region override
        /// <summary>
        /// A zero initial lease time gives the remoted object an infinite lease, so it is never
        /// collected while the service hosts it.
        /// </summary>
        public override object InitializeLifetimeService()
        {
            ILease lease = (ILease)base.InitializeLifetimeService();

            if (lease.CurrentState == LeaseState.Initial)
            {
                lease.InitialLeaseTime = TimeSpan.Zero;
            }
            return lease;
        }
        #endregion

        #region constructor
        public MemCheck()
        {
            // Loads the log4net settings from the application configuration before anything logs.
            XmlConfigurator.Configure();

            buffer = new CircularBuffer<int>(bufferLength);

            // Registry values replace the true defaults of both flags.
            autoMemOptEnabled = RegControl.GetBoolRegistryConfig(autoMemOptRegistry);
            autoInformEnabled = RegControl.GetBoolRegistryConfig(autoInformRegistry);
        }
        #endregion

        #region override, second phase constructor
        public void OnStart()
        {
            logger.InfoFormat("[ePerformance Service] OnStart Begin: {0}", DateTime.Now);
            // Cleared first so that the buffer holds only what the backup file supplies.
            buffer.Reset();

            if (File.Exists(DataBackupFile) == true)
            {
                FileStream file = new FileStream(DataBackupFile, FileMode.Open, FileAccess.Read);
                if (file != null)
                {
                    file.Position = 0;

                    try
                    {
                        int d;
                        // Each byte is one sample, matching how OnStop writes them; load percents
                        // never exceed 100, so no value is lost. A read error throws away the
                        // partial history.
                        while ((d = file.ReadByte()) != -1)
                        {
                            buffer.Add(d);
                        }
                    }
                    catch
                    {
                        buffer.Reset();
                    }

                    file.Close();
                }
            }

            // The collector always starts, and the optimizer starts only when it is enabled.
            fireThread(ref collectMemUsageThread, collectMemUsageProc);

            if (autoMemOptEnabled == true)
                fireThread(ref autoMemOptThread, autoMemOptProc);

            // Trims this service process's own working set once at startup.
            WorkingSetControl.MemOptProc(Process.GetCurrentProcess().Id);

            logger.InfoFormat("[ePerformance Service] OnStart End: {0}", DateTime.Now);
        }

        public void OnStop()
        {
            // Threads stop before the save, so no sample is added while the buffer is written.
            // FileMode.Create truncates the old backup, any I/O error is ignored, and the buffer
            // is cleared either way.
            terminateThread(ref collectMemUsageThread);
            terminateThread(ref autoMemOptThread);

            try
            {
                FileStream file = new FileStream(DataBackupFile, FileMode.Create, FileAccess.Write);
                if (file != null)
                {
                    try
                    {
                        for (int d = 0; d < buffer.Count; d++)
                        {
                            file.WriteByte((byte)buffer[d]);
                        }
                    }
                    catch { }

                    file.Close();
                }

            }
            catch { }


            buffer.Reset();
        }
        #endregion

        #region private function
        private void fireThread(ref Thread target, ThreadStart proc)
        {
            // Aborts any thread already in the slot, so repeated calls leave a single worker
            // running.
            terminateThread(ref target);
            target = new Thread(proc.Invoke);
            target.Start();
        }
        private void terminateThread(ref Thread target)
        {
            // A null slot does nothing, so stopping twice is a no-op.
            if (target != null)
            {
                target.Abort();
                target = null;
            }
        }
        #endregion

        public void PopupBalloon()
        {
            if (balloon == null)
            {
                // Built once and reused. The working directory is the service's own folder, so the
                // relative ballonPath resolves there (found from this assembly, since under a host
                // such as mono-service Application.StartupPath is the host's folder).
                balloon = new ProcessStartInfo();
                balloon.FileName = ballonPath;
                balloon.WorkingDirectory = Path.GetDirectoryName(typeof(MemCheck).Assembly.Location);
            }

            // Launches the balloon executable with the prepared start info through
            // ImpersonateUser.
            ImpersonateUser.ImpersonateUserToCreateProcess(balloon);
        }

        /// <summary>
        /// Returns the share of samples at or above threshold, or -1 while fewer than
        /// bufferThreshold samples exist. For example, 700 of 1000 samples at 60 or more gives 0.7.
        /// </summary>
        private float getMemRatio(int threshold)
        {
            if (buffer.Count < bufferThreshold)
                return -1;

            return (float)getMemNumber(threshold) / buffer.Count;
        }
        /// <summary>
        /// Counts samples at or above threshold, so a sample of exactly 80 counts toward both the
        /// 60 and the 80 totals.
        /// </summary>
        private int getMemNumber(int threshold)
        {
            int count = 0;
            for (int i = 0; i < buffer.Count; i++)
            {
                if (buffer[i] >= threshold)
                    count++;
            }

            return count;
        }

        /// <summary>
        /// Samples once per statisticsInterval. The balloon fires when at least 66% of samples are
        /// at 60 or more and at least 33% are at 80 or more. The reset afterwards means the next
        /// alert needs another 1000 samples, and -1 fails both tests until then.
        /// </summary>
        private void collectMemUsageProc()
        {
            while (true)
            {
                buffer.Add(MemoryLoadPercent);

                if (autoInformEnabled == true)
                {
                    if (Above60Ratio >= 0.66f && Above80Ratio >= 0.33f)
                    {
                        PopupBalloon();
                        buffer.Reset();
                    }
                }

                Thread.Sleep(statisticsInterval);
            }
        }

        /// <summary>
        /// At 80% load or more it frees memory and then waits a minute before checking again;
        /// otherwise it rechecks every five seconds.
        /// </summary>
        private void autoMemOptProc()
        {
            while (true)
            {
                // memory high load have to reduce.
                if (MemoryLoadPercent >= 80)
                {
                    FreeMemory();

                    Thread.Sleep(60000);
                }
                else
                {
                    // check if the memory is under threshold.
                    Thread.Sleep(5000);
                }
            }
        }

        #region public interface
        // get the count of tast
        public int TotalDataNumber
        {
            // Counts samples currently held, including those reloaded from the backup file.
            get
            {
                return buffer.Count;
            }
        }
        // get the count of over load memory task
        public int Above60DataNumber
        {
            get
            {
                return getMemNumber(60);
            }
        }
        public int Above80DataNumber
        {
            get
            {
                return getMemNumber(80);
            }
        }

        public float Above60Ratio
        {
            get
            {
                return getMemRatio(60);
            }
        }
        public float Above80Ratio
        {
            get
            {
                return getMemRatio(80);
            }
        }

        // Auto Memory Optimization enable/disabled.
        public bool AutoMemOptEnabled
        {
            get
            {
                return autoMemOptEnabled;
            }
            // Stores 1 or 0 in the registry and starts or stops the optimizer thread at once, so
            // the change takes effect without a restart.
            set
            {
                autoMemOptEnabled = value;
                if (autoMemOptEnabled == true)
                {
                    RegControl.RegSetValue(autoMemOptRegistry, 1);
                    fireThread(ref autoMemOptThread, autoMemOptProc);
                }
                else
                {
                    RegControl.RegSetValue(autoMemOptRegistry, 0);
                    terminateThread(ref autoMemOptThread);
                }
            }
        }
        // Auto Inform enable/disabled.
        public bool AutoInformEnabled
        {
            get
            {
                return autoInformEnabled;
            }
            // Only stores the flag; the collector reads the field on every pass, so no thread
            // needs restarting.
            set
            {
                autoInformEnabled = value;
                RegControl.RegSetValue(autoInformRegistry, autoInformEnabled ? 1 : 0);
            }
        }

        // Free memory
        public void FreeMemory()
        {
            // Passes -1 to MemOptProc, whereas OnStart passes this process's own id.
            WorkingSetControl.MemOptProc(-1);
        }
        #endregion

        #region public interface
        // Recycle Bin
        public Int64 RecycleBinSize
        {
            // Queries the recycle bin while impersonating the current user, and returns 0 when
            // impersonation cannot start. The empty root string covers all drives.
            get
            {
                Int64 total = 0;
                if (ImpersonateUser.StartToImpersonateCurrentUser())
                {
                    RecycleBinControl.SHQUERYRBININFO info = new RecycleBinControl.SHQUERYRBININFO();
                    info.cbSize = (uint)Marshal.SizeOf(typeof(RecycleBinControl.SHQUERYRBININFO));
                    RecycleBinControl.SHQueryRecycleBin("", ref info);

                    if (NativeAPI.IsWin64)
                    {
                        // On 64-bit, the result takes the low 32 bits of i64NumItems as its high
                        // half and the high 32 bits of i64Size as its low half.
                        ulong t = ((info.i64NumItems & 0xFFFFFFFF) << 32) | (info.i64Size >> 32);
                        total = (Int64)t;
                    }
                    else
                    {
                        total = ((Int64)info.i64Size);
                    }
                    ImpersonateUser.StopToImpersonateCurrentUser();
                }

                return total;
            }
        }
        // Recycle Bin
        public void EmptyRecycleBin()
        {
            // Does nothing when impersonation cannot start; the empty root string targets every
            // drive.
            if (ImpersonateUser.StartToImpersonateCurrentUser())
            {
                // no confirmation, no progress UI, no sound
                RecycleBinControl.SHEmptyRecycleBin(System.UIntPtr.Zero, "", 7u);
                ImpersonateUser.StopToImpersonateCurrentUser();
            }
        }

        // stop/start worker
        public void QuerySuspend()
        {
            // Stops both workers but keeps the buffer, so the samples survive a suspend.
            terminateThread(ref collectMemUsageThread);
            terminateThread(ref autoMemOptThread);
        }
        /// <summary>
        /// Restarts the collector, and the optimizer only if it is still enabled; samples gathered
        /// before the suspend are kept.
        /// </summary>
        public void ResumeSuspend()
        {
            fireThread(ref collectMemUsageThread, collectMemUsageProc);

            if (autoMemOptEnabled == true)
                fireThread(ref autoMemOptThread, autoMemOptProc);
        }
        #endregion

        #region public interface
        // check whether the specified drive is locked.
        public bool IsDriveLocked(string drive)
        {
            // Any failure to open the drive for shared read counts as locked, whatever the cause,
            // and the error code is only logged.
            bool bRet = false;
            logger.Debug(string.Format("*** IsDriveLocked: {0} ***", drive));

            IntPtr hFile = NativeAPI.CreateFile(
                drive,
                NativeAPI.EFileAccess.GenericRead,
                NativeAPI.EFileShare.Read | NativeAPI.EFileShare.Write,
                IntPtr.Zero,
                NativeAPI.ECreationDisposition.OpenExisting,
                NativeAPI.EFileAttributes.Normal,
                IntPtr.Zero);

            // -1 is INVALID_HANDLE_VALUE; a valid handle is closed at once because it is only a
            // probe.
            if (hFile.ToInt32() != -1)
            {
                bRet = false;
                NativeAPI.CloseHandle(hFile);
            }
            else
            {
                bRet = true;
                logger.Debug(string.Format("*** CreateFile failed, code = {0} ***", Marshal.GetLastWin32Error()));
            }

            return bRet;
        }
        #endregion
    }
}
