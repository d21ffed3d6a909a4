/*
 * Pauses or continues a whole process by walking the thread list from Process.GetProcessById and
 * opening each thread with suspend/resume access only. Threads that cannot be opened are skipped,
 * and each opened handle is closed after use. ResumeProcess undoes any number of earlier
 * suspensions of a thread at once, not just one.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ViennaConv
{
    /// <summary>
    /// SuspendExitProcess pauses and resumes a process by suspending or resuming each of its
    /// threads.
    /// </summary>
    public static class SuspendExitProcess
    {
        /// <summary>
        /// Thread access right that allows SuspendThread and ResumeThread and nothing more.
        /// </summary>
        private const int THREAD_SUSPEND_RESUME = 0x0002;

        [DllImport("kernel32.dll")]
        private static extern IntPtr OpenThread(int dwDesiredAccess, bool bInheritHandle, uint dwThreadId);

        [DllImport("kernel32.dll")]
        private static extern uint SuspendThread(IntPtr hThread);

        [DllImport("kernel32.dll")]
        private static extern int ResumeThread(IntPtr hThread);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool CloseHandle(IntPtr handle);

        public static void SuspendProcess(int pid)
        {
            foreach (ProcessThread thread in Process.GetProcessById(pid).Threads)
            {
                IntPtr handle = OpenThread(THREAD_SUSPEND_RESUME, false, (uint)thread.Id);
                if (handle == IntPtr.Zero)
                {
                    continue;
                }
                SuspendThread(handle);
                CloseHandle(handle);
            }
        }

        public static void ResumeProcess(int pid)
        {
            foreach (ProcessThread thread in Process.GetProcessById(pid).Threads)
            {
                IntPtr handle = OpenThread(THREAD_SUSPEND_RESUME, false, (uint)thread.Id);
                if (handle == IntPtr.Zero)
                {
                    continue;
                }
                // A thread suspended more than once needs one resume for each suspend.
                int suspendCount;
                do
                {
                    // ResumeThread returns the count before the call, so a thread suspended 3
                    // times returns 3, 2, then 1, and the loop ends; a result of 0 (not suspended)
                    // or -1 (failure) ends it at once.
                    suspendCount = ResumeThread(handle);
                }
                while (suspendCount > 1);
                CloseHandle(handle);
            }
        }
    }
}
