/*
 * Wraps two kernel32 memory-status calls behind static methods that fill caller-supplied structs
 * by reference. The Ex wrapper first writes the struct's byte size into dwLength, which the native
 * call requires, then returns the native success flag.
 */
using System;
using System.Runtime.InteropServices;

namespace ePerformance.Library
{
    public class MemoryInfo
    {
        #region UN-MANAGED

        /// <summary>
        /// Unlike the Ex wrapper, this leaves dwLength as the caller set it.
        /// </summary>
        public static void GlobalMemoryStatus(ref MEMORY_INFO meminfo)
        {
            NativeMethods.GlobalMemoryStatus(ref meminfo);
        }
        public static bool GlobalMemoryStatusEx(ref MEMORYSTATUSEX lpBuffer)
        {
            // Marshal.SizeOf gives the unmanaged size, and GlobalMemoryStatusEx fails if dwLength
            // does not match it.
            lpBuffer.dwLength = Marshal.SizeOf(lpBuffer);

            return NativeMethods.GlobalMemoryStatusEx(ref lpBuffer);
        }
        #endregion UNMANAGED


        #region NATIVE
        class NativeMethods
        {
            [DllImport("kernel32")]
            public static extern void GlobalMemoryStatus(ref MEMORY_INFO meminfo);

            /// <summary>
            /// SetLastError lets callers read Marshal.GetLastWin32Error after a false return.
            /// </summary>
            [DllImport("kernel32.dll", SetLastError = true)]
            [return: MarshalAs(UnmanagedType.Bool)]
            public static extern bool GlobalMemoryStatusEx(
                ref MEMORYSTATUSEX lpBuffer);
        }
        #endregion NATIVE



        #region STRUCTS
        public struct MEMORY_INFO
        {
            public UInt32 dwLength;
            public UInt32 dwMemoryLoad;
            public IntPtr dwTotalPhys;
            public IntPtr dwAvailPhys;
            public IntPtr dwTotalPageFile;
            public IntPtr dwAvailPageFile;
            public IntPtr dwTotalVirtual;
            public IntPtr dwAvailVirtual;
        }


        /// <summary>
        /// Sequential layout keeps field order matching the native MEMORYSTATUSEX, and the Int64
        /// fields hold its 64-bit counters.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        public struct MEMORYSTATUSEX
        {
            public Int32 dwLength;
            public Int32 dwMemoryLoad;
            public Int64 ullTotalPhys;
            public Int64 ullAvailphys;
            public Int64 ullTotalPageFile;
            public Int64 ullAvailPageFile;
            public Int64 ullTotalVirtual;
            public Int64 ullAvailVirtual;
            public Int64 ullAvailExtendedVirtual;
        }

        #endregion

    }
}
