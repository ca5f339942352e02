/*
 * Walks the WinInet URL cache under a process-wide lock and, per entry type, either deletes
 * matching entries or measures them: it sums local file sizes for temporary files and counts
 * entries for cookies and history. One unmanaged buffer is allocated up front, grown whenever the
 * API reports a larger required size, reused for every entry and freed at the end. Enumeration
 * opens with FindFirstUrlCacheEntry, continues with FindNextUrlCacheEntry until
 * ERROR_NO_MORE_ITEMS or a failed retry, and closes the handle with FindCloseUrlCache.
 */
using System;
using System.Runtime.InteropServices;
using System.Threading;
using System.Runtime.InteropServices.ComTypes;
using System.IO;

namespace ePerformance.Library
{
    public class InternetCacheControl
    {
        /// <summary>
        /// Unnamed, so it serializes calls only among threads of this process; it is held for the
        /// whole enumeration, including buffer allocation and release.
        /// </summary>
        static Mutex mutexInternetCacheHandler = new Mutex(false);

        #region WinInet API.

		/// <summary>
		/// Mirrors the WinInet cache entry header; the string fields are pointers into the same
		/// unmanaged buffer the entry was written to, so they are only valid while that buffer
		/// holds this entry.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
		public struct INTERNET_CACHE_ENTRY_INFO
		{
			public int dwStructSize; 
			public IntPtr lpszSourceUrlName; 
			public IntPtr lpszLocalFileName; 
			public int CacheEntryType; 
			public int dwUseCount; 
			public int dwHitRate; 
			public int dwSizeLow; 
			public int dwSizeHigh; 
			public System.Runtime.InteropServices.ComTypes.FILETIME LastModifiedTime; 
			public System.Runtime.InteropServices.ComTypes.FILETIME ExpireTime; 
			public System.Runtime.InteropServices.ComTypes.FILETIME LastAccessTime; 
			public System.Runtime.InteropServices.ComTypes.FILETIME LastSyncTime; 
			public IntPtr lpHeaderInfo; 
			public int dwHeaderInfoSize; 
			public IntPtr lpszFileExtension; 
			public int dwExemptDelta; 			
		}

		public const int NORMAL_CACHE_ENTRY =0x00000001;
		public const int STABLE_CACHE_ENTRY =0x00000002;
		public const int STICKY_CACHE_ENTRY =0x00000004;
		
		public const int SPARE_CACHE_ENTRY =0x00010000;
		
		public const int OCX_CACHE_ENTRY =0x00020000;
		
		public const int COOKIE_CACHE_ENTRY =0x00100000;
		
		public const int URLHISTORY_CACHE_ENTRY = 0x00200000;

		public const int ERROR_NO_MORE_ITEMS = 259;
		public const int ERROR_ACCESS_DENIED = 5;
		public const int ERROR_FILE_NOT_FOUND = 2;
		public const int ERROR_INSUFFICIENT_BUFFER = 122; 

		[DllImport("wininet.dll",CharSet=CharSet.Auto,SetLastError=true)]
		public extern static IntPtr  FindFirstUrlCacheEntry( [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)]  string  lpszUrlSearchPattern, IntPtr lpFirstCacheEntryInfo, ref int lpdwFirstCacheEntryInfoBufferSize);
		
		[DllImport("wininet.dll",CharSet=CharSet.Auto,SetLastError=true)]
		public extern static bool FindNextUrlCacheEntry(IntPtr hEnumHandle, IntPtr  lpNextCacheEntryInfo, ref int  lpdwNextCacheEntryInfoBufferSize);
		
		[DllImport("wininet.dll",CharSet=CharSet.Auto,SetLastError=true)]
		public extern static bool FindCloseUrlCache(IntPtr	hEnumHandle);

		[DllImport("wininet.dll",CharSet=CharSet.Auto,SetLastError=true)]
		public extern static bool DeleteUrlCacheEntry(IntPtr lpszUrlName);

		[DllImport("wininet.dll",CharSet=CharSet.Auto,SetLastError=true)]
		public extern static bool GetUrlCacheEntryInfo ( [MarshalAs(System.Runtime.InteropServices.UnmanagedType.LPTStr)] string  lpszUrlName, IntPtr lpCacheEntryInfo, ref int lpdwCacheEntryInfoBufferSize);

		#endregion

		/// <summary>
		/// Returns total bytes for temporary files, entry count for cookies or history, or -1 for
		/// any action other than ENUM.
		/// </summary>
		public static long InternetCacheHandler(CacheType type, ActionType action)
		{
			string strFlag = null;
			int structSize = 0;
			// Starting size of 4096 bytes; it only grows, to whatever size the API reports as
			// needed.
			int capacity = 1024*4;
			IntPtr buffer = IntPtr.Zero;
			IntPtr hEnumHandle = IntPtr.Zero;
			INTERNET_CACHE_ENTRY_INFO ICEInfo;
			// Only ENUM adds to this, so other actions return -1.
			long rtn = action == ActionType.ENUM ? 0 : -1;

			switch (type)
			{
				case CacheType.TMPFILES:
					// A null pattern enumerates every entry; the prefixed patterns restrict
					// WinInet to cookie or visited-URL entries, and the type bits are still
					// checked inside the loop.
					strFlag = null;
					break;
				case CacheType.COOKIES:
					strFlag = "cookie:";
					break;
				case CacheType.HISTORY:
					strFlag = "visited:";
					break;
			}
			
			mutexInternetCacheHandler.WaitOne();

			structSize = capacity;
			buffer = Marshal.AllocHGlobal(capacity);

			// On a too-small buffer the call returns a zero handle and writes the required size
			// into structSize: with 4096 available and 5000 needed, structSize becomes 5000, which
			// triggers the single reallocation and retry below.
			hEnumHandle= FindFirstUrlCacheEntry(strFlag, buffer, ref structSize);
			
			//如果传入的 buffer 太小，则 reAlloc一个大点的空间.
			if (hEnumHandle == IntPtr.Zero && structSize > capacity)
			{
				capacity = structSize;
				buffer	=	Marshal.ReAllocHGlobal(buffer, (IntPtr)capacity);
				hEnumHandle= FindFirstUrlCacheEntry(strFlag, buffer, ref structSize);
			}

			if(hEnumHandle != IntPtr.Zero)
			{
				for(;;)
				{
					
					ICEInfo	= (INTERNET_CACHE_ENTRY_INFO)Marshal.PtrToStructure(buffer, typeof(INTERNET_CACHE_ENTRY_INFO)); 

					switch (type)
					{
						case CacheType.TMPFILES:
							// Temporary files are entries carrying neither the cookie bit nor the
							// history bit.
							if ((ICEInfo.CacheEntryType & (COOKIE_CACHE_ENTRY | URLHISTORY_CACHE_ENTRY)) == 0)
							{
								if (action == ActionType.DEL)
								{
									DeleteUrlCacheEntry(ICEInfo.lpszSourceUrlName);
								}
								else
								{
									try
									{
										// Entries with no local file name or a missing file throw
										// here and are skipped without changing the total.
										FileInfo	fileInfo	= new FileInfo(System.Runtime.InteropServices.Marshal.PtrToStringAuto(ICEInfo.lpszLocalFileName));
										rtn	+= fileInfo.Length;
									}
									catch
									{}
								}
							}
							break;
						
						case CacheType.COOKIES:
							if ((ICEInfo.CacheEntryType & COOKIE_CACHE_ENTRY) == COOKIE_CACHE_ENTRY)
							{
								if (action == ActionType.DEL)
								{
									DeleteUrlCacheEntry(ICEInfo.lpszSourceUrlName);
								}
								else
								{
									rtn	++;
								}
							}
							break;
						case CacheType.HISTORY:
							if ((ICEInfo.CacheEntryType & URLHISTORY_CACHE_ENTRY) == URLHISTORY_CACHE_ENTRY)
							{
								//must.
								if(GetUrlCacheEntryInfo(System.Runtime.InteropServices.Marshal.PtrToStringAuto(ICEInfo.lpszSourceUrlName), buffer, ref structSize))
								{
									// Only entries whose info lookup succeeds are deleted or
									// counted; the lookup writes into the shared buffer and
									// updates structSize.
									if (action == ActionType.DEL)
									{
										DeleteUrlCacheEntry(ICEInfo.lpszSourceUrlName);
									}
									else
									{
										rtn	++;
									}
								}
							}
							break;
					}

					// Reset because the preceding calls overwrite structSize with the size they
					// used or needed; without this, the next call could be told the buffer is
					// smaller than it is.
					structSize = capacity;
					
					if (! FindNextUrlCacheEntry(hEnumHandle, buffer, ref structSize))
					{
						if (Marshal.GetLastWin32Error() == ERROR_NO_MORE_ITEMS)
						{
							break;
						}
						else
						{
							// Any other failure is taken as a short buffer: grow to the reported
							// size and retry once; a second failure ends the walk.
							capacity = structSize;
							buffer = Marshal.ReAllocHGlobal(buffer,(IntPtr)capacity);
							if (!FindNextUrlCacheEntry(hEnumHandle, buffer,ref structSize))
								break;
						}
					}
				}
				
				// The handle is closed only when enumeration opened one, while the buffer below is
				// freed either way.
				FindCloseUrlCache(hEnumHandle);
			}

			Marshal.FreeHGlobal(buffer);

			mutexInternetCacheHandler.ReleaseMutex();

			return	rtn;
		}
    }
}
