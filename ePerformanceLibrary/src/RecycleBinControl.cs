using System;
using System.Runtime.InteropServices;

namespace ePerformance.Library
{
    /// <summary>
    /// The shell's recycle bin queries.
    /// </summary>
    public class RecycleBinControl
    {
        /// <summary>
        /// Packed to 4, so in a 64-bit process the callers rebuild the size (see NativeAPI.IsWin64).
        /// </summary>
        [StructLayout(LayoutKind.Sequential, Pack = 4)]
        public struct SHQUERYRBININFO
        {
            public uint cbSize;
            public ulong i64Size;
            public ulong i64NumItems;
        }

        /// <summary>
        /// Returns 0 (S_OK) on success.
        /// </summary>
        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern int SHQueryRecycleBin(string pszRootPath, ref SHQUERYRBININFO pSHQueryRBInfo);

        [DllImport("shell32.dll", CharSet = CharSet.Auto)]
        public static extern int SHEmptyRecycleBin(UIntPtr hwnd, string pszRootPath, uint dwFlags);
    }
}
