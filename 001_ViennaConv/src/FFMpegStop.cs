using System;
using System.Diagnostics;
using System.Runtime.InteropServices;

namespace ViennaConv
{
    /// <summary>
    /// FFMpegStop ends ffmpeg processes. StopProgram asks a recorder to stop with Ctrl+C, so that
    /// ffmpeg closes its output file properly.
    /// </summary>
    public static class FFMpegStop
    {
        private const uint CTRL_C_EVENT = 0;

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool AttachConsole(uint dwProcessId);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool FreeConsole();

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool GenerateConsoleCtrlEvent(uint dwCtrlEvent, uint dwProcessGroupId);

        private delegate bool ConsoleCtrlDelegate(uint CtrlType);

        [DllImport("kernel32.dll", SetLastError = true)]
        private static extern bool SetConsoleCtrlHandler(ConsoleCtrlDelegate HandlerRoutine, bool Add);

        /// <summary>
        /// This attaches to the console of the process and sends Ctrl+C to it, while this program
        /// ignores the signal itself. A process that has not ended after 10 s is killed.
        /// </summary>
        public static void StopProgram(int processId)
        {
            Process process;
            try
            {
                process = Process.GetProcessById(processId);
            }
            catch (Exception)
            {
                return;
            }
            try
            {
                // A program has at most one console, so any current one is left first.
                FreeConsole();
                if (AttachConsole((uint)processId))
                {
                    SetConsoleCtrlHandler(null, true);
                    try
                    {
                        GenerateConsoleCtrlEvent(CTRL_C_EVENT, 0);
                        process.WaitForExit(10000);
                    }
                    finally
                    {
                        FreeConsole();
                        SetConsoleCtrlHandler(null, false);
                    }
                }
                if (!process.HasExited)
                {
                    process.Kill();
                }
            }
            catch (Exception)
            {
            }
        }

        public static void StopAllFFMPEG()
        {
            foreach (Process process in Process.GetProcessesByName("ffmpeg"))
            {
                try
                {
                    process.Kill();
                }
                catch (Exception)
                {
                }
            }
        }
    }
}
