/*
 * A splash screen fades in, checks that the program's files are present, runs start-up checks and,
 * when it closes, opens the main window that fits the operating system version. Window_Loaded
 * starts a BackgroundWorker that animates the status text, and starts timer2, which fades the
 * window in and then hands over to timer1. Each 100 ms tick of timer1 checks one file, taken from
 * Configs\FileList.txt when that file exists and from the built-in list otherwise. After the last
 * file it stops FFmpeg processes, runs the update and hardware acceleration checks and lists any
 * missing files. A missing youtube-dl.exe is downloaded first and the window closes when the
 * download ends; otherwise it closes at once, and Window_Closing then calls WindowsCheck.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;

using System.Reflection;

using RensaLix.Control;
using ViennaConv;
using Ini;

namespace RensaLix
{
    public partial class SplashWindow : Window
    {
        /// <summary>
        /// A RensaLix program aktuális verziója.
        /// </summary>
        public static string thisVersion = "";

        /// <summary>
        /// A RensaLix program aktuális verziójának utolsó számjegye (M, S vagy RC).
        /// </summary>
        public static string thisMinor = "RC";

        /// <summary>
        /// A program helye.
        /// </summary>
        static string RootPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Az ini fájl helye.
        /// </summary>
        static IniFile ini = new IniFile(RootPath + "\\Settings.ini");

        /// <summary>
        /// Operating system version, read in the constructor; WindowsCheck picks the main window
        /// from its Major and Minor parts.
        /// </summary>
        private System.Version vs;

        /// <summary>
        /// Az operációs rendszer verziójának meghatározása.
        /// </summary>
        private OperatingSystem os = Environment.OSVersion;

        /// <summary>
        /// Háttérben futó folyamatok kezeléséért felelős.
        /// </summary>
        private BackgroundWorker worker = new BackgroundWorker();

        /// <summary>
        /// 100ms-os időzítő. Egyenként ellenőrzi a program fájljait.
        /// </summary>
        private DispatcherTimer timer1 = new DispatcherTimer();

        /// <summary>
        /// 30ms-os időzítő. Lassan megjeleníti az ablakot.
        /// </summary>
        private DispatcherTimer timer2 = new DispatcherTimer();

        /// <summary>
        /// Elindult-e a youtube-dl letöltése.
        /// </summary>
        private bool downloadStarting = false;
        /// <summary>
        /// Counts worker progress reports to cycle the trailing dots of the status text; it runs 1,
        /// 2, 3 and resets to 0 on the fourth report.
        /// </summary>
        private int n = 0;

        /// <summary>
        /// A RensaLix által használt fájlok listája.
        /// </summary>
        string[] checkfiles = new string[]
        {
                "Dlls\\MediaInfo.dll",
                "Settings.ini",
                "PelmeLix.dll",
                "Dlls\\NAudio.dll",
                "Configs\\presets.xml",
                "Dlls\\RibbonControlsLibrary.dll",
                "Dlls\\Microsoft.Windows.Shell.dll",
                "Dlls\\PelmeLix.dll",
                "Configs\\codecs_list.ini",
                "ViennaResources.dll",
                "Codecs\\FFMpeg\\ffmpeg.exe",
                "Codecs\\FFMpeg\\ffprobe.exe",
        };

        /// <summary>
        /// Index of the last checked entry; starting at -1 makes the first timer1 tick check entry
        /// 0.
        /// </summary>
        private int checkIndex = -1;
        /// <summary>
        /// Relative paths that failed the check, in the order checked; they are shown together in
        /// one dialog and then scanned for youtube-dl.exe.
        /// </summary>
        private List<string> errorfiles = new List<string>();

        public SplashWindow()
        {
            InitializeComponent();
            // The worker only acts as a clock for the dots of the "Indítás" text and does no other
            // work.
            worker.WorkerReportsProgress = true;
            worker.ProgressChanged += new ProgressChangedEventHandler(worker_ProgressChanged);
            worker.DoWork += new DoWorkEventHandler(worker_DoWork);
            worker.WorkerSupportsCancellation = true;
            timer1.Tick += new EventHandler(timer1_Tick);
            // Both are DispatcherTimers, so their ticks run on the UI thread and may set controls
            // directly.
            timer1.Interval = new TimeSpan(0, 0, 0, 0, 100);
            timer2.Tick += new EventHandler(timer2_Tick);
            timer2.Interval = new TimeSpan(0, 0, 0, 0, 30);

            vs = os.Version;
            VersionInfo.Text = "© 2014 - 2020 Norrafen. Minden jog fenntartva. Ez a program teljesen ingyenes és ingyenes kiegészítőket használ. Bármilyen fizetős terjesztése szigorúan tilos!";
        }

        /// <summary>
        /// A RensaLix verziója
        /// </summary>
        public string Version
        {
            // Full four-part assembly version, unlike thisVersion, which Window_Loaded trims.
            get { return System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString(); }
        }

        /// <summary>
        /// Az operációs rendszer verziója alapján megnyitja a megfelelő főablakot.
        /// </summary>
        void WindowsCheck()
        {
            // Versions 6.0 and 6.1 open Win7, 6.2 and 6.3 open NormalWindow, and any major version
            // below 6 shows a warning and shuts the application down.
            if (vs.Minor == 1 || (vs.Minor == 0 && vs.Major == 6))
            {
                var win7 = new Win7();
                win7.AddControl();
                win7.Show();
            }
            if(vs.Major < 6)
            {
                MessageBox.Show("Nem támogatott operációs rendszert használ!\nWindows Vista, Windows 7 vagy újabb ajánlott!", "Windows XP", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                Application.Current.Shutdown();
            }
            if (vs.Minor >= 2 && vs.Major == 6)
            {
                var normal = new NormalWindow();
                normal.AddControl();
                normal.Show();
            }
        }


        /// <summary>
        /// Háttérben futó eseményért felelős (pl. "Indítás...").
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            var worker = (BackgroundWorker)sender;
            // Ten reports 500 ms apart keep the dots moving for about five seconds.
            for (int i = 0; i < 10; i++)
            {
                Thread.Sleep(500);
                worker.ReportProgress(i);                
            }
        }
        private void worker_ProgressChanged(object sender, ProgressChangedEventArgs e)
        {
            // This handler runs on the UI thread because the worker was started from it. n is
            // raised before the tests, so the reports show ".", "..", "..." and then the bare
            // word, with n reset to 0.
            n++;

            if (n == 0)
            {
                txtlabel.Text = "Indítás";
            }
            if (n == 1)
            {
                txtlabel.Text = "Indítás.";
            }
            if (n == 2)
            {
                txtlabel.Text = "Indítás..";
            }
            if (n == 3)
            {
                txtlabel.Text = "Indítás...";
            }
            if (n == 4)
            {
                n = 0;
                txtlabel.Text = "Indítás";
            }
        }

        private void timer1_Tick(object sender, EventArgs e)
        {
            // A file list in Configs takes priority over the built-in checkfiles array; it is
            // reread on every tick, so the progress maximum follows its current line count.
            if (File.Exists(RootPath + "\\Configs\\FileList.txt"))
            {
                var txtLines = File.ReadLines(RootPath + "\\Configs\\FileList.txt").ToList();

                CheckProgressBar.Maximum = txtLines.Count;
                // One file per tick: with 40 lines the check takes 40 ticks, about four seconds,
                // plus one more tick that runs the final steps in the else branch.
                if (checkIndex < txtLines.Count - 1)
                {
                    checkIndex = checkIndex + 1;
                    string str = txtLines[checkIndex];

                    // Paths are relative to the program folder, and an empty file counts as
                    // missing, which is why client_DownloadFileCompleted1 deletes a zero-length
                    // download.
                    if (!File.Exists(RootPath + "\\" + str) || new FileInfo(RootPath + "\\" + str).Length == 0)
                    {
                        errorfiles.Add(str);
                    }
                    CheckProgressBar.Value = checkIndex + 1;
                }
                else
                {
                    // Runs once, after the last file: FFmpeg processes are stopped before the
                    // update and hardware acceleration checks.
                    FFMpegStop.StopAllFFMPEG();
                    Updates.MainVersionCheck();

                    SettingsPreload.HWAccCheck();

                    // timer1 has to stop before the modal dialog below, because ShowDialog keeps
                    // dispatching and the timer would otherwise tick again inside it.
                    timer1.Stop();

                    if (errorfiles.Count > 0)
                    {
                        string joinedString = string.Join("\n", errorfiles.ToArray());

                        var msg = new WPFTaskDialog("Figyelem", "Az alábbi fájlok nem találhatóak", joinedString, WPFTaskDialog.Icons.SecurityError);
                        msg.cancelButton.Content = "OK";
                        msg.Owner = this;
                        msg.ShowDialog();

                        for (int i = 0; i < errorfiles.Count; i++)
                        {
                            // Only youtube-dl.exe is fetched automatically; any other missing file
                            // is just listed in the dialog.
                            if (errorfiles[i] == "Codecs\\Youtube\\youtube-dl.exe")
                            {
                                // The address joins YoutubeDLURLFile and YoutubeDLVersion from the
                                // Updates section of Settings.ini with "/youtube-dl.exe", so a
                                // base "B/" and a version "V" give "B/V/youtube-dl.exe".
                                string downloadUrl = ini.IniReadValue("Updates", "YoutubeDLURLFile") + ini.IniReadValue("Updates", "YoutubeDLVersion") + "/youtube-dl.exe";

                                void Download()
                                {
                                    try
                                    {
                                        // This setting is process-wide, so every later HTTPS
                                        // request also uses TLS 1.2.
                                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                        WebClient client = new WebClient();
                                        client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged1);
                                        client.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted1);
                                        // Returns at once; the download goes on in the background
                                        // and reports through the two client handlers.
                                        client.DownloadFileAsync(new Uri(downloadUrl), RootPath + "\\Codecs\\Youtube\\youtube-dl.exe");
                                    }
                                    catch (Exception ex)
                                    {
                                        // A bad address ends the start like a failed download.
                                        client_DownloadFileCompleted1(null, new AsyncCompletedEventArgs(ex, false, null));
                                    }
                                }

                                try
                                {
                                    // The guard lets the download thread start only once, even if
                                    // the same path appears more than once in errorfiles.
                                    if (!downloadStarting)
                                    {
                                        ThreadStart ts = new ThreadStart(Download);
                                        Thread t = new Thread(ts);
                                        downloadStarting = true;
                                        // From here on the progress bar shows the download
                                        // percentage instead of the file count.
                                        CheckProgressBar.Value = 0;
                                        CheckProgressBar.Maximum = 100;
                                        t.Start();
                                    }
                                }
                                catch (Exception)
                                {
                                    MessageBox.Show("Nem tölthető le az alábbi fájl: " + downloadUrl, "Letöltési Hiba");
                                }
                            }
                        }
                    }
                    
                    // The dots animation ends here whether or not a download follows.
                    worker.Dispose();
                    worker.CancelAsync();

                    // While a download runs the window stays open until
                    // client_DownloadFileCompleted1 closes it; closing runs WindowsCheck and opens
                    // the main window.
                    if (!downloadStarting)
                    {
                        this.Close();
                    }
                }
            }
            else
            {
                // Fallback when Configs\FileList.txt is absent: the built-in list is checked for
                // existence only, not for size.
                CheckProgressBar.Maximum = checkfiles.Length;
                if (checkIndex < checkfiles.Length - 1)
                {
                    checkIndex = checkIndex + 1;
                    string str = checkfiles[checkIndex];
                    // The path is passed as written, so File.Exists resolves it against the
                    // process's current directory rather than RootPath.
                    if (!File.Exists(str))
                    {
                        errorfiles.Add(str);
                    }
                    CheckProgressBar.Value = checkIndex + 1;
                }
                else
                {
                    // The same final steps as in the file-list branch.
                    timer1.Stop();
                    FFMpegStop.StopAllFFMPEG();
                    Updates.MainVersionCheck();

                    SettingsPreload.HWAccCheck();

                    if (errorfiles.Count > 0)
                    {
                        string joinedString = string.Join("\n", errorfiles.ToArray());

                        var msg = new WPFTaskDialog("Figyelem", "Az alábbi fájlok nem találhatóak", joinedString, WPFTaskDialog.Icons.SecurityError);
                        msg.cancelButton.Content = "OK";
                        msg.Owner = this;
                        msg.ShowDialog();

                        for (int i = 0; i < errorfiles.Count; i++)
                        {
                            if (errorfiles[i] == "Codecs\\Youtube\\youtube-dl.exe")
                            {
                                string downloadUrl = ini.IniReadValue("Updates", "YoutubeDLURLFile") + ini.IniReadValue("Updates", "YoutubeDLVersion") + "/youtube-dl.exe";

                                void Download()
                                {
                                    ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                                    WebClient client = new WebClient();
                                    client.DownloadProgressChanged += new DownloadProgressChangedEventHandler(client_DownloadProgressChanged1);
                                    client.DownloadFileCompleted += new AsyncCompletedEventHandler(client_DownloadFileCompleted1);
                                    client.DownloadFileAsync(new Uri(downloadUrl), RootPath + "\\Codecs\\Youtube\\youtube-dl.exe");
                                }

                                try
                                {
                                    ThreadStart ts = new ThreadStart(Download);
                                    Thread t = new Thread(ts);
                                    downloadStarting = true;
                                    CheckProgressBar.Value = 0;
                                    CheckProgressBar.Maximum = 100;
                                    t.Start();
                                }
                                catch (Exception)
                                {
                                    MessageBox.Show("Nem tölthető le az alábbi fájl: " + downloadUrl, "Letöltési Hiba");
                                }
                            }
                        }
                    }

                    worker.Dispose();
                    worker.CancelAsync();

                    if (!downloadStarting)
                    {
                        this.Close();
                    }
                }
            }
        }

        private static void UpdateCheckWorkerThreadProc()
        {
            Updates.MainVersionCheck();
        }

        private void client_DownloadProgressChanged1(object sender, DownloadProgressChangedEventArgs e)
        {
            // The client was created on a plain thread, so its events are marshalled to the UI
            // thread before they touch the progress bar and label.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // Example: 3,500,000 of 7,000,000 bytes gives 50, and 1,999 of 4,000 gives 49.975,
                // which is truncated to 49.
                double bytesIn = double.Parse(e.BytesReceived.ToString());
                double totalBytes = double.Parse(e.TotalBytesToReceive.ToString());
                double percentage = bytesIn / totalBytes * 100;
                CheckProgressBar.Value = int.Parse(Math.Truncate(percentage).ToString());
                txtlabel.Text = "Youtube-dl letöltése...";
            }));
        }

        private void client_DownloadFileCompleted1(object sender, AsyncCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // A zero-length leftover is removed so that the next start reports the file as
                // missing again and retries the download.
                if (File.Exists(RootPath + "\\Codecs\\Youtube\\youtube-dl.exe") && new FileInfo(RootPath + "\\Codecs\\Youtube\\youtube-dl.exe").Length == 0)
                {
                    File.Delete(RootPath + "\\Codecs\\Youtube\\youtube-dl.exe");
                }
                // Closes the splash whether the download succeeded or failed, which triggers
                // Window_Closing and WindowsCheck.
                this.Close();
            }));
        }

        private void timer2_Tick(object sender, EventArgs e)
        {
            // Steps of 0.1 every 30 ms fade the window in over about 300 ms; the >= 0.9 test ends
            // the fade even if the summed double misses an exact value, and Opacity is then set to
            // exactly 1.
            this.Opacity += 0.1;
            if (this.Opacity == 1 || this.Opacity >= 0.9)
            {
                // The file check starts only after the fade, so the progress bar is visible from
                // its first step.
                timer1.Start();
                timer2.Stop();
                this.Opacity = 1;
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            string ver = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version.ToString();
            System.Text.RegularExpressions.Regex re = new System.Text.RegularExpressions.Regex("\\d+$");
            string versionstr = re.Replace(ver, "");

            string cha = versionstr.TrimEnd(versionstr[versionstr.Length - 1]);
            string vsr = cha.TrimEnd('.', '0');

            VersionLabel.Content = vsr;

            // Kept in the static field so that other windows can read the trimmed version.
            thisVersion = vsr;

            worker.RunWorkerAsync();

            // The window starts fully transparent and timer2 fades it in; timer1 waits for the end
            // of the fade.
            this.Opacity = 0;
            timer2.Start();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            WindowsCheck();
        }

        private void ExitImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Ends the process at once with exit code 1; no Closing event runs, so no main window
            // opens.
            Environment.Exit(1);
        }
    }
}
