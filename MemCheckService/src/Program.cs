/*
 * Entry point that installs the Windows service, removes it, or runs it. With the single argument
 * /i it registers an auto-start service through the Service Control Manager APIs declared here.
 * With /u it stops the service where it can and then deletes it. Any other number of arguments
 * hands a Service instance to ServiceBase.Run, while a single argument other than /i or /u does
 * nothing. The constants are named Win32 access, type, start, error and control codes.
 */
using System;
using Microsoft.Win32;
using System.Runtime.InteropServices;
using System.ServiceProcess;
using System.Windows.Forms;
namespace MemCheck.Service
{
    static class Program
    {

        /// <summary>
        /// Standard rights shared by the composite masks below. For example, SERVICE_ALL_ACCESS is
        /// this ORed with the nine service rights, 0x1FF, giving 0x000F01FF.
        /// </summary>
        public const uint STANDARD_RIGHTS_REQUIRED = 0x000F0000;


        /// <summary>
        /// Service Control Manager rights; SC_MANAGER_ALL_ACCESS is STANDARD_RIGHTS_REQUIRED plus
        /// all six rights listed here, which together make 0x3F.
        /// </summary>
        public const uint SC_MANAGER_CONNECT = 0x00000001;
        public const uint SC_MANAGER_CREATE_SERVICE = 0x00000002;
        public const uint SC_MANAGER_ENUMERATE_SERVICE = 0x00000004;
        public const uint SC_MANAGER_LOCK = 0x00000008;
        public const uint SC_MANAGER_QUERY_LOCK_STATUS = 0x00000010;
        public const uint SC_MANAGER_MODIFY_BOOT_CONFIG = 0x00000020;
        public const uint SC_MANAGER_ALL_ACCESS = 0x000F003F;


        /// <summary>
        /// Per-service rights; InstallService asks for SERVICE_ALL_ACCESS on the new service.
        /// </summary>
        public const uint SERVICE_QUERY_CONFIG = 0x00000001;
        public const uint SERVICE_CHANGE_CONFIG = 0x00000002;
        public const uint SERVICE_QUERY_STATUS = 0x00000004;
        public const uint SERVICE_ENUMERATE_DEPENDENTS = 0x00000008;
        public const uint SERVICE_START = 0x00000010;
        public const uint SERVICE_STOP = 0x00000020;
        public const uint SERVICE_PAUSE_CONTINUE = 0x00000040;
        public const uint SERVICE_INTERROGATE = 0x00000080;
        public const uint SERVICE_USER_DEFINED_CONTROL = 0x00000100;
        public const uint SERVICE_ALL_ACCESS = 0x000F01FF;


        /// <summary>
        /// Generic and standard rights; UninstallService opens the manager with GENERIC_WRITE and
        /// the service with DELETE only.
        /// </summary>
        public const uint GENERIC_ALL = 0x10000000;
        public const uint GENERIC_EXECUTE = 0x20000000;
        public const uint GENERIC_WRITE = 0x40000000;
        public const uint GENERIC_READ = 0x80000000;
        public const uint ACCESS_SYSTEM_SECURITY = 0x01000000;
        public const uint DELETE = 0x00010000;
        public const uint READ_CONTROL = 0x00020000;
        public const uint WRITE_DAC = 0x00040000;
        public const uint WRITE_OWNER = 0x00080000;


        /// <summary>
        /// Service type bits; SERVICE_DRIVER leaves out SERVICE_ADAPTER, giving 1 | 2 | 8 = 0xB.
        /// </summary>
        public const uint SERVICE_KERNEL_DRIVER = 0x00000001;
        public const uint SERVICE_FILE_SYSTEM_DRIVER = 0x00000002;
        public const uint SERVICE_ADAPTER = 0x00000004;
        public const uint SERVICE_RECOGNIZER_DRIVER = 0x00000008;

        public const uint SERVICE_DRIVER = (SERVICE_KERNEL_DRIVER | SERVICE_FILE_SYSTEM_DRIVER | SERVICE_RECOGNIZER_DRIVER);

        public const uint SERVICE_WIN32_OWN_PROCESS = 0x00000010;
        public const uint SERVICE_WIN32_SHARE_PROCESS = 0x00000020;
        public const uint SERVICE_WIN32 = (SERVICE_WIN32_OWN_PROCESS | SERVICE_WIN32_SHARE_PROCESS);


        public const uint SERVICE_INTERACTIVE_PROCESS = 0x00000100;


        /// <summary>
        /// Combines every type bit defined above: 0x30 | 0x4 | 0xB | 0x100 = 0x13F.
        /// </summary>
        public const uint SERVICE_TYPE_ALL = (SERVICE_WIN32 | SERVICE_ADAPTER | SERVICE_DRIVER | SERVICE_INTERACTIVE_PROCESS);


        /// <summary>
        /// Start types; InstallService registers with SERVICE_AUTO_START.
        /// </summary>
        public const uint SERVICE_BOOT_START = 0x00000000;
        public const uint SERVICE_SYSTEM_START = 0x00000001;
        public const uint SERVICE_AUTO_START = 0x00000002;
        public const uint SERVICE_DEMAND_START = 0x00000003;
        public const uint SERVICE_DISABLED = 0x00000004;


        /// <summary>
        /// Error-control levels; InstallService registers with SERVICE_ERROR_NORMAL.
        /// </summary>
        public const uint SERVICE_ERROR_IGNORE = 0x00000000;
        public const uint SERVICE_ERROR_NORMAL = 0x00000001;
        public const uint SERVICE_ERROR_SEVERE = 0x00000002;
        public const uint SERVICE_ERROR_CRITICAL = 0x00000003;


        public const uint SERVICE_CONTROL_STOP = 0x00000001;
        public const uint SERVICE_CONTROL_PAUSE = 0x00000002;
        public const uint SERVICE_CONTROL_CONTINUE = 0x00000003;
        public const uint SERVICE_CONTROL_INTERROGATE = 0x00000004;
        public const uint SERVICE_CONTROL_SHUTDOWN = 0x00000005;
        public const uint SERVICE_CONTROL_PARAMCHANGE = 0x00000006;
        public const uint SERVICE_CONTROL_NETBINDADD = 0x00000007;
        public const uint SERVICE_CONTROL_NETBINDREMOVE = 0x00000008;
        public const uint SERVICE_CONTROL_NETBINDENABLE = 0x00000009;
        public const uint SERVICE_CONTROL_NETBINDDISABLE = 0x0000000A;

        #region windows api

        /// <summary>
        /// SetLastError = true keeps each call's Win32 error code available through
        /// Marshal.GetLastWin32Error.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr OpenSCManager(string lpMachineName, string lpDatabaseName, uint dwDesiredAccess);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool CloseServiceHandle(IntPtr hSCObject);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);

        /// <summary>
        /// lpdwTagId is passed by value, and install passes 0. lpDependencies takes the char array
        /// of NUL-separated names built in InstallService.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr CreateService(IntPtr hSCManager, string lpServiceName, string lpDisplayName, uint dwDesiredAccess, uint dwSerivceType, uint dwStartType, uint dwErrorControl, string lpBinaryPathName, string lpLoadOrderGroup, int lpdwTagId, char[] lpDependencies, string lpServiceStartName, string lpPassword);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern int DeleteService(IntPtr hService);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool StartService(IntPtr hService, uint dwNumServiceArgs, string lpServiceArgVectors);
        #endregion

        /// <summary>
        /// The install and uninstall paths both use this name, so it must match the registered
        /// service.
        /// </summary>
        private static string serviceName = "ePerfServ";
        private static string displayName = "Alririo ePerformance Service";
        /// <summary>
        /// Empty, so the dependency array holds only the two terminating NULs, which means no
        /// dependencies.
        /// </summary>
        private static string dependency = "";
        /// <summary>
        /// The binary is registered as this file inside Application.StartupPath, so it must sit
        /// next to the program doing the install.
        /// </summary>
        private static string exeName = "MemCheck.exe";

        public static void InstallService()
        {
            IntPtr handle = IntPtr.Zero;
            try
            {
                handle = OpenSCManager(null, null, SC_MANAGER_CREATE_SERVICE);
                // A zero handle fails this test, and nothing is created.
                if (handle.ToInt64() > 0)
                {
                    // Commas become NUL, turning a comma-separated dependency list into the
                    // NUL-separated, double-NUL-terminated form CreateService reads.
                    char[] depend = (dependency + "\0\0").ToCharArray();
                    for (int i = 0; i < depend.Length; i++)
                    {
                        if (depend[i] == ',')
                            depend[i] = '\0';
                    }

                    // Registers an own-process, auto-start service whose binary is exeName in this
                    // executable's folder. A null start name runs it as LocalSystem. Exceptions
                    // are swallowed, and the SCM handle is closed below either way; the new
                    // service's handle is closed at once.
                    IntPtr service = CreateService(handle, serviceName, displayName,
                      SERVICE_ALL_ACCESS, SERVICE_WIN32_OWN_PROCESS, SERVICE_AUTO_START,
                      SERVICE_ERROR_NORMAL, Application.StartupPath + "\\" + exeName, null, 0,
                      depend, null, string.Empty);
                    if (!service.Equals(IntPtr.Zero))
                        CloseServiceHandle(service);
                }
            }
            catch { }

            if (!handle.Equals(IntPtr.Zero))
                CloseServiceHandle(handle);
        }

        public static void UninstallService()
        {
            // Deletes the service only once it is stopped or a stop has been requested. A paused
            // service is continued and then stopped, and a running one is stopped; any other
            // state, or a service that cannot stop, stays registered. Any exception, such as one
            // raised for a service that does not exist, is swallowed.
            IntPtr handle = IntPtr.Zero;
            try
            {
                bool isStopped = false;
                ServiceController sc = new ServiceController(serviceName);
                if (sc != null)
                {
                    if (sc.Status.Equals(ServiceControllerStatus.Stopped))
                        isStopped = true;
                    else if (sc.Status.Equals(ServiceControllerStatus.Paused))
                    {
                        if (sc.CanPauseAndContinue && sc.CanStop)
                        {
                            sc.Continue();
                            sc.Stop();
                            isStopped = true;
                        }
                    }
                    else if (sc.CanStop && sc.Status.Equals(ServiceControllerStatus.Running))
                    {
                        sc.Stop();
                        isStopped = true;
                    }
                    sc.Close();
                    sc.Dispose();
                }

                if (isStopped)
                {
                    // GENERIC_WRITE on the manager and DELETE on the service are the only rights
                    // this path asks for.
                    handle = OpenSCManager(null, null, GENERIC_WRITE);
                    if (handle.ToInt64() > 0)
                    {
                        IntPtr s = OpenService(handle, serviceName, DELETE);
                        if (s.ToInt64() > 0)
                        {
                            // Returns early after closing both handles, which skips the close
                            // below.
                            DeleteService(s);
                            CloseServiceHandle(s);
                            CloseServiceHandle(handle);
                            return;
                        }
                    }
                }
            }
            catch { }

            if (!handle.Equals(IntPtr.Zero))
                CloseServiceHandle(handle);
        }

        static void Main(string[] args)
        {
            if (args.Length == 1)
            {
                if (args[0].Equals("/i"))
                {
                    //install service
                    InstallService();
                    return;
                }
                else if (args[0].Equals("/u"))
                {
                    //uninstall service
                    UninstallService();
                    return;
                }
            }
            else
            {
                ServiceBase[] services;
                services = new ServiceBase[]
                {
                new Service()
                };
                // Blocks while the Service Control Manager drives the service, and returns once it
                // stops.
                ServiceBase.Run(services);
            }
        }
    }
}
