/*
 * Declares the Win32 functions, structures, flags and constants reached through P/Invoke, grouped
 * by use: walking processes, asking about drives, reporting and querying service status, and
 * acting in the console user's session. The structures mirror native layouts field by field, so
 * their order, widths and character sets must stay as they are. Handles from the open and create
 * functions belong to the caller, who releases them with CloseHandle or, for the service manager,
 * CloseServiceHandle.
 */
using System;
using System.Runtime.InteropServices;

namespace ePerformance.Library
{
    /// <summary>
    /// Flags for CreateToolhelp32Snapshot.
    /// </summary>
    [Flags]
    public enum SnaphotFlags : uint
    {
        SNAPPROCESS = 0x00000002
    }

    /// <summary>
    /// Access rights for OpenProcess.
    /// </summary>
    [Flags]
    public enum ProcessAccessFlags : uint
    {
        ALL = 0x001F0FFF
    }

    /// <summary>
    /// The Win32 declarations the library and the service call.
    /// </summary>
    public class NativeAPI
    {
        #region process

        /// <summary>
        /// Ansi, like the two imports that fill it; the exe name is an inline buffer of 260
        /// characters, not a pointer.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
        public struct PROCESSENTRY32
        {
            /// <summary>
            /// Must be set to Marshal.SizeOf of this struct before Process32First, or the call
            /// fails.
            /// </summary>
            public uint dwSize;
            public uint cntUsage;
            public uint th32ProcessID;
            /// <summary>
            /// IntPtr so this field takes 8 bytes in a 64-bit process and the later fields keep
            /// their native offsets.
            /// </summary>
            public IntPtr th32DefaultHeapID;
            public uint th32ModuleID;
            public uint cntThreads;
            public uint th32ParentProcessID;
            public int pcPriClassBase;
            public uint dwFlags;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string szExeFile;
        }

        /// <summary>
        /// On failure it returns INVALID_HANDLE_VALUE (-1), not zero; a good handle is closed with
        /// CloseHandle.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr CreateToolhelp32Snapshot(uint dwFlags, uint th32ProcessID);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        public static extern int Process32First(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
        public static extern int Process32Next(IntPtr hSnapshot, ref PROCESSENTRY32 lppe);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern IntPtr OpenProcess(uint dwDesiredAccess, bool bInheritHandle, uint dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool SetProcessWorkingSetSize(IntPtr hProcess, int dwMinimumWorkingSetSize, int dwMaximumWorkingSetSize);

        [DllImport("kernel32.dll", SetLastError = true)]
        public static extern bool CloseHandle(IntPtr hObject);

        /// <summary>
        /// True in a 64-bit process, where native structures keep their natural alignment.
        /// </summary>
        public static bool IsWin64
        {
            get { return IntPtr.Size == 8; }
        }

        #endregion

        #region drives

        public enum DriveType : uint
        {
            DRIVE_UNKNOWN = 0,
            DRIVE_NO_ROOT_DIR = 1,
            DRIVE_REMOVABLE = 2,
            DRIVE_FIXED = 3,
            DRIVE_REMOTE = 4,
            DRIVE_CDROM = 5,
            DRIVE_RAMDISK = 6
        }

        /// <summary>
        /// A bit mask with bit 0 for drive A; e.g. 0x0C has bits 2 and 3 set, so drives C and D
        /// exist.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern uint GetLogicalDrives();

        /// <summary>
        /// Takes a root path with a trailing backslash, such as C:\; DRIVE_NO_ROOT_DIR means it
        /// names no mounted volume.
        /// </summary>
        [DllImport("kernel32.dll", CharSet = CharSet.Auto)]
        public static extern DriveType GetDriveType(string lpRootPathName);

        [Flags]
        public enum EFileAccess : uint
        {
            GenericRead = 0x80000000,
            GenericWrite = 0x40000000
        }

        [Flags]
        public enum EFileShare : uint
        {
            /// <summary>
            /// None shares nothing, so CreateFile fails while any other handle is open on the
            /// target.
            /// </summary>
            None = 0x00000000,
            Read = 0x00000001,
            Write = 0x00000002
        }

        public enum ECreationDisposition : uint
        {
            OpenExisting = 3
        }

        [Flags]
        public enum EFileAttributes : uint
        {
            Normal = 0x00000080
        }

        [DllImport("kernel32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr CreateFile(string lpFileName, EFileAccess dwDesiredAccess, EFileShare dwShareMode,
            IntPtr lpSecurityAttributes, ECreationDisposition dwCreationDisposition, EFileAttributes dwFlagsAndAttributes,
            IntPtr hTemplateFile);

        #endregion

        #region service

        [Flags]
        public enum SERVICE_TYPES : int
        {
            SERVICE_WIN32_OWN_PROCESS = 0x00000010,
            SERVICE_INTERACTIVE_PROCESS = 0x00000100
        }

        public enum SERVICE_STATE : int
        {
            SERVICE_STOPPED = 0x00000001,
            SERVICE_START_PENDING = 0x00000002,
            SERVICE_STOP_PENDING = 0x00000003,
            SERVICE_RUNNING = 0x00000004
        }

        /// <summary>
        /// Seven 32-bit fields in native order; SetServiceStatus reads and QueryServiceStatus fills
        /// this layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct SERVICE_STATUS
        {
            public SERVICE_TYPES ServiceType;
            public SERVICE_STATE CurrentState;
            public int ControlsAccepted;
            public int Win32ExitCode;
            public int ServiceSpecificExitCode;
            /// <summary>
            /// Used only in pending states: CheckPoint rises with each progress report; WaitHint is
            /// milliseconds until the next.
            /// </summary>
            public int CheckPoint;
            public int WaitHint;
        }

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool SetServiceStatus(IntPtr hServiceStatus, ref SERVICE_STATUS lpServiceStatus);

        /// <summary>
        /// Least rights: connecting to the manager and reading one service's status.
        /// </summary>
        public const uint SC_MANAGER_CONNECT = 0x00000001;
        public const uint SERVICE_QUERY_STATUS = 0x00000004;

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr OpenSCManager(string lpMachineName, string lpDatabaseName, uint dwDesiredAccess);

        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern IntPtr OpenService(IntPtr hSCManager, string lpServiceName, uint dwDesiredAccess);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool QueryServiceStatus(IntPtr hService, ref SERVICE_STATUS lpServiceStatus);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool CloseServiceHandle(IntPtr hSCObject);

        #endregion

        #region user session

        /// <summary>
        /// Auto marshals the strings as Unicode, as the Auto import of CreateProcessAsUser expects;
        /// cb must hold Marshal.SizeOf of the struct.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct STARTUPINFO
        {
            public int cb;
            public string lpReserved;
            /// <summary>
            /// Window station and desktop, e.g. winsta0\default, where the new program's windows
            /// appear.
            /// </summary>
            public string lpDesktop;
            public string lpTitle;
            public int dwX, dwY, dwXSize, dwYSize, dwXCountChars, dwYCountChars, dwFillAttribute, dwFlags;
            public short wShowWindow, cbReserved2;
            public IntPtr lpReserved2, hStdInput, hStdOutput, hStdError;
        }

        /// <summary>
        /// Filled by CreateProcessAsUser; both handles belong to the caller and must be closed even
        /// when the process is not waited on.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct PROCESS_INFORMATION
        {
            public IntPtr hProcess;
            public IntPtr hThread;
            public int dwProcessId;
            public int dwThreadId;
        }

        [DllImport("kernel32.dll")]
        public static extern uint WTSGetActiveConsoleSessionId();

        /// <summary>
        /// Works only for a caller running as LocalSystem; the token returned is the caller's to
        /// close.
        /// </summary>
        [DllImport("wtsapi32.dll", SetLastError = true)]
        public static extern bool WTSQueryUserToken(uint sessionId, out IntPtr phToken);

        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool ImpersonateLoggedOnUser(IntPtr hToken);

        /// <summary>
        /// Impersonation is per thread, so this must run on the thread that called
        /// ImpersonateLoggedOnUser.
        /// </summary>
        [DllImport("advapi32.dll", SetLastError = true)]
        public static extern bool RevertToSelf();

        /// <summary>
        /// With a null application name the first token of lpCommandLine is the program, so a path
        /// with spaces needs quotes.
        /// </summary>
        [DllImport("advapi32.dll", CharSet = CharSet.Auto, SetLastError = true)]
        public static extern bool CreateProcessAsUser(IntPtr hToken, string lpApplicationName, string lpCommandLine,
            IntPtr lpProcessAttributes, IntPtr lpThreadAttributes, bool bInheritHandles, uint dwCreationFlags,
            IntPtr lpEnvironment, string lpCurrentDirectory, ref STARTUPINFO lpStartupInfo,
            out PROCESS_INFORMATION lpProcessInformation);

        #endregion
    }
}
