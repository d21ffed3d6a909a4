/*
 * Checks for new releases of the application and of its bundled helper tools, then downloads and
 * installs them. VersionCheck collects the installed versions from file metadata and from the
 * ffmpeg banner. MainVersionCheck or MainVersionNowCheck start a worker that downloads an update
 * INI; its completion handler fills the static fields, may fetch a version history file, and then
 * calls Versions to compare against the running assembly and raise SearchEnd. AddonsCheck compares
 * installed and published tool versions on a second worker, and the addon download methods fetch
 * 7z archives and extract the matching entries. Progress and results live in public static fields
 * and events shared by the UI thread, worker threads and WebClient callbacks, with UI work
 * marshalled through the Dispatcher.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.IO;
using System.Net;
using System.Reflection;
using System.ComponentModel;
using System.Diagnostics;
using Ini;
using System.Windows.Media;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using RensaLix.Forms;
using SharpCompress.Archives.SevenZip;
using SharpCompress.Common;
using SharpCompress.Common.SevenZip;
using SharpCompress.Archives;
using System.Windows.Media.Effects;

namespace RensaLix
{
    static class Updates
    {
        #region Globalis
        //system
        private static readonly string RootPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Settings.ini beside the executable. The Settings section supplies HideCMD; the Updates
        /// section supplies the schedule, the base URLs and the last check date, and it receives
        /// detected versions.
        /// </summary>
        private static Ini.IniFile ini = new IniFile(RootPath + "\\Settings.ini");
        /// <summary>
        /// Used as the owner of the settings window that DownClick opens.
        /// </summary>
        static Window senderwindow = null;
        /// <summary>
        /// Progress window for the missing youtube-dl download; the progress and completion
        /// handlers reach it on the UI thread, so it must exist before that download starts.
        /// </summary>
        static ProgressWindow progressfrm;
        /// <summary>
        /// Update dialog built by UpdateMessage; the installer download handlers write into its
        /// progress bar.
        /// </summary>
        static Updater updater;
        /// <summary>
        /// Runs the main update check; MainVersionCheck and MainVersionNowCheck both start it, and
        /// Cancel requests its cancellation.
        /// </summary>
        private static BackgroundWorker backgroundWorker1 = new BackgroundWorker();
        /// <summary>
        /// Runs the addon version comparison started by AddonsCheck.
        /// </summary>
        private static BackgroundWorker backgroundWorkerAddons = new BackgroundWorker();
        /// <summary>
        /// Path.GetTempPath ends with a separator, so paths such as temp + "rensalix\\..." work
        /// without one, while temp + "\\rensalix" yields a doubled separator that Windows path
        /// handling tolerates.
        /// </summary>
        static string temp = System.IO.Path.GetTempPath();
        public static WebClient Updateclient;
        /// <summary>
        /// A double quote character used to wrap paths in command lines, so folders with spaces
        /// stay one argument.
        /// </summary>
        static string quote = "\"";
        /// <summary>
        /// Set only under interval "3" with AutoUpdate enabled. It makes client_updateiniCompleted
        /// start AddonsCheck, and the addon worker then downloads updates and clears it again.
        /// </summary>
        static bool AutoAddonUpdate = false;
        /// <summary>
        /// Cancel blocks on this event until something signals it.
        /// </summary>
        public static AutoResetEvent _resetEvent = new AutoResetEvent(false);

        //update
        public static bool success = true;
        /// <summary>
        /// Parsed from Update/LatestVersion in the downloaded INI; it stays null when that key is
        /// empty.
        /// </summary>
        private static Version newVersion = null;
        /// <summary>
        /// URL for the missing youtube-dl download, built in NoFileUpdateMessage.
        /// </summary>
        public static string downloadUrl = "";
        private static string publicDate = "";
        /// <summary>
        /// Installer URL from Download/url; UpdateClick downloads it.
        /// </summary>
        public static string downloadSetup = "";
        public static string downloadPortable = "";
        public static string downloadUpdateFile = "";
        /// <summary>
        /// Installer switches from the Setup section. When non-empty, they are passed together with
        /// /DIR= so a portable copy updates in place; the X64 variant is chosen when MediaInfo.dll
        /// is 64-bit.
        /// </summary>
        public static string SetupPortable = "";
        public static string SetupPortableX64 = "";

        //bools
        public static bool UpdateNoCheck = true;
        /// <summary>
        /// Starts true and becomes false only when Versions finds a newer release. UpdateMessage
        /// shows its dialog only while this is false.
        /// </summary>
        public static bool UpdateNone = true;
        public static bool UpdateError = false;
        public static bool AvailableNewVersionVienna = false;
        /// <summary>
        /// Display text of the newer version, set by Versions and possibly reformatted there.
        /// </summary>
        public static string AvailableVersion = "";
        public static string LastVersionModify = "";
        public static string VersionHistory = "";
        /// <summary>
        /// Mirrors Settings/HideCMD. It hides the console windows of the youtube-dl and yt-dlp
        /// self-update processes.
        /// </summary>
        public static bool HideCMD = false;

        //addons
        public static string YoutubeDownloadProgressString = "";
        public static bool YTUptoDate = false;
        public static string YoutubeVersions = "";
        public static string YoutubeVersionAvailable = "";

        /// <summary>
        /// Installed versions as text, filled by VersionCheck. The addon worker parses them with
        /// Version.Parse, so they must be dotted numbers.
        /// </summary>
        public static string MediaInfoVersions = "";
        public static string FFMpegVersions = "";

        /// <summary>
        /// Published versions and archive URLs read from the update INI by
        /// client_updateiniCompleted.
        /// </summary>
        public static string FFMpegVersionAvailable = "";
        public static string MediaInfoAvailableURL = "";
        public static string PelmeLixAvailableVersion = "";
        public static string PelmeLixAvailableURL = "";

        public static string MediaInfoVersionAvailable = "";
        public static string FFMpegAvailableURL = "";
        /// <summary>
        /// Version of the installed PelmeLix.dll, kept only in memory and never written to the ini.
        /// </summary>
        public static string ViennaDownVersions = "";

        /// <summary>
        /// Set by the addon worker when the published version is higher than the installed one; the
        /// auto update path reads them to decide what to download.
        /// </summary>
        public static bool FFUpdateAvailable = false;
        public static bool MediaInfoAvailable = false;
        public static bool YoutubeAvailable = false;
        public static bool PelmeLixAvailable = false;
        /// <summary>
        /// Set when any of the addon versions fails to parse, which ends the comparison early.
        /// </summary>
        public static bool AddonsUpdateError = false;
        public static bool FFAddonsUpdateError = false;
        public static bool MEDAddonsUpdateError = false;
        public static bool YoutubeAddonsUpdateError = false;
        /// <summary>
        /// Progress values run on a 0–200 scale: the download fills 0–100, extraction starts at
        /// 100, and completion sets 200. YTDownProgressValue only receives 200, when an update
        /// process exits.
        /// </summary>
        public static int ffDownProgressValue = 0;
        public static int mediainfoDownProgressValue = 0;
        public static int YTDownProgressValue = 0;
        public static int pelmeLixDownProgressValue = 0;
        /// <summary>
        /// Appended directly after the quoted updater path with no separator, so a non-empty value
        /// must begin with a space. The empty default adds nothing.
        /// </summary>
        public static string Certificate = "";
        #endregion

        /// <summary>
        /// Refreshes the installed versions: it rereads HideCMD, makes sure the temp work folder
        /// exists, reads file versions of MediaInfo.dll, youtube-dl.exe and PelmeLix.dll, and runs
        /// ffmpeg to parse its banner. Missing files leave the previous values in place.
        /// </summary>
        public static void VersionCheck()
        {
            // Only the exact text "true" enables hiding; any other value, including an empty one,
            // turns it off.
            if (ini.IniReadValue("Settings", "HideCMD") == "true")
            {
                HideCMD = true;
            }
            else
            {
                HideCMD = false;
            }

            // The ffmpeg banner is redirected into this folder below, so it has to exist before
            // that command runs.
            if (!Directory.Exists(temp + "\\rensalix"))
            {
                Directory.CreateDirectory(temp + "\\rensalix");
            }

            #region Versions
            //mediainfo.dll version
            if (File.Exists(RootPath + "\\DLLs\\MediaInfo.dll"))
            {
                FileVersionInfo mivers = FileVersionInfo.GetVersionInfo(RootPath + "\\DLLs\\MediaInfo.dll");
                ini.IniWriteValue("Updates", "MediaInfoDLLVersion", mivers.FileVersion.ToString());
                MediaInfoVersions = mivers.FileVersion.ToString();
            }

            //yotubedl version
            if (File.Exists(RootPath + "\\Codecs\\Youtube\\youtube-dl.exe"))
            {
                FileInfo youtubedlsize = new FileInfo(RootPath + "\\Codecs\\Youtube\\youtube-dl.exe");
                // A zero-length file has no version resource to read, so it is skipped.
                if (youtubedlsize.Length > 0)
                {
                    FileVersionInfo ytvers = FileVersionInfo.GetVersionInfo(RootPath + "\\Codecs\\Youtube\\youtube-dl.exe");
                    // FileVersion is null when the executable carries no version resource; the old
                    // ini value then stays.
                    if (ytvers.FileVersion != null)
                    {
                        ini.IniWriteValue("Updates", "YoutubeDLVersion", ytvers.FileVersion.ToString());
                        YoutubeVersions = ytvers.FileVersion.ToString();
                    }
                }
            }

            //PelmeLix version
            if (File.Exists(RootPath + "\\DLLs\\PelmeLix.dll"))
            {
                FileVersionInfo viennadown = FileVersionInfo.GetVersionInfo(RootPath + "\\DLLs\\PelmeLix.dll");
                ViennaDownVersions = viennadown.FileVersion.ToString();
            }

            //ffmpeg version
            if (File.Exists(RootPath + "\\Codecs\\FFMpeg\\ffmpeg.exe"))
            {
                string original = "";

                // Started through cmd so the 2> redirection can write ffmpeg's standard error,
                // where ffmpeg prints its banner when started without arguments, into
                // ffversion.txt.
                Process process = new Process();
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.WorkingDirectory = RootPath + "\\Codecs\\FFMpeg\\";
                process.StartInfo.Arguments = "/C ffmpeg.exe 2>\"" + temp + "rensalix\\" + "ffversion.txt\"";
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.Start();
                // Blocks the caller until ffmpeg and cmd have finished, so the file is complete
                // before it is read.
                process.WaitForExit();

                FileInfo ffversionsize = new FileInfo(temp + "rensalix\\" + "ffversion.txt");
                if (ffversionsize.Length > 0)
                {
                    original = File.ReadAllLines(temp + "rensalix\\" + "ffversion.txt").First();
                    if (original.Contains("ffmpeg version"))
                    {
                        List<string> ffmpegway = original.Split(' ').ToList();
                        ini.IniWriteValue("Updates", "FFMpegVersion", ffmpegway[2]);
                        FFMpegVersions = ffmpegway[2];

                        // A fixed build-tag suffix is removed so the remainder can be parsed as a
                        // Version later. For example, "5.1.2" followed by that suffix becomes
                        // "5.1.2".
                        if (FFMpegVersions.Contains("-full_build-www.gyan.dev"))
                        {
                            FFMpegVersions = FFMpegVersions.Replace("-full_build-www.gyan.dev", "");
                        }
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Runs only when youtube-dl.exe is missing. It shows a progress window owned by the given
        /// window and downloads the executable on a separate thread straight into Codecs\Youtube.
        /// </summary>
        public static void NoFileUpdateMessage(Window window)
        {
            if (!File.Exists(RootPath + "\\Codecs\\Youtube\\youtube-dl.exe"))
            {
                // The URL is the ini base URL, then the stored version, then "/youtube-dl.exe".
                // For example, base "<base>/" with version "2021.12.17" gives
                // "<base>/2021.12.17/youtube-dl.exe", so the base must end with a separator.
                downloadUrl = ini.IniReadValue("Updates", "YoutubeDLURLFile") + ini.IniReadValue("Updates", "YoutubeDLVersion") + "/youtube-dl.exe";

                try
                {
                    //ProgressWindow
                    Thread thread = new Thread(() =>
                    {
                        // Sets TLS 1.2 for the whole process before the request is made.
                        ServicePointManager.SecurityProtocol = SecurityProtocolType.Tls12;
                        WebClient client = new WebClient();
                        client.DownloadProgressChanged += client_DownloadProgressChangedNoFile;
                        client.DownloadFileCompleted += client_DownloadFileCompletedNoFile;
                        client.DownloadFileAsync(new Uri(downloadUrl), RootPath + "\\Codecs\\Youtube\\youtube-dl.exe");
                    });

                    // The window is created and shown before the thread starts, because the
                    // progress and completion handlers use progressfrm immediately.
                    progressfrm = new ProgressWindow();
                    progressfrm.Title = "Youtube-DL letöltése...";
                    progressfrm.Owner = Window.GetWindow(window);
                    progressfrm.Show();
                    thread.Start();
                }
                catch (Exception)
                {
                    MessageBox.Show("Nem tölthető le az alábbi fájl: " + downloadUrl, "Letöltési Hiba");
                }
            }
        }

        /// <summary>
        /// Converts received bytes to a whole percentage on the UI thread. For example, 512 of 2048
        /// bytes gives 25.
        /// </summary>
        private static void client_DownloadProgressChangedNoFile(object sender, DownloadProgressChangedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                double bytesIn = double.Parse(e.BytesReceived.ToString());
                double totalBytes = double.Parse(e.TotalBytesToReceive.ToString());
                double percentage = bytesIn / totalBytes * 100;

                progressfrm.progressBar1.Value = int.Parse(Math.Truncate(percentage).ToString());
            }));
        }

        /// <summary>
        /// Closes the progress window whether the download succeeded, failed or was cancelled.
        /// </summary>
        private static void client_DownloadFileCompletedNoFile(object sender, AsyncCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                progressfrm.Close();
            }));
        }

        #region Update Np. Checking
        /// <summary>
        /// Manual check: it attaches both worker handlers and starts the worker at once. The
        /// RunWorkerCompleted handler raises SearchEnd when DoWork returns.
        /// </summary>
        public static void MainVersionNowCheck()
        {
            backgroundWorker1.WorkerSupportsCancellation = true;
            backgroundWorker1.DoWork += backgroundWorker1_DoWork;
            backgroundWorker1.RunWorkerCompleted += backgroundWorker1_RunWorkerCompleted;
            backgroundWorker1.RunWorkerAsync();
        }

        /// <summary>
        /// Scheduled check. UpdateInterval "1" means monthly, "2" weekly and "3" every call, and
        /// "0" turns checking off. An empty LastUpdateCheck also skips the check, so nothing runs
        /// until a date is stored. Any other interval value leaves UpdateNoCheck unchanged.
        /// </summary>
        public static void MainVersionCheck()
        {
            backgroundWorker1.WorkerSupportsCancellation = true;
            backgroundWorker1.DoWork += backgroundWorker1_DoWork;

            if (ini.IniReadValue("Updates", "UpdateInterval") != "0" && ini.IniReadValue("Updates", "LastUpdateCheck") != "")
            {
                // LastUpdateCheck is written by Versions with ToLongDateString and parsed back
                // with the same current culture.
                DateTime now = DateTime.Parse(ini.IniReadValue("Updates", "LastUpdateCheck"));
                DateTime LastUpdate;

                if (ini.IniReadValue("Updates", "UpdateInterval") == "1")
                {
                    // One month after the last check. If that moment has passed, the worker
                    // starts; otherwise no check is due.
                    LastUpdate = now.AddMonths(1);
                    if (LastUpdate < DateTime.Now)
                    {
                        if (!backgroundWorker1.IsBusy)
                        {
                            // The IsBusy guard avoids the exception RunWorkerAsync throws while
                            // the worker is still running.
                            backgroundWorker1.RunWorkerAsync();
                        }

                        UpdateNoCheck = false;
                    }
                    else
                    {
                        UpdateNoCheck = true;
                    }
                }
                else if (ini.IniReadValue("Updates", "UpdateInterval") == "2")
                {
                    // Same rule as the monthly case, with seven days after the last check.
                    LastUpdate = now.AddDays(7.00);
                    if (LastUpdate < DateTime.Now)
                    {
                        if (!backgroundWorker1.IsBusy)
                        {
                            backgroundWorker1.RunWorkerAsync();
                        }

                        UpdateNoCheck = false;
                    }
                    else
                    {
                        UpdateNoCheck = true;
                    }
                }
                else if (ini.IniReadValue("Updates", "UpdateInterval") == "3")
                {
                    // Interval "3" ignores the last check date and checks on every call.
                    if (!backgroundWorker1.IsBusy)
                    {
                        backgroundWorker1.RunWorkerAsync();
                    }

                    UpdateNoCheck = false;

                    #region Addon Auto Update
                    if (ini.IniReadValue("Updates", "AutoUpdate") == "true")
                    {
                        // Reads the installed versions now, so they are in place when the addon
                        // comparison runs after the INI arrives.
                        VersionCheck();
                        AutoAddonUpdate = true;
                    }
                    #endregion
                }
            }
            else
            {
                UpdateNoCheck = true;
            }
        }

        /// <summary>
        /// Shows the modal update dialog only when Versions has found a newer release. The dialog's
        /// buttons start the installer download or open the settings window.
        /// </summary>
        public static void UpdateMessage(Window window)
        {
            if (!UpdateNone)
            {
                updater = new Updater();
                updater.UpdateNow.Click += new RoutedEventHandler(UpdateClick);

                // The history file exists only if the INI named one and it was downloaded.
                if (File.Exists(temp + "\\rensalix\\Update\\ViennaVersionHistory.xml"))
                {
                    updater.VersionsText(temp + "\\rensalix\\Update\\ViennaVersionHistory.xml");
                }

                updater.Download.Click += new RoutedEventHandler(DownClick);
                // Shows the version and its publish date, for example "1.4.0 10 (<modify>)".
                updater.verLbl.Content = AvailableVersion + " (" + LastVersionModify + ")";
                updater.Owner = Window.GetWindow(window);
                updater.ShowDialog();
            }
        }

        /// <summary>
        /// Opens the settings window on its update section and closes the update dialog before
        /// showing the settings modally.
        /// </summary>
        private static void DownClick(object sender, RoutedEventArgs e)
        {
            SettingsWindow gui = new SettingsWindow();
            gui.UpdateShow();
            gui.Owner = senderwindow;
            updater.Close();
            gui.ShowDialog();
        }

        /// <summary>
        /// Downloads the installer from downloadSetup to the temp Update folder as RensaLix.exe.
        /// The progress handler fills the dialog's bar, and the completion handler launches the
        /// installer.
        /// </summary>
        private static void UpdateClick(object sender, RoutedEventArgs e)
        {
            Thread thread = new Thread(() =>
            {
                Updateclient = new WebClient();
                Updateclient.DownloadProgressChanged += client_DownloadProgressChanged1;
                Updateclient.DownloadFileCompleted += client_DownloadFileCompleted1;
                Updateclient.DownloadFileAsync(new Uri(downloadSetup), temp + "\\rensalix\\Update\\RensaLix.exe");
            });

            thread.Start();
        }

        /// <summary>
        /// Creates the temp work folders used by the downloads and thumbnails. Each one is created
        /// only when missing, so repeated calls are harmless.
        /// </summary>
        private static void TempFolderCreate()
        {
            if (!Directory.Exists(temp + "\\rensalix"))
            {
                Directory.CreateDirectory(temp + "\\rensalix");
            }

            if (!Directory.Exists(temp + "\\rensalix\\Thumbnails"))
            {
                Directory.CreateDirectory(temp + "\\rensalix\\Thumbnails");
            }

            if (!Directory.Exists(temp + "\\rensalix\\Update"))
            {
                Directory.CreateDirectory(temp + "\\rensalix\\Update");
            }
        }

        /// <summary>
        /// Same percentage calculation as the youtube-dl progress handler, written into the update
        /// dialog's progress bar.
        /// </summary>
        private static void client_DownloadProgressChanged1(object sender, DownloadProgressChangedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                double bytesIn = double.Parse(e.BytesReceived.ToString());
                double totalBytes = double.Parse(e.TotalBytesToReceive.ToString());
                double percentage = bytesIn / totalBytes * 100;
                updater.UpdateProgressBar.Value = int.Parse(Math.Truncate(percentage).ToString());
            }));
        }

        /// <summary>
        /// A cancelled or failed download deletes the partial installer. On success, the installer
        /// is launched on the UI thread and this process ends with exit code 1.
        /// </summary>
        private static void client_DownloadFileCompleted1(object sender, AsyncCompletedEventArgs e)
        {
            if (e.Cancelled || e.Error != null)
            {
                if (File.Exists(temp + "\\rensalix\\Update\\RensaLix.exe"))
                {
                    File.Delete(temp + "\\rensalix\\Update\\RensaLix.exe");
                }
            }
            else
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    // unins000.exe marks an installed copy, which runs the installer as is.
                    // Without it the copy is portable, and the portable switch plus /DIR point the
                    // installer at the current folder.
                    if (!File.Exists(RootPath + "\\unins000.exe"))
                    {
                        // MediaInfo.dll's bitness decides between the 64-bit and 32-bit portable
                        // switches; only the 64-bit branch asks for elevation through the runas
                        // verb.
                        if (architecture.UnmanagedDllIs64Bit(RootPath + "\\DLLs\\MediaInfo.dll") == true)
                        {
                            if (SetupPortableX64 != "")
                            {
                                Process process = new Process();
                                process.StartInfo.FileName = temp + "\\rensalix\\Update\\RensaLix.exe";
                                // For example, switch "<switch>" and RootPath C:\Apps\RensaLix
                                // give the arguments <switch> /DIR="C:\Apps\RensaLix".
                                process.StartInfo.Arguments = SetupPortableX64 + " /DIR=" + quote + RootPath + quote;
                                process.StartInfo.UseShellExecute = true;
                                process.StartInfo.Verb = "runas";
                                process.Start();
                                Environment.Exit(1);
                            }
                            else
                            {
                                Process process = new Process();
                                process.StartInfo.FileName = temp + "\\rensalix\\Update\\RensaLix.exe";
                                process.StartInfo.UseShellExecute = true;
                                process.StartInfo.Verb = "runas";
                                process.Start();
                                Environment.Exit(1);
                            }
                        }
                        else
                        {
                            if (SetupPortable != "")
                            {
                                Process process = new Process();
                                process.StartInfo.FileName = temp + "\\rensalix\\Update\\RensaLix.exe";
                                process.StartInfo.Arguments = SetupPortable + " /DIR=" + quote + RootPath + quote;
                                process.Start();
                                Environment.Exit(1);
                            }
                            else
                            {
                                Process.Start(temp + "\\rensalix\\Update\\RensaLix.exe");
                                Environment.Exit(1);
                            }
                        }
                    }
                    else
                    {
                        Process.Start(temp + "\\rensalix\\Update\\RensaLix.exe");
                        Environment.Exit(1);
                    }
                }));
            }
        }

        /// <summary>
        /// Requests cancellation of the main worker, then blocks the calling thread until
        /// _resetEvent is signalled.
        /// </summary>
        public static void Cancel()
        {
            backgroundWorker1.CancelAsync();
            _resetEvent.WaitOne();
        }
        #endregion

        #region Back Worker
        /// <summary>
        /// Chooses the update INI URL (the ini value, or the built-in default) and starts an
        /// asynchronous download into the temp Update folder. The INI is parsed in
        /// client_updateiniCompleted, not on this worker. A bad URI or a failed start sets
        /// UpdateError and clears success.
        /// </summary>
        private static void backgroundWorker1_DoWork(object sender, DoWorkEventArgs e)
        {
            string updateLink = "";
            if (ini.IniReadValue("Updates", "UpdateURL") != "")
            {
                updateLink = ini.IniReadValue("Updates", "UpdateURL");
            }
            else
            {
                updateLink = "http://updates.example/download/viennaUpdate.vuf";
            }

            try
            {
                // The Update folder must exist before DownloadFileAsync writes into it.
                TempFolderCreate();

                using (var client = new WebClient())
                {
                    var uri = new Uri(updateLink);
                    client.DownloadFileCompleted += client_updateiniCompleted;
                    client.DownloadFileAsync(uri, temp + "\\rensalix\\Update\\viennaUpdate.ini");
                }
            }
            catch (Exception)
            {
                UpdateError = true;
                success = false;
            }

            // The worker is still inside DoWork here, so IsBusy is true and this only sets
            // CancellationPending.
            if (backgroundWorker1.IsBusy)
            {
                backgroundWorker1.CancelAsync();
            }
        }

        /// <summary>
        /// Runs on the UI thread. It copies the published versions and URLs from the downloaded INI
        /// into the static fields. An empty file returns early, which also skips the automatic
        /// addon check.
        /// </summary>
        private static void client_updateiniCompleted(object sender, AsyncCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                // No separator after temp: it relies on GetTempPath ending with one.
                string configs = temp + "rensalix\\Update\\viennaUpdate.ini";
                if (new FileInfo(configs).Length > 0)
                {
                    Thread.Sleep(100);

                    IniFile update = new IniFile(configs);
                    publicDate = update.IniReadValue("Update", "modify");
                    downloadSetup = update.IniReadValue("Download", "url");
                    downloadPortable = update.IniReadValue("Download", "portable");
                    if (update.IniReadValue("Update", "LatestVersion") != "")
                    {
                        newVersion = new Version(update.IniReadValue("Update", "LatestVersion"));
                    }
                    SetupPortable = update.IniReadValue("Setup", "PortableSwitch");
                    SetupPortableX64 = update.IniReadValue("Setup", "PortableSwitchX64");

                    YoutubeVersionAvailable = update.IniReadValue("YTDownloader", "Version");
                    FFMpegVersionAvailable = update.IniReadValue("FFMPeg", "Version");
                    MediaInfoVersionAvailable = update.IniReadValue("MediaInfo", "Version");

                    FFMpegAvailableURL = update.IniReadValue("FFMPeg", "url");
                    MediaInfoAvailableURL = update.IniReadValue("MediaInfo", "url");

                    VersionHistory = update.IniReadValue("Update", "VersionHistoryXML");
                    PelmeLixAvailableURL = update.IniReadValue("PelmeLix", "url");
                    PelmeLixAvailableVersion = update.IniReadValue("PelmeLix", "Version");

                    // If a history URL is given, Versions runs once that file has downloaded;
                    // otherwise it runs immediately. Either way it sees the fields filled above.
                    WebClient client = new WebClient();
                    if (VersionHistory != "")
                    {
                        var uri = new Uri(VersionHistory);
                        client.DownloadFileCompleted += client_versionhistoryfileCompleted;
                        client.DownloadFileAsync(uri, temp + "\\rensalix\\Update\\ViennaVersionHistory.xml");
                        client.Dispose();
                    }
                    else
                    {
                        Versions();
                    }
                }
                else
                {
                    return;
                }

                // Starts the addon comparison right after the history download has begun, without
                // waiting for Versions.
                if (AutoAddonUpdate)
                {
                    AddonsCheck();
                }
            }));
        }

        /// <summary>
        /// Decides whether a newer release exists. Either a higher LatestVersion or a publish date
        /// later than this assembly's link date counts. It then formats the display version, stores
        /// the check date and raises SearchEnd.
        /// </summary>
        private static void Versions()
        {
            Version appVersion =
            Assembly.GetExecutingAssembly().GetName().Version;
            int appBuildVersion = Assembly.GetExecutingAssembly().GetName().Version.Revision;
            // The link date is formatted as yyyy.MM.dd and parsed back below, so only calendar
            // days are compared and the time of day is dropped.
            string dt1 = Assembly.GetExecutingAssembly().GetLinkerTime().Date.ToString("yyyy.MM.dd");

            if (publicDate != null && publicDate != "")
            {
                // Version.CompareTo returns a positive value for a null argument, so without
                // LatestVersion only the dates decide.
                if ((appVersion.CompareTo(newVersion) < 0) || DateTime.Parse(publicDate) > DateTime.Parse(dt1))
                {
                    AvailableVersion = newVersion.ToString();
                    LastVersionModify = publicDate;

                    ini.IniWriteValue("Updates", "LastUpdateCheck", DateTime.Now.ToLongDateString());

                    AvailableNewVersionVienna = true;
                    UpdateNone = false;
                }
                else
                {
                    // Flags are cleared only when the INI download started without error;
                    // otherwise they keep their previous state.
                    if (success)
                    {
                        UpdateNone = true;
                        AvailableNewVersionVienna = false;
                    }
                }
            }

            if (success)
            {
                var version = newVersion.ToString();
                Regex trim_end = new Regex(@"\d+$");
                string simpleVersion = trim_end.Replace(version, "");
                string end = simpleVersion.TrimEnd(simpleVersion[simpleVersion.Length - 1]);
                string build = "";
                if (newVersion.Revision > 0 && newVersion.Revision > -1)
                {
                    build = " " + newVersion.Revision.ToString();
                }

                if (AvailableVersion.EndsWith("0"))
                {
                    AvailableVersion = end + build;
                }

                LastVersionModify = publicDate;

                // Stores the date in the long date form that MainVersionCheck parses to schedule
                // the next check.
                ini.IniWriteValue("Updates", "LastUpdateCheck", DateTime.Now.ToLongDateString());
                if (null != SearchEnd) SearchEnd(null, EventArgs.Empty);
            }
            backgroundWorker1.Dispose();
        }

        /// <summary>
        /// Runs Versions on the UI thread once the history download ends, whatever its outcome.
        /// </summary>
        private static void client_versionhistoryfileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Versions();
            }));
        }

        /// <summary>
        /// Raised by Versions when a check ends, and also by the main worker's completion handler
        /// when that handler is attached, so one check can notify subscribers twice.
        /// </summary>
        public static event EventHandler SearchEnd;
        /// <summary>
        /// Raised when the addon comparison worker finishes.
        /// </summary>
        public static event EventHandler SearchEnd2;
        /// <summary>
        /// DoWork returns as soon as the INI download has started, so this event fires before the
        /// INI has been parsed.
        /// </summary>
        private static void backgroundWorker1_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            //ez akkor fut le, amikor a backgroundWorker1_DoWork befejeződött...
            if (null != SearchEnd) SearchEnd(null, EventArgs.Empty);
        }

        /// <summary>
        /// Sets the panel background to one of four vertical two-stop gradients, chosen by the
        /// value 0 to 3; other values leave the background unchanged. The work goes through the
        /// Dispatcher, so it can be called from worker threads.
        /// </summary>
        public static void AddonsSideColors(int Color, StackPanel PanelControl)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (Color == 0)
                {
                    Color startColor = (Color)ColorConverter.ConvertFromString("#FF00589E");
                    Color stopColor = (Color)ColorConverter.ConvertFromString("#FF0082E0");

                    LinearGradientBrush LGB = new LinearGradientBrush();
                    LGB.StartPoint = new Point(0, 0);
                    LGB.EndPoint = new Point(0, 1);

                    GradientStop G1 = new GradientStop();
                    G1.Color = startColor;
                    G1.Offset = 0;
                    LGB.GradientStops.Add(G1);
                    GradientStop G2 = new GradientStop();
                    G2.Color = stopColor;
                    G2.Offset = 1;
                    LGB.GradientStops.Add(G2);

                    PanelControl.Background = LGB;
                }

                if (Color == 1)
                {
                    Color startColor = (Color)ColorConverter.ConvertFromString("#FF167614");
                    Color stopColor = (Color)ColorConverter.ConvertFromString("#FF41B23D");

                    LinearGradientBrush LGB = new LinearGradientBrush();
                    LGB.StartPoint = new Point(0, 0);
                    LGB.EndPoint = new Point(0, 1);

                    GradientStop G1 = new GradientStop();
                    G1.Color = startColor;
                    G1.Offset = 0;
                    LGB.GradientStops.Add(G1);
                    GradientStop G2 = new GradientStop();
                    G2.Color = stopColor;
                    G2.Offset = 1;
                    LGB.GradientStops.Add(G2);

                    PanelControl.Background = LGB;
                }

                if (Color == 2)
                {
                    Color startColor = (Color)ColorConverter.ConvertFromString("#FFF2B100");
                    Color stopColor = (Color)ColorConverter.ConvertFromString("#FFFECD48");

                    LinearGradientBrush LGB = new LinearGradientBrush();
                    LGB.StartPoint = new Point(0, 0);
                    LGB.EndPoint = new Point(0, 1);

                    GradientStop G1 = new GradientStop();
                    G1.Color = startColor;
                    G1.Offset = 0;
                    LGB.GradientStops.Add(G1);
                    GradientStop G2 = new GradientStop();
                    G2.Color = stopColor;
                    G2.Offset = 1;
                    LGB.GradientStops.Add(G2);

                    PanelControl.Background = LGB;
                }

                if (Color == 3)
                {
                    Color startColor = (Color)ColorConverter.ConvertFromString("#FFAC0100");
                    Color stopColor = (Color)ColorConverter.ConvertFromString("#FFDD0100");

                    LinearGradientBrush LGB = new LinearGradientBrush();
                    LGB.StartPoint = new Point(0, 0);
                    LGB.EndPoint = new Point(0, 1);

                    GradientStop G1 = new GradientStop();
                    G1.Color = startColor;
                    G1.Offset = 0;
                    LGB.GradientStops.Add(G1);
                    GradientStop G2 = new GradientStop();
                    G2.Color = stopColor;
                    G2.Offset = 1;
                    LGB.GradientStops.Add(G2);

                    PanelControl.Background = LGB;
                }
            }));
        }


        /// <summary>
        /// Blocks the caller for 200 ms, resets the ffmpeg, MediaInfo and error flags, and starts
        /// the addon comparison worker unless it is already running. Results arrive through the
        /// flags and SearchEnd2.
        /// </summary>
        public static void AddonsCheck()
        {
            //local
            Thread.Sleep(200);
                FFUpdateAvailable = false;
                MediaInfoAvailable = false;
                AddonsUpdateError = false;

                backgroundWorkerAddons.WorkerSupportsCancellation = true;

                if (!backgroundWorkerAddons.IsBusy)
                {
                    backgroundWorkerAddons.DoWork += backgroundWorkerAddons_DoWork;
                    backgroundWorkerAddons.RunWorkerCompleted += backgroundWorkerAddons_RunWorkerCompleted;
                    backgroundWorkerAddons.RunWorkerAsync();
                }
        }

        /// <summary>
        /// Parses every installed and published version and flags each tool whose installed version
        /// is lower. An empty or malformed string makes Version.Parse throw, which sets
        /// AddonsUpdateError and skips the remaining comparisons. In automatic mode it then starts
        /// the flagged downloads.
        /// </summary>
        private static void backgroundWorkerAddons_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                Version FFMpegVersion = Version.Parse(FFMpegVersions);
                Version FFMpegVersionNow = Version.Parse(FFMpegVersionAvailable);
                Version MediaInfoLocalVersion = Version.Parse(MediaInfoVersions);
                Version MediaInfoVersionNow = Version.Parse(MediaInfoVersionAvailable);

                Version YoutDVersion = Version.Parse(YoutubeVersions);
                Version YoutDVersionNow = Version.Parse(YoutubeVersionAvailable);
                Version ViennaDLLVersion = Version.Parse(ViennaDownVersions);
                // Falls back to 1.0 when no PelmeLix version is published, so an installed 1.0 or
                // higher is not flagged.
                Version ViennaDLLNow = new Version(1, 0);
                if(PelmeLixAvailableVersion != "")
                {
                    ViennaDLLNow = Version.Parse(PelmeLixAvailableVersion);
                }
                
                //FFMpeg
                if (FFMpegVersion.CompareTo(FFMpegVersionNow) < 0)
                {
                    // A true result is set through a synchronous Dispatcher call, while a false
                    // result is set directly on the worker thread.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        FFUpdateAvailable = true;
                    }));
                }
                else
                {
                    FFUpdateAvailable = false;
                }

                //MediaInfo
                if (MediaInfoLocalVersion.CompareTo(MediaInfoVersionNow) < 0)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        MediaInfoAvailable = true;
                    }));
                }
                else
                {
                    MediaInfoAvailable = false;
                }

                //Youtube-DL
                if (YoutDVersion.CompareTo(YoutDVersionNow) < 0)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        YoutubeAvailable = true;
                    }));
                }
                else
                {
                    YoutubeAvailable = false;
                }

                //PelmeLix
                if (ViennaDLLVersion.CompareTo(ViennaDLLNow) < 0)
                {
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        PelmeLixAvailable = true;
                    }));
                }
                else
                {
                    PelmeLixAvailable = false;
                }

            }
            catch (Exception)
            {
                AddonsUpdateError = true;
            }

            // Automatic mode downloads MediaInfo and PelmeLix only when they are flagged. The
            // youtube updater runs regardless, because it checks its own version. ffmpeg is not
            // downloaded on this path.
            if (AutoAddonUpdate)
            {
                if (MediaInfoAvailable)
                {
                    MediaInfoAddonDownload();
                }

                YoutubeAddonDownload();

                if (PelmeLixAvailable)
                {
                    PelmeLixAddonDownload();
                }

                // Cleared so that later checks do not download again.
                AutoAddonUpdate = false;
            }

            if (backgroundWorkerAddons.IsBusy)
            {
                backgroundWorkerAddons.CancelAsync();
            }
        }

        /// <summary>
        /// Runs once DoWork has returned.
        /// </summary>
        private static void backgroundWorkerAddons_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            if (null != SearchEnd2) SearchEnd2(null, EventArgs.Empty);
        }

        //youtube-dl | yt-dpl update
        public static void YoutubeAddonDownload()
        {
            // Runs the self-update command of youtube-dl and then of yt-dlp, each in its own try
            // block. It first stores the file version, then starts cmd without waiting. Both
            // processes feed the same handlers, so YoutubeDownloadProgressString holds whichever
            // line arrived last, and YTDownloadEnd fires once per process exit.
            try
            {
                //old way
                if (File.Exists(RootPath + "\\Codecs\\Youtube\\youtube-dl.exe"))
                {
                    FileVersionInfo ytvers = FileVersionInfo.GetVersionInfo(RootPath + "\\Codecs\\Youtube\\youtube-dl.exe");
                    ini.IniWriteValue("Updates", "YoutubeDLVersion", ytvers.FileVersion.ToString());
                    YoutubeVersions = ytvers.FileVersion.ToString();
                }

                Process config = new Process();
                config.StartInfo.FileName = "cmd.exe";
                // For example, RootPath C:\R with an empty Certificate gives: /C
                // "C:\R\Codecs\Youtube\youtube-dl.exe" -U.
                config.StartInfo.Arguments = "/C " + quote + RootPath + "\\Codecs\\Youtube\\youtube-dl.exe" + quote + Certificate + " -U";
                config.EnableRaisingEvents = true;
                if (HideCMD)
                {
                    config.StartInfo.CreateNoWindow = true;
                    config.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }
                // Redirecting the output streams requires UseShellExecute false. The console is
                // hidden only when HideCMD is set.
                config.StartInfo.UseShellExecute = false;
                config.StartInfo.RedirectStandardOutput = true;
                config.StartInfo.RedirectStandardError = true;
                config.OutputDataReceived += new DataReceivedEventHandler(ytdownloader_DataReceived);
                config.ErrorDataReceived += new DataReceivedEventHandler(ytdownloader_DataReceived);
                config.Exited += new EventHandler(youtubeproc_Exited);
                config.Start();
                // Asynchronous line reading can only start after Start; each line then raises
                // ytdownloader_DataReceived on a thread-pool thread.
                config.BeginOutputReadLine();
                config.BeginErrorReadLine();

            }
            catch (Exception)
            {
                YoutubeAddonsUpdateError = true;
            }

            try
            {
                //new way
                if (File.Exists(RootPath + "\\Codecs\\Youtube\\yt-dlp.exe"))
                {
                    // Overwrites the youtube-dl version read above, so when both tools are present
                    // the ini keeps yt-dlp's version.
                    FileVersionInfo ytvers = FileVersionInfo.GetVersionInfo(RootPath + "\\Codecs\\Youtube\\yt-dlp.exe");
                    ini.IniWriteValue("Updates", "YoutubeDLVersion", ytvers.FileVersion.ToString());
                    YoutubeVersions = ytvers.FileVersion.ToString();
                }

                Process config = new Process();
                config.StartInfo.FileName = "cmd.exe";
                config.StartInfo.Arguments = "/C " + quote + RootPath + "\\Codecs\\Youtube\\yt-dlp.exe" + quote + Certificate + " -U";
                config.EnableRaisingEvents = true;
                if (HideCMD)
                {
                    config.StartInfo.CreateNoWindow = true;
                    config.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }
                config.StartInfo.UseShellExecute = false;
                config.StartInfo.RedirectStandardOutput = true;
                config.StartInfo.RedirectStandardError = true;
                config.OutputDataReceived += new DataReceivedEventHandler(ytdownloader_DataReceived);
                config.ErrorDataReceived += new DataReceivedEventHandler(ytdownloader_DataReceived);
                config.Exited += new EventHandler(youtubeproc_Exited);
                config.Start();
                config.BeginOutputReadLine();
                config.BeginErrorReadLine();

            }
            catch (Exception)
            {
                YoutubeAddonsUpdateError = true;
            }
        }

        public static event EventHandler YTDownloadProgress;
        /// <summary>
        /// Runs on thread-pool threads. YTDownloadProgress is raised before the string is updated,
        /// so a subscriber reading it sees the previous line. A null line at stream end leaves the
        /// stored text unchanged.
        /// </summary>
        private static void ytdownloader_DataReceived(object sender, DataReceivedEventArgs e)
        {
            string original = e.Data;

            if (null != YTDownloadProgress) YTDownloadProgress(null, EventArgs.Empty);
            if (!string.IsNullOrEmpty(original))
            {
                YoutubeDownloadProgressString = original;
            }

            // Only this youtube-dl message counts as up to date; flags set here stay set until the
            // exit handler reevaluates them.
            if (YoutubeDownloadProgressString.Contains("youtube-dl is up-to-date"))
            {
                YTUptoDate = true;
            }

            if (YoutubeDownloadProgressString.Contains("ERROR: can't find the current version"))
            {
                YoutubeAddonsUpdateError = true;
            }
        }

        public static event EventHandler YTDownloadEnd;
        /// <summary>
        /// Runs when an update process exits. The last stored line decides YTUptoDate, and 200 is
        /// stored as the finished marker before YTDownloadEnd is raised off the UI thread.
        /// </summary>
        private static void youtubeproc_Exited(object sender, EventArgs e)
        {
            if (YoutubeDownloadProgressString.Contains("youtube-dl is up-to-date"))
            {
                YTUptoDate = true;
            }
            else
            {
                YTUptoDate = false;
            }

            YTDownProgressValue = 200;
            if (null != YTDownloadEnd) YTDownloadEnd(null, EventArgs.Empty);
        }
        /////

        //ffmpeg update
        public static void FFMpegAddonDownload()
        {
            // Downloads the ffmpeg archive to the temp Update folder on a separate thread. The
            // catch covers only creating the folder and starting the thread.
            try
            {
                TempFolderCreate();

                Thread thread = new Thread(() =>
                {
                    WebClient client = new WebClient();
                    client.DownloadProgressChanged += client_ffDownloadProgressChanged;
                    client.DownloadFileCompleted += client_ffDownloadFileCompleted;
                    client.DownloadFileAsync(new Uri(FFMpegAvailableURL), temp + "\\rensalix\\Update\\FFMpeg.7z");
                });
                thread.Start();
            }
            catch (Exception)
            {
                FFAddonsUpdateError = true;
            }
        }

        /// <summary>
        /// Download phase, 0–100 on the shared 0–200 scale.
        /// </summary>
        public static void client_ffDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                double bytesIn = double.Parse(e.BytesReceived.ToString());
                double totalBytes = double.Parse(e.TotalBytesToReceive.ToString());
                double percentage = bytesIn / totalBytes * 100;
                ffDownProgressValue = int.Parse(Math.Truncate(percentage).ToString());
            }));
        }

        public static event EventHandler ffDownloadEnd;
        /// <summary>
        /// Opens the downloaded archive on the UI thread. Entries are picked by the bitness of the
        /// installed ffmpeg.exe and extracted on a new thread, flattened into Codecs\FFMpeg with
        /// overwrite, so the installed binaries are replaced in place.
        /// </summary>
        private static void client_ffDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Thread thread;

                var archive = SevenZipArchive.Open(temp + "\\rensalix\\Update\\FFMpeg.7z");
                // The total counts every file entry, including those of the other bitness. With 40
                // MB of x64 and 40 MB of x86 files, finishing the x64 files gives 40/80*200 + 100
                // = 200.
                var totalSize = archive.Entries.Where(f => !f.IsDirectory).Sum(f => f.Size);
                var completed = 0L;

                if (architecture.UnmanagedDllIs64Bit(RootPath + "\\Codecs\\FFMpeg\\ffmpeg.exe") == true)
                {
                    thread = new Thread(() =>
                    {
                        //FFMpeg and FFRpbe update
                        foreach (var entry in archive.Entries.Where(entry => !entry.IsDirectory))
                        {
                            // Only entries whose string form starts with one of these prefixes are
                            // extracted for the 64-bit case.
                            if (entry.ToString().StartsWith("x64") || entry.ToString().StartsWith("64bit"))
                            {
                                entry.WriteToDirectory(RootPath + "\\Codecs\\FFMpeg", new ExtractionOptions() { ExtractFullPath = false, Overwrite = true });
                                completed += entry.Size;

                                double bytesIn = Double.Parse(completed.ToString());
                                double totalBytes = Double.Parse(totalSize.ToString());
                                double percentage = bytesIn / totalBytes * 200;
                                ffDownProgressValue = int.Parse(Math.Truncate(percentage).ToString()) + 100;
                            }
                        }

                        // When the archive reports itself complete, the value is set to 200 and
                        // ffDownloadEnd is raised from the extraction thread after 180 ms.
                        if (archive.IsComplete)
                        {
                            ffDownProgressValue = 200;
                            Thread.Sleep(180);
                            if (null != ffDownloadEnd) ffDownloadEnd(null, EventArgs.Empty);
                        }
                    });
                }
                else
                {
                    thread = new Thread(() =>
                    {
                        //FFMpeg and FFRpbe update
                        foreach (var entry in archive.Entries.Where(entry => !entry.IsDirectory))
                        {
                            // The 32-bit case accepts any of three prefixes.
                            if (entry.ToString().StartsWith("x86") || entry.ToString().StartsWith("x32") || entry.ToString().StartsWith("32bit"))
                            {
                                entry.WriteToDirectory(RootPath + "\\Codecs\\FFMpeg", new ExtractionOptions() { ExtractFullPath = false, Overwrite = true });
                                completed += entry.Size;

                                double bytesIn = Double.Parse(completed.ToString());
                                double totalBytes = Double.Parse(totalSize.ToString());
                                double percentage = bytesIn / totalBytes * 200;
                                ffDownProgressValue = int.Parse(Math.Truncate(percentage).ToString()) + 100;
                            }
                        }

                        if (archive.IsComplete)
                        {
                            ffDownProgressValue = 200;
                            Thread.Sleep(180);
                            if (null != ffDownloadEnd) ffDownloadEnd(null, EventArgs.Empty);
                        }
                    });
                }

                thread.Start();
            }));
        }
        /////

        //mediainfo update
        public static void MediaInfoAddonDownload()
        {
            // Same flow as the ffmpeg download, but it fetches the MediaInfo archive and marks
            // failures to start in MEDAddonsUpdateError.
            try
            {
                TempFolderCreate();

                //WebClient
                Thread thread = new Thread(() =>
                {
                    WebClient client = new WebClient();
                    client.DownloadProgressChanged += client_mediainfoDownloadProgressChanged;
                    client.DownloadFileCompleted += client_mediainfoDownloadFileCompleted;
                    client.DownloadFileAsync(new Uri(MediaInfoAvailableURL), temp + "\\rensalix\\Update\\MediaInfo.7z");
                });
                thread.Start();
            }
            catch (Exception)
            {
                MEDAddonsUpdateError = true;
            }
            
        }

        public static event EventHandler mediainfoDownloadEnd;
        /// <summary>
        /// Picks x64 or 32-bit entries by the bitness of the installed MediaInfo.dll and extracts
        /// them flattened into the DLLs folder on a separate thread. Progress uses the same
        /// 100-based extraction scale as ffmpeg.
        /// </summary>
        private static void client_mediainfoDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                Thread thread;

                var archive = SevenZipArchive.Open(temp + "\\rensalix\\Update\\MediaInfo.7z");
                var totalSize = archive.Entries.Where(f => !f.IsDirectory).Sum(f => f.Size);
                var completed = 0L;

                if (architecture.UnmanagedDllIs64Bit(RootPath + "\\DLLs\\MediaInfo.dll") == true)
                {

                    thread = new Thread(() =>
                    {
                        //mediainfo dll update
                        foreach (var entry in archive.Entries.Where(entry => !entry.IsDirectory))
                        {
                            if (entry.ToString().StartsWith("x64") || entry.ToString().StartsWith("64bit"))
                            {
                                entry.WriteToDirectory(RootPath + "\\DLLs", new ExtractionOptions() { ExtractFullPath = false, Overwrite = true });
                                completed += entry.Size;

                                double bytesIn = Double.Parse(completed.ToString());
                                double totalBytes = Double.Parse(totalSize.ToString());
                                double percentage = bytesIn / totalBytes * 200;
                                mediainfoDownProgressValue = int.Parse(Math.Truncate(percentage).ToString()) + 100;
                            }
                        }

                        // Sets the final 200 and raises mediainfoDownloadEnd from the extraction
                        // thread.
                        if (archive.IsComplete)
                        {
                            mediainfoDownProgressValue = 200;
                            Thread.Sleep(180);
                            if (null != mediainfoDownloadEnd) mediainfoDownloadEnd(null, EventArgs.Empty);
                        }
                    });
                }
                else
                {
                    thread = new Thread(() =>
                    {
                        //mediainfo dll update
                        foreach (var entry in archive.Entries.Where(entry => !entry.IsDirectory))
                        {
                            if (entry.ToString().StartsWith("x86") || entry.ToString().StartsWith("x32") || entry.ToString().StartsWith("32bit"))
                            {
                                entry.WriteToDirectory(RootPath + "\\DLLs", new ExtractionOptions() { ExtractFullPath = false, Overwrite = true });
                                completed += entry.Size;

                                double bytesIn = Double.Parse(completed.ToString());
                                double totalBytes = Double.Parse(totalSize.ToString());
                                double percentage = bytesIn / totalBytes * 200;
                                mediainfoDownProgressValue = int.Parse(Math.Truncate(percentage).ToString()) + 100;
                            }
                        }

                        if (archive.IsComplete)
                        {
                            mediainfoDownProgressValue = 200;
                            Thread.Sleep(180);
                            if (null != mediainfoDownloadEnd) mediainfoDownloadEnd(null, EventArgs.Empty);
                        }
                    });
                }

                thread.Start();
            }));
        }

        /// <summary>
        /// Download phase for MediaInfo, 0–100.
        /// </summary>
        public static void client_mediainfoDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                double bytesIn = double.Parse(e.BytesReceived.ToString());
                double totalBytes = double.Parse(e.TotalBytesToReceive.ToString());
                double percentage = bytesIn / totalBytes * 100;
                mediainfoDownProgressValue = int.Parse(Math.Truncate(percentage).ToString());
            }));
        }
        /////

        //PelmeLix dll update
        public static void PelmeLixAddonDownload()
        {
            // Downloads the PelmeLix archive on a separate thread; failures to start are caught
            // and leave no flag set.
            try
            {
                TempFolderCreate();

                //WebClient
                Thread thread = new Thread(() =>
                {
                    WebClient client = new WebClient();
                    client.DownloadProgressChanged += client_pelmeLixDownloadProgressChanged;
                    client.DownloadFileCompleted += client_pelmeLixDownloadFileCompleted;
                    client.DownloadFileAsync(new Uri(PelmeLixAvailableURL), temp + "\\rensalix\\Update\\VienaDown.7z");
                });
                thread.Start();
            }
            catch (Exception)
            {
            }
        }

        public static event EventHandler pelmeLixDownloadEnd;
        /// <summary>
        /// Extracts every file entry, with no bitness filter, flattened into DLLs. Each step adds
        /// 100 to completed/total*200. For example, entries of 30 and 70 bytes give 160 and then
        /// 300, and completion resets the value to 200.
        /// </summary>
        private static void client_pelmeLixDownloadFileCompleted(object sender, AsyncCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                var archive = SevenZipArchive.Open(temp + "\\rensalix\\Update\\VienaDown.7z");
                var totalSize = archive.Entries.Where(f => !f.IsDirectory).Sum(f => f.Size);
                var completed = 0L;

                Thread thread = new Thread(() =>
                {
                    //PelmeLix dll update
                    foreach (var entry in archive.Entries.Where(entry => !entry.IsDirectory))
                    {
                        entry.WriteToDirectory(RootPath + "\\DLLs", new ExtractionOptions() { ExtractFullPath = false, Overwrite = true });
                        completed += entry.Size;

                        double bytesIn = Double.Parse(completed.ToString());
                        double totalBytes = Double.Parse(totalSize.ToString());
                        double percentage = bytesIn / totalBytes * 200;
                        mediainfoDownProgressValue = int.Parse(Math.Truncate(percentage).ToString()) + 100;
                    }

                    if (archive.IsComplete)
                    {
                        mediainfoDownProgressValue = 200;
                        Thread.Sleep(180);
                        if (null != pelmeLixDownloadEnd) pelmeLixDownloadEnd(null, EventArgs.Empty);
                    }
                });

                thread.Start();
            }));
        }

        /// <summary>
        /// Download phase for PelmeLix, 0–100.
        /// </summary>
        public static void client_pelmeLixDownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                double bytesIn = double.Parse(e.BytesReceived.ToString());
                double totalBytes = double.Parse(e.TotalBytesToReceive.ToString());
                double percentage = bytesIn / totalBytes * 100;
                pelmeLixDownProgressValue = int.Parse(Math.Truncate(percentage).ToString());
            }));
        }
        /////

        public static DateTime GetLinkerTime(this Assembly assembly, TimeZoneInfo target = null)
        {
            // Reads the PE link timestamp from the assembly file. Offset 60 of the DOS header
            // holds the PE header position; 8 bytes past it lie the 4-byte signature plus machine
            // and section count, followed by the timestamp. For example, a header at 0x80 puts the
            // timestamp at 0x88. The offsets must fall within the first 2048 bytes read.
            var filePath = assembly.Location;
            const int c_PeHeaderOffset = 60;
            const int c_LinkerTimestampOffset = 8;

            var buffer = new byte[2048];

            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read))
                stream.Read(buffer, 0, 2048);

            var offset = BitConverter.ToInt32(buffer, c_PeHeaderOffset);
            // Seconds since the Unix epoch, in UTC; the result is converted to the requested zone,
            // or to the local zone by default.
            var secondsSince1970 = BitConverter.ToInt32(buffer, offset + c_LinkerTimestampOffset);
            var epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

            var linkTimeUtc = epoch.AddSeconds(secondsSince1970);

            var tz = target ?? TimeZoneInfo.Local;
            var localTime = TimeZoneInfo.ConvertTimeFromUtc(linkTimeUtc, tz);

            return localTime;
        }
        #endregion

        #region Update Stations
        /// <summary>
        /// Downloads a station list from the given URL into Configs\stations_new.xml on a separate
        /// thread. Errors while starting are ignored.
        /// </summary>
        public static void UpdateRadio(string stationURL)
        {
            Thread thread;
            try
            {
                TempFolderCreate();

                thread = new Thread(() =>
                { 
                    var client = new WebClient();
                    Uri uri = new Uri(stationURL);
                    client.DownloadFileCompleted += UpdateStationsCompleted;
                    client.DownloadFileAsync(uri, RootPath + "\\Configs\\stations_new.xml");
                });

                thread.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Parameterless callback type for RadioStationDownEnd.
        /// </summary>
        public delegate void StationEventHandler();
        public static event StationEventHandler RadioStationDownEnd;
        /// <summary>
        /// On the UI thread, a non-empty download replaces stations.xml. The current file is
        /// renamed to _old, the new file takes its name, and the old one is deleted. If any step
        /// throws, for example because stations.xml or stations_old.xml is in the way, the
        /// remaining steps are skipped silently. An empty download is deleted instead.
        /// </summary>
        static void UpdateStationsCompleted(object sender, AsyncCompletedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (new FileInfo(RootPath + "\\Configs\\stations_new.xml").Length > 0)
                {
                    try
                    {
                        File.Move(RootPath + "\\Configs\\stations.xml", RootPath + "\\Configs\\stations_old.xml");
                        File.Move(RootPath + "\\Configs\\stations_new.xml", RootPath + "\\Configs\\stations.xml");
                        File.Delete(RootPath + "\\Configs\\stations_old.xml");
                    }
                    catch (Exception)
                    {
                    }
                }
                else
                {
                    File.Delete(RootPath + "\\Configs\\stations_new.xml");
                }

                // Invoked without a null check, so a handler must be attached before UpdateRadio
                // runs.
                RadioStationDownEnd();
            }));
        }
        #endregion
    }
}
