using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Security.Principal;

namespace ePerformance.Library
{
    /// <summary>
    /// Lets the service act as the user of the active console session.
    /// </summary>
    public class ImpersonateUser
    {
        private const uint NO_SESSION = 0xFFFFFFFF;
        private static IntPtr userToken = IntPtr.Zero;

        /// <summary>
        /// The account name of a well-known SID, e.g. BUILTIN\Users.
        /// </summary>
        public static string GetNameByWellKnownSidType(WellKnownSidType type)
        {
            return new SecurityIdentifier(type, null).Translate(typeof(NTAccount)).ToString();
        }

        /// <summary>
        /// The token of the console session's user, or IntPtr.Zero when nobody is logged on.
        /// </summary>
        private static IntPtr consoleUserToken()
        {
            IntPtr token;
            uint session = NativeAPI.WTSGetActiveConsoleSessionId();
            if (session == NO_SESSION || !NativeAPI.WTSQueryUserToken(session, out token))
                return IntPtr.Zero;
            return token;
        }

        public static bool StartToImpersonateCurrentUser()
        {
            IntPtr token = consoleUserToken();
            if (token == IntPtr.Zero)
                return false;
            if (!NativeAPI.ImpersonateLoggedOnUser(token))
            {
                NativeAPI.CloseHandle(token);
                return false;
            }
            userToken = token;
            return true;
        }

        public static bool StopToImpersonateCurrentUser()
        {
            bool reverted = NativeAPI.RevertToSelf();
            if (userToken != IntPtr.Zero)
            {
                NativeAPI.CloseHandle(userToken);
                userToken = IntPtr.Zero;
            }
            return reverted;
        }

        /// <summary>
        /// Starts the program as the console session's user; false when there is none or the
        /// start fails.
        /// </summary>
        public static bool ImpersonateUserToCreateProcess(ProcessStartInfo info)
        {
            IntPtr token = consoleUserToken();
            if (token == IntPtr.Zero)
                return false;
            NativeAPI.STARTUPINFO startup = new NativeAPI.STARTUPINFO();
            startup.cb = Marshal.SizeOf(typeof(NativeAPI.STARTUPINFO));
            startup.lpDesktop = "winsta0\\default";
            NativeAPI.PROCESS_INFORMATION process;
            string commandLine = (info.FileName + " " + info.Arguments).Trim();
            bool started = NativeAPI.CreateProcessAsUser(token, null, commandLine, IntPtr.Zero, IntPtr.Zero, false, 0,
                IntPtr.Zero, info.WorkingDirectory, ref startup, out process);
            if (started)
            {
                NativeAPI.CloseHandle(process.hThread);
                NativeAPI.CloseHandle(process.hProcess);
            }
            NativeAPI.CloseHandle(token);
            return started;
        }
    }
}
