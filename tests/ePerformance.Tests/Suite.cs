using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting;
using System.Runtime.Remoting.Channels;
using System.ServiceProcess;
using System.Threading;
using System.Windows.Forms;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace ePerformance.Tests
{
    [CollectionDefinition("suite")]
    public class SuiteCollection : ICollectionFixture<Suite>
    {
    }

    /// <summary>
    /// The service as the SCM runs it, with its protected entry points opened for the tests.
    /// </summary>
    public class TestService : MemCheck.Service.Service
    {
        public void Start() { OnStart(null); }
        public void Stop() { OnStop(); }
        public void Command(int command) { OnCustomCommand(command); }
        public bool Power(PowerBroadcastStatus status) { return OnPowerEvent(status); }
    }

    /// <summary>
    /// Scratch folders (given to the test process by tests/run-tests.sh), the in-process service,
    /// and helpers to reach the designer's fields and handlers.
    /// </summary>
    public class Suite : IDisposable
    {
        public static readonly string Bin = AppDomain.CurrentDomain.BaseDirectory;
        public static readonly string Home = Environment.GetEnvironmentVariable("HOME");
        public static readonly string Temp = Path.GetTempPath();
        public static readonly string Cache = Path.Combine(Home, ".wininet");
        public static readonly string Trash = Path.Combine(Environment.GetEnvironmentVariable("XDG_DATA_HOME"), "Trash", "files");
        public const string Lock = "/tmp/MemCheck.exe.lock";
        public const string Configuration = @"HKLM\SOFTWARE\Alririo\Empowering Technology 2.5\Framework\Plugins\ePerformance\Configuration\";
        private static TestService service;
        private static bool installed;
        private static FileStream held;

        /// <summary>
        /// Registers ePerfServ as "MemCheck.exe /i" does, starts the service in this process (its
        /// history: 1000 samples at 85% load) and makes the SCM stand-in report it running or not,
        /// holding mono-service's lock as mono-service does.
        /// </summary>
        public static TestService Service(bool running)
        {
            // The program has one model of each kind, so their client channels are registered once
            // a process; each test builds its own.
            foreach (IChannel channel in ChannelServices.RegisteredChannels)
                if (channel.ChannelName.StartsWith("ipc ePerformance client"))
                    ChannelServices.UnregisterChannel(channel);
            if (!installed)
            {
                Assert.Equal(0, Run("MemCheck.exe", "/i"));
                File.WriteAllBytes(new MemCheck.Service.MemCheck().DataBackupFile, Enumerable.Repeat((byte)85, 1000).ToArray());
                installed = true;
            }
            if (service == null)
            {
                service = new TestService();
                service.Start();
            }
            if (held != null)
                held.Dispose();
            held = null;
            if (running)
                held = HoldLock(Lock);
            else
                File.Delete(Lock);
            return service;
        }

        /// <summary>
        /// Stops the in-process service, so another may serve MemCheckv25; the next Service call
        /// starts a new one.
        /// </summary>
        public static void StopService()
        {
            Service(false).Stop();
            RemotingServices.Disconnect(Field<MarshalByRefObject>(service, "memCheck"));
            service = null;
        }

        /// <summary>
        /// Writes this process's id to the file and locks it, as mono-service does with its lock file.
        /// </summary>
        public static FileStream HoldLock(string path)
        {
            FileStream file = new FileStream(path, FileMode.Create, FileAccess.ReadWrite);
            byte[] pid = System.Text.Encoding.ASCII.GetBytes(Process.GetCurrentProcess().Id.ToString());
            file.Write(pid, 0, pid.Length);
            file.Flush();
            file.Lock(0, pid.Length);
            return file;
        }

        public void Dispose()
        {
            if (service != null)
                service.Stop();
            if (held != null)
                held.Dispose();
            File.Delete(Lock);
        }

        /// <summary>
        /// Runs a program of the output folder under mono and returns its exit code.
        /// </summary>
        public static int Run(string program, string arguments)
        {
            ProcessStartInfo info = new ProcessStartInfo("mono", "\"" + Path.Combine(Bin, program) + "\" " + arguments);
            info.UseShellExecute = false;
            info.WorkingDirectory = Bin;
            using (Process process = Process.Start(info))
            {
                process.WaitForExit();
                return process.ExitCode;
            }
        }

        public static string Write(string path, int bytes)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllBytes(path, new byte[bytes]);
            return path;
        }

        /// <summary>
        /// Empties the temp folder, the WinInet cache and the trash.
        /// </summary>
        public static void ClearDisk()
        {
            foreach (string dir in new[] { Temp, Cache, Trash })
            {
                if (!Directory.Exists(dir))
                    continue;
                foreach (string file in Directory.GetFiles(dir, "*", SearchOption.AllDirectories))
                    if (!file.EndsWith("MemCheckv25"))
                        File.Delete(file);
            }
        }

        public static T Field<T>(object target, string name)
        {
            for (Type type = target.GetType(); type != null; type = type.BaseType)
            {
                FieldInfo field = type.GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
                if (field != null)
                    return (T)field.GetValue(target);
            }
            throw new MissingFieldException(name);
        }

        /// <summary>
        /// Clicks the target's button as the user does, so the designer's wiring is taken.
        /// </summary>
        public static void Click(object target, string button)
        {
            Field<Button>(target, button).PerformClick();
        }

        /// <summary>
        /// Raises a control's own event (OnClick, OnMouseDown ...) as the user's input does.
        /// </summary>
        public static void Raise(Control control, string method, EventArgs args)
        {
            try
            {
                typeof(Control).GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(control, new object[] { args });
            }
            catch (TargetInvocationException e)
            {
                throw e.InnerException;
            }
        }

        /// <summary>
        /// Runs the message loop until done holds or the time is up.
        /// </summary>
        public static bool Pump(Func<bool> done, int milliseconds = 10000)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!done())
            {
                if (watch.ElapsedMilliseconds > milliseconds)
                    return false;
                Application.DoEvents();
                Thread.Sleep(20);
            }
            return true;
        }

        /// <summary>
        /// Stops the presenter's refresh: a stopped test's models must not take the client
        /// channel's name while the service is up.
        /// </summary>
        public static void Stop(ePerformance.Presenter.MemoryPresenter presenter)
        {
            Field<System.Timers.Timer>(presenter, "updateTimer").Stop();
        }

        /// <summary>
        /// A process that has read a 32 MB file through a mapping and keeps it mapped.
        /// </summary>
        public sealed class PageHolder : IDisposable
        {
            private readonly Process process;

            public PageHolder()
            {
                string file = Write(Path.Combine(Home, "pages.bin"), 32 << 20);
                ProcessStartInfo info = new ProcessStartInfo("python3", "-c \"import mmap, sys, time; "
                    + "f = open(sys.argv[1], 'rb'); m = mmap.mmap(f.fileno(), 0, access=mmap.ACCESS_READ); "
                    + "sum(m[i] for i in range(0, len(m), 4096)); print(1, flush=True); time.sleep(600)\" " + file);
                info.UseShellExecute = false;
                info.RedirectStandardOutput = true;
                process = Process.Start(info);
                process.StandardOutput.ReadLine();
            }

            /// <summary>
            /// Its resident file pages in kB (RssFile).
            /// </summary>
            public int ResidentFileKB
            {
                get
                {
                    string line = File.ReadAllLines("/proc/" + process.Id + "/status").First(l => l.StartsWith("RssFile:"));
                    return int.Parse(line.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries)[1]);
                }
            }

            public void Dispose()
            {
                process.Kill();
                process.Dispose();
            }
        }

        public static Form Show(Control control)
        {
            Form form = new Form();
            form.AutoSize = true;
            form.Controls.Add(control);
            if (control is ePerformance.View.MainView)
                form.Disposed += delegate { Stop(Field<ePerformance.Presenter.MemoryPresenter>(control, "memory")); };
            form.Show();
            Application.DoEvents();
            return form;
        }
    }
}
