/*
 * Trims the working set of one process, or of every process in a toolhelp snapshot when procID is
 * -1. Each process is opened with full access and passed to SetProcessWorkingSetSize with -1 for
 * both sizes, which the Win32 API treats as a request to remove as many pages as possible. Calls
 * are serialized by a static mutex, and any failure is swallowed.
 */
using System;
using System.Threading;
using System.Runtime.InteropServices;

namespace ePerformance.Library
{
    public class WorkingSetControl
    {
        static Mutex memOptProcMutex = new Mutex(false);

        public static void MemOptProc(int procID)
        {
            memOptProcMutex.WaitOne();

            IntPtr hSnapshot = IntPtr.Zero;
            try
            {
                hSnapshot = NativeAPI.CreateToolhelp32Snapshot((uint)SnaphotFlags.SNAPPROCESS, 0);
                NativeAPI.PROCESSENTRY32 procEntry = new NativeAPI.PROCESSENTRY32();
                procEntry.dwSize = (uint)Marshal.SizeOf(typeof(NativeAPI.PROCESSENTRY32));

                // If the snapshot yields no first process, the thrown exception is swallowed
                // below, so even a single-process request does nothing.
                int flag = NativeAPI.Process32First(hSnapshot, ref procEntry);
                if (flag == 0)
                    throw new Exception();

                IntPtr hProcessHandle;
                if (procID != -1)
                {
                    // 单个处理
                    if ((hProcessHandle = NativeAPI.OpenProcess((uint)ProcessAccessFlags.ALL, false, (uint)procID)) != IntPtr.Zero)
                    {
                        NativeAPI.SetProcessWorkingSetSize(hProcessHandle, -1, -1);
                        NativeAPI.CloseHandle(hProcessHandle);
                    }
                }
                else
                {
                    // 全部处理
                    do
                    {
                        // Process ID 0 is skipped; continue in a do-while still evaluates the loop
                        // condition, so the walk moves on to the next entry.
                        if (procEntry.th32ProcessID == 0)
                            continue;
                        else
                        {
                            // Processes that cannot be opened with the requested rights are passed
                            // over silently.
                            if ((hProcessHandle = NativeAPI.OpenProcess((uint)ProcessAccessFlags.ALL, false, procEntry.th32ProcessID)) != IntPtr.Zero)
                            {
                                NativeAPI.SetProcessWorkingSetSize(hProcessHandle, -1, -1);
                                NativeAPI.CloseHandle(hProcessHandle);
                            }
                        }
                    }
                    while (NativeAPI.Process32Next(hSnapshot, ref procEntry) != 0);
                }
            }
            catch {}
            finally
            {
                // Runs whether or not the walk completed, closing the snapshot handle.
                NativeAPI.CloseHandle(hSnapshot);                
            }

            memOptProcMutex.ReleaseMutex();
        }
    }
    
}
