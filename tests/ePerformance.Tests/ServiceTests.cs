/*
 * Checks the MemCheck service on Mono from several angles: install and uninstall through
 * MemCheck.exe, its running state as read from the mono-service lock file, the memory-load history
 * it restores and saves, the IPC calls the models make, and its custom commands, power events and
 * popup. Most tests get the in-process TestService from Suite.Service, which installs once and
 * sets the lock to show the service running or stopped. Two tests build a bare MemCheck and call
 * OnStart and OnStop themselves, and one runs the real mono-service after stopping the in-process
 * one. Environment variables, the lock file and registry settings are put back in finally blocks
 * so that later tests start from a known state.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.Remoting;
using System.ServiceProcess;
using System.Threading;
using System.Threading.Tasks;
using ePerformance.Library;
using ePerformance.Model;
using Xunit;

namespace ePerformance.Tests
{
    [Collection("suite")]
    public class ServiceTests
    {
        [Fact]
        public void InstallRegistersAnAutoStartServiceThatRunsWhileItsLockIsHeld()
        {
            Suite.Service(false);
            // SCM_DIR points service registration at a fresh folder, so the service is not yet
            // Present before the install; the previous value is restored in finally.
            string scm = Path.Combine(Suite.Home, "scm-install");
            string previous = Environment.GetEnvironmentVariable("SCM_DIR");
            Environment.SetEnvironmentVariable("SCM_DIR", scm);
            try
            {
                Assert.False(ServicesInfo.MemCheck.Present);
                Assert.Equal(0, Suite.Run("MemCheck.exe", "/i"));
                Assert.True(ServicesInfo.MemCheck.Present);
                // The record is named after the service; its second line ends with the executable
                // path, and its third line holds "2".
                string[] record = File.ReadAllLines(Path.Combine(scm, "ePerfServ"));
                Assert.EndsWith("MemCheck.exe", record[1]);
                Assert.Equal("2", record[2]);

                // A lock file left behind with no holder is a stopped service.
                File.WriteAllText(Suite.Lock, Process.GetCurrentProcess().Id.ToString());
                Assert.False(ServicesInfo.MemCheck.Active);
                // Active is true only while a process holds a lock on the file; once the stream is
                // disposed, the lock is released and Active reads false again, though the file
                // remains.
                using (Suite.HoldLock(Suite.Lock))
                    Assert.True(ServicesInfo.MemCheck.Active);
                Assert.False(ServicesInfo.MemCheck.Active);
            }
            finally
            {
                File.Delete(Suite.Lock);
                Environment.SetEnvironmentVariable("SCM_DIR", previous);
            }
        }

        [Fact]
        public void UninstallStopsAtMonosServiceController()
        {
            // /u first stops the service through ServiceController, which Mono does not implement
            // on Linux; the exception is caught, so the record stays.
            Suite.Service(false);
            Assert.Equal(0, Suite.Run("MemCheck.exe", "/u"));
            Assert.True(ServicesInfo.MemCheck.Present);
        }

        [Fact]
        public void MonoServiceRestoresTheHistoryServesAndSavesItOnStop()
        {
            // mono-service takes its default lock and this process's TMPDIR, so the models find it
            // as they find an installed service; the in-process one makes way.
            Suite.StopService();
            // SYSTEMDRIVE is set to this folder for mono-service, so MemCheck.usg here is the
            // history the service restores and later saves.
            string root = Path.Combine(Suite.Home, "mono-service");
            Directory.CreateDirectory(root);
            string usg = Path.Combine(root, "MemCheck.usg");
            // One sample more than the history holds: the oldest (1) is dropped on restore.
            File.WriteAllBytes(usg, new byte[] { 1 }.Concat(Enumerable.Repeat((byte)85, 10000)).ToArray());

            // The launched process exits while the service keeps running, so the test then polls
            // for the lock and for MemCheckv25 in the temp folder, allowing 20 seconds.
            ProcessStartInfo info = new ProcessStartInfo("mono-service", "-d:" + Suite.Bin + " MemCheck.exe");
            info.UseShellExecute = false;
            info.EnvironmentVariables["SYSTEMDRIVE"] = root;
            Process.Start(info).WaitForExit();
            Assert.True(Suite.Pump(() => ServicesInfo.MemCheck.Active && File.Exists(Path.Combine(Suite.Temp, "MemCheckv25")), 20000));
            // mono-service takes SIGTERM once OnStart has returned; a stop sent before that ends it unsaved.
            Thread.Sleep(1000);
            // The restored history of 85% samples makes the model report an upgrade as
            // recommended.
            using (MemoryModel model = new MemoryModel())
                Assert.True(model.MemoryUpgradeRecommendation);

            // The lock file holds the service's pid, as HoldLock writes it; kill sends SIGTERM,
            // and the /proc entry disappearing marks the exit.
            int pid = int.Parse(File.ReadAllText(Suite.Lock).Trim());
            MemoryInfo.MEMORYSTATUSEX status = new MemoryInfo.MEMORYSTATUSEX();
            MemoryInfo.GlobalMemoryStatusEx(ref status);
            Process.Start("kill", pid.ToString()).WaitForExit();
            Assert.True(Suite.Pump(() => !Directory.Exists("/proc/" + pid), 20000));
            byte[] saved = File.ReadAllBytes(usg);
            // Worked count: 10001 bytes were written, and restoring drops the leading 1 to leave
            // 10000 samples of 85; the sample taken at start then pushes out one 85, leaving 9999
            // of them and the new sample last.
            Assert.Equal(10000, saved.Length);
            Assert.All(saved.Take(9999), sample => Assert.Equal(85, sample));
            // The sample taken at start follows them.
            Assert.InRange(saved[9999], status.dwMemoryLoad - 5, status.dwMemoryLoad + 5);
        }

        [Fact]
        public void ModelsReachTheServiceOverIpc()
        {
            // Holding the lock makes the model see the service as running and go through IPC.
            TestService service = Suite.Service(true);
            using (MemoryModel model = new MemoryModel())
            {
                model.AutoMemOptEnabled = true;
                Assert.True(model.AutoMemOptEnabled);
                // Each setter is expected to reach the service, which stores 1 or 0 under the HKLM
                // Configuration key.
                Assert.Equal(1, RegControl.RegGetValue(Suite.Configuration + "AutoMemOpt"));
                model.AutoMemOptEnabled = false;
                Assert.Equal(0, RegControl.RegGetValue(Suite.Configuration + "AutoMemOpt"));
                model.AutoInformEnabled = true;
                Assert.Equal(1, RegControl.RegGetValue(Suite.Configuration + "AutoInform"));
                model.AutoInformEnabled = false;
                Assert.False(model.AutoInformEnabled);
                Assert.True(model.IsConnected);
                // True because the in-process service restored 1000 samples at 85%.
                Assert.True(model.MemoryUpgradeRecommendation);
                model.FreePhysicallMemory(false);
            }

            Suite.ClearDisk();
            Suite.Write(Path.Combine(Suite.Trash, "old.txt"), 5000);
            using (DiskModel disk = new DiskModel())
            {
                Assert.True(Suite.Pump(() => disk.Ready));
                // The trash, emptied and then seeded with one 5000-byte file, is what
                // RecycleBinSize reports.
                Assert.Equal(5000, disk.RecycleBinSize);
                disk.EmptyRecycleBin(false);
                Assert.Equal(0, disk.RecycleBinSize);

                // A remote call that fails leaves the recycle bin free for the next query.
                RemotingServices.Disconnect(Suite.Field<MarshalByRefObject>(service, "memCheck"));
                // After the disconnect, the remote call throws. The follow-up runs on a task with
                // a 5-second limit, so a call that blocks instead of failing makes Wait return
                // false rather than hang the test.
                Assert.ThrowsAny<Exception>(() => disk.RecycleBinSize);
                Assert.True(Task.Run(() => { try { return disk.RecycleBinSize; } catch (Exception) { return -1; } }).Wait(5000));
            }
            // The disconnected service must not reach later tests; the next Service call starts a
            // new one.
            Suite.StopService();
        }

        [Fact]
        public void AutoInformLaunchesThePopupAndStartsAfresh()
        {
            // AutoInform is switched on before OnStart and set back to 0 in finally, whatever the
            // outcome.
            RegControl.RegSetValue(Suite.Configuration + "AutoInform", 1);
            MemCheck.Service.MemCheck memCheck = new MemCheck.Service.MemCheck();
            try
            {
                File.WriteAllBytes(memCheck.DataBackupFile, Enumerable.Repeat((byte)85, 1000).ToArray());
                memCheck.OnStart();
                // TotalDataNumber falling to 0 shows the history is discarded; the test then waits
                // for a popup process to appear.
                Assert.True(Suite.Pump(() => memCheck.TotalDataNumber == 0));
                Assert.True(Suite.Pump(() => popups().Any()));
            }
            finally
            {
                memCheck.OnStop();
                RegControl.RegSetValue(Suite.Configuration + "AutoInform", 0);
                // Popups are killed by pid so none outlive the test.
                foreach (int pid in popups())
                    Process.GetProcessById(pid).Kill();
            }
        }

        /// <summary>
        /// Finds popups by scanning /proc for numeric entries whose command line names
        /// ePerformance.PopupWindow.exe; a process that exits mid-scan makes the read throw and is
        /// skipped.
        /// </summary>
        private static int[] popups()
        {
            return Directory.GetDirectories("/proc").Select(Path.GetFileName).Where(name => name.All(char.IsDigit))
                .Where(pid => { try { return File.ReadAllText("/proc/" + pid + "/cmdline").Contains("ePerformance.PopupWindow.exe"); } catch { return false; } })
                .Select(int.Parse).ToArray();
        }

        [Fact]
        public void RatiosWaitForAThousandSamples()
        {
            MemCheck.Service.MemCheck memCheck = new MemCheck.Service.MemCheck();
            // 998 stored samples, plus at most the one taken at start, stay under a thousand, so
            // both ratios report -1; the range allows for the start sample being taken or not yet.
            File.WriteAllBytes(memCheck.DataBackupFile, Enumerable.Repeat((byte)90, 998).ToArray());
            memCheck.OnStart();
            try
            {
                Assert.Equal(-1, memCheck.Above60Ratio);
                Assert.Equal(-1, memCheck.Above80Ratio);
                Assert.InRange(memCheck.TotalDataNumber, 998, 999);
            }
            finally
            {
                memCheck.OnStop();
            }
        }

        [Fact]
        public void CustomCommandsAndPowerEvents()
        {
            TestService service = Suite.Service(true);
            // The MemCheck inside the service is read by reflection to inspect its worker threads.
            MemCheck.Service.MemCheck memCheck = Suite.Field<MemCheck.Service.MemCheck>(service, "memCheck");
            // After 230 the test expects AutoMemOpt stored as 1 with autoMemOptThread alive; after
            // 231, 0 with the field null; 235 and 236 do the same for AutoInform.
            service.Command(230);
            Assert.Equal(1, RegControl.RegGetValue(Suite.Configuration + "AutoMemOpt"));
            Assert.True(Suite.Field<Thread>(memCheck, "autoMemOptThread").IsAlive);
            service.Command(231);
            Assert.Equal(0, RegControl.RegGetValue(Suite.Configuration + "AutoMemOpt"));
            Assert.Null(Suite.Field<Thread>(memCheck, "autoMemOptThread"));
            service.Command(235);
            Assert.Equal(1, RegControl.RegGetValue(Suite.Configuration + "AutoInform"));
            service.Command(236);
            Assert.Equal(0, RegControl.RegGetValue(Suite.Configuration + "AutoInform"));

            using (Suite.PageHolder holder = new Suite.PageHolder())
            {
                // The holder keeps 32 MB of file pages resident; after 201 they must fall to a
                // quarter or less, for example from about 32768 kB to at most 8192 kB.
                int before = holder.ResidentFileKB;
                service.Command(201);
                Assert.InRange(holder.ResidentFileKB, 0, before / 4);
            }
            try
            {
                // 240 is expected to start the popup, which is killed in finally whether or not it
                // appeared.
                service.Command(240);
                Assert.True(Suite.Pump(() => popups().Any()));
            }
            finally
            {
                foreach (int pid in popups())
                    Process.GetProcessById(pid).Kill();
            }

            // QuerySuspend is accepted and stops the sampling thread, leaving its field null;
            // ResumeSuspend starts a new one.
            Assert.True(service.Power(PowerBroadcastStatus.QuerySuspend));
            Assert.Null(Suite.Field<Thread>(memCheck, "collectMemUsageThread"));
            Assert.True(service.Power(PowerBroadcastStatus.ResumeSuspend));
            Assert.True(Suite.Field<Thread>(memCheck, "collectMemUsageThread").IsAlive);
        }
    }
}
