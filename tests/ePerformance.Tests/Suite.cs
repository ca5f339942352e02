using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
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

        /// <summary>
        /// Registers ePerfServ as "MemCheck.exe /i" does, starts the service in this process once
        /// (its history: 1000 samples at 85% load) and makes the SCM stand-in report it running or not.
        /// </summary>
        public static TestService Service(bool running)
        {
            // The program has one model of each kind, so their client channels are registered once
            // a process; each test builds its own.
            foreach (IChannel channel in ChannelServices.RegisteredChannels)
                if (channel.ChannelName.StartsWith("ipc ePerformance client"))
                    ChannelServices.UnregisterChannel(channel);
            if (service == null)
            {
                Assert.Equal(0, Run("MemCheck.exe", "/i"));
                File.WriteAllBytes(new MemCheck.Service.MemCheck().DataBackupFile, Enumerable.Repeat((byte)85, 1000).ToArray());
                service = new TestService();
                service.Start();
            }
            if (running)
                File.WriteAllText(Lock, Process.GetCurrentProcess().Id.ToString());
            else
                File.Delete(Lock);
            return service;
        }

        public void Dispose()
        {
            if (service != null)
                service.Stop();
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
        /// Calls an event handler as the designer wires it.
        /// </summary>
        public static void Click(object target, string handler)
        {
            MethodInfo method = target.GetType().GetMethod(handler, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public);
            try
            {
                method.Invoke(target, new object[] { null, EventArgs.Empty });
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
