/*
 * Carries out the action chosen for after a task by starting Windows tools: shutdown, restart,
 * lock, or one of two power-saving modes that depend on the hibernation setting and the OS
 * version. Values outside 1 to 5 do nothing.
 */
using System;
using System.Threading;
using System.Windows;

namespace RensaLix
{
    class WindowsEvent
    {
        /// <summary>
        /// Each case only starts a process and returns; Process.Start does not wait for it, so the
        /// short sleeps merely give powercfg a head start before the next command.
        /// </summary>
        public static void AfterEvents(int esemeny)
        {
            string sysDir = Environment.GetFolderPath(Environment.SpecialFolder.System);

            if (esemeny > 0)
            {
                switch (esemeny)
                {
                    case 1: // BezárásKikapcs = 1
                        // /s shuts down, /r restarts, /t 0 removes the delay and /f closes running
                        // applications without asking.
                        System.Diagnostics.Process.Start(sysDir + "\\shutdown", "/s /t 0 /f");
                        break;

                    case 2: // BezárásÚjraind = 2
                        System.Diagnostics.Process.Start(sysDir + "\\shutdown", "/r /t 0 /f");
                        break;

                    case 3: // BezárásZárZ = 3
                        System.Diagnostics.Process.Start("rundll32.exe", "User32.dll,LockWorkStation");
                        break;

                    case 4: // BezárásAlvás = 4
                        if (Environment.OSVersion.Version.Major >= 6)
                        {
                            // On major version 6 and later, hibernation is switched on so that
                            // shutdown /h can hibernate.
                            System.Diagnostics.Process.Start("powercfg", "-hibernate on");
                            Thread.Sleep(50);
                            System.Diagnostics.Process.Start(sysDir + "\\shutdown", "/h");
                        }
                        else
                        {
                            System.Diagnostics.Process.Start("rundll32.exe", "powrprof.dll,SetSuspendState Sleep");
                        }
                        break;

                    case 5: // BezárásHibern = 5
                        if (Environment.OSVersion.Version.Major >= 6)
                        {
                            // Hibernation is switched off for the SetSuspendState call and
                            // switched back on 150 ms later.
                            System.Diagnostics.Process.Start("powercfg", "-hibernate off");
                            Thread.Sleep(50);
                            System.Diagnostics.Process.Start("rundll32.exe", "powrprof.dll,SetSuspendState 0,1,0");
                            Thread.Sleep(150);
                            System.Diagnostics.Process.Start("powercfg", "-hibernate on");
                        }
                        else
                        {
                            System.Diagnostics.Process.Start("rundll32.exe", "powrprof.dll,SetSuspendState Hibernate");
                        }
                        break;
                }
            }
        }
    }
}
