/*
 * Hosts the program's main ribbon control. When it loads, it treats a start-up argument as a file
 * to add, starts a one-second CPU usage timer, loads settings, presets and recent files, and fills
 * ribbon menus with CD-ROM drives, a language and audio recording devices. After InitCBViewer
 * places the window in the Win32 clipboard viewer chain, WinProc checks each clipboard change. A
 * link is accepted if it ends in .m3u8 or starts with a prefix listed in Configs\videoURL.txt, and
 * accepted links are added as items of the URL paste button. CloseCBViewer must later remove the
 * window from the chain using the saved next-viewer handle.
 */
using System;
using System.IO;
using System.Linq;
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;
using System.Security.Principal;
using System.Diagnostics;
using System.Xml.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Interop;
using System.Windows.Shell;
using System.Text.RegularExpressions;
using System.Windows.Controls.Ribbon;
using System.Runtime.InteropServices;
using Ini;
using NAudio.Wave;
using NAudio.CoreAudioApi;
namespace RensaLix
{
    public partial class MainControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Ticks every 1000 ms once UserControl_Loaded has attached CPUTimer_Tick and started it.
        /// </summary>
        private DispatcherTimer CPUTimer = new DispatcherTimer();
        private DispatcherTimer EncodeTimer = new DispatcherTimer();
        private DispatcherTimer RecordingTimer = new DispatcherTimer();
        private DispatcherTimer JoinTimer = new DispatcherTimer();
        /// <summary>
        /// Counters and flags below start at fixed defaults and are changed by the control's
        /// handlers at run time.
        /// </summary>
        private int shutcommand = 0;
        private bool SelectAll = true;
        private int listcount = 0;
        private int listChecked = 0;
        private string errorcode = "";
        private bool VideoJoinButton = false;
        private string temp = Path.GetTempPath();
        private string windir = Environment.GetEnvironmentVariable("WINDIR");
        private string programfiles = Environment.GetEnvironmentVariable("PROGRAMFILES");
        private string userProfile = Environment.GetEnvironmentVariable("USERPROFILE");
        private string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        private string system = Environment.GetFolderPath(Environment.SpecialFolder.System);
        private string docs = Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);
        /// <summary>
        /// A field initializer can only use static members, so RootPath is static here; the
        /// settings file sits directly under that folder.
        /// </summary>
        private IniFile ini = new IniFile(RootPath + "\\Settings.ini");
        private int pass = 0;
        private bool isListborderVisible = true;
        private string ErrorLOGpath = Path.GetTempPath();
        private bool UserAbort = false;
        private Stopwatch elapsedTime = new Stopwatch();
        private string SourceFileName = "";
        private string OutFileName = "";
        private DispatcherTimer VolumeMeter = new DispatcherTimer();
        private MMDeviceEnumerator devEnum = new MMDeviceEnumerator();
        private XDocument xdoc = new XDocument();
        /// <summary>
        /// Shell API that fills an SHFILEINFO structure with information about the file or folder
        /// at path; the size argument must be the byte size of that structure.
        /// </summary>
        [DllImport("Shell32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SHGetFileInfo(string path, uint attrs, ref SHFILEINFO info, uint size, uint flags);
        public bool LoadedWindow = false;
        public TaskbarItemInfo TaskBarItems = new TaskbarItemInfo();
        private string SortBy = "";
        /// <summary>
        /// Default container name, overwritten in UserControl_Loaded with the container from the
        /// last loaded presets.
        /// </summary>
        private string LastVideoContainer = "AVI";
        private bool ytIsAudio = false;
        private bool isDVD = false;
        private int EncodingCount = 0;
        private int EncodingMaxCount = 99;
        private bool presetButtonChanged = false;
        private bool UpdateNotify = false;
        /// <summary>
        /// Default key strings for media property lookups; when Configs\MediaInfo.txt exists,
        /// UserControl_Loaded passes its path to MediaInfoSwitch.
        /// </summary>
        private string MedInfoVCod = "Codec";
        private string MedInfoVBitr = "BitRate/String";
        private string MedInfoACod = "Format";
        private string MedInfoABitr = "BitRate/String";
        private string MedInfoACh = "Channel(s)/String";
        private string MedInfoDur = "Duration/String3";
        private string MedInfoVScan = "ScanType";
        private string MedInfoCover = "Cover";
        private string MedInfoVBitrN = "BitRate_Nominal/String";
        private string MedInfoABitrN = "BitRate_Nominal/String";
        private bool StartedEncode = false;
        private bool AllFinish = false;
        private string prewselectedContainer = "AVI";
        private string prewselectedContainerExt = ".avi";
        private string prewVcodec = "";
        private string prewVbitrate = "";
        private int checkedcounter = 0;
        private string YTURL = "";
        private int downloadIndex = 0;
        private int DVDCreateVideosCount = 0;
        /// <summary>
        /// Next window in the clipboard viewer chain, as returned by SetClipboardViewer; every
        /// clipboard message this window handles is forwarded to it, and it is reset to zero on
        /// close.
        /// </summary>
        private nint hWndNextViewer;
        private HwndSource hWndSource;
        private List<string> URLList;
        private TimeSpan alltimes;
        private PerformanceCounter cpuCounter;
        private MMDevice RecDevice;
        private DispatcherTimer warnclose;
        private ListViewItemsData ListviewObject;
        private ListViewItemsData ListviewObjectDVD;
        private bool isNormalWindow = true;
        private bool isListDownload = false;
        private bool IsScheduleDown = false;
        private DateTime ScheduledTime;
        /// <summary>
        /// Ticks once per second with DownSchedule_Tick attached in UserControl_Loaded; it is not
        /// started there.
        /// </summary>
        private DispatcherTimer DownScheduleStart = new DispatcherTimer();
        private bool DownloadIsPaused = false;
        private bool DownloadBtEnable = false;
        private int VideoListAddedCount = 0;
        private bool DVDWriteError = false;
        private string MedInfoABitrLC = "Format_Profile";
        private string MedInfoFullBitrate = "OverallBitRate/String";
        private string convertInfoLabel;
        /// <summary>
        /// Needs the control to be inside a window whose handle already exists, because it hooks
        /// that window's HwndSource; calling it before the window is shown gives a zero handle.
        /// </summary>
        public void InitCBViewer()
        {
            var helper = new WindowInteropHelper(Window.GetWindow(this));
            // The hook has to be added before joining the chain, since SetClipboardViewer sends
            // WM_DRAWCLIPBOARD to the new viewer straight away.
            hWndSource = HwndSource.FromHwnd(helper.Handle);
            hWndSource.AddHook(WinProc);
            //Register our Window in the Clipboard viewer chain using a static method of the CSWPFClipboardViewer.Win32 class
            hWndNextViewer = CSWPFClipboardViewer.Win32.SetClipboardViewer(hWndSource.Handle);
        }
        /// <summary>
        /// Does nothing if InitCBViewer never ran; otherwise it removes this window from the chain
        /// and links the previous viewer to the saved next one, so later viewers keep getting
        /// messages.
        /// </summary>
        private void CloseCBViewer()
        {
            if (hWndSource != null)
            {
                //Unregister our Window from the Clipboard viewer chain using a static method of the CSWPFClipboardViewer.Win32 class                
                CSWPFClipboardViewer.Win32.ChangeClipboardChain(hWndSource.Handle, hWndNextViewer);
                // Cleared so that WinProc forwards nothing after the window has left the chain.
                hWndNextViewer = IntPtr.Zero;
                hWndSource.RemoveHook(WinProc);
            }
        }
        public static string CustomScreen;
        private string CalcFileSize;
        //.:::::CLIPBOARD READ::::::::::         
        //Handle the Clipboard Viewer WinProc messages
        private IntPtr WinProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // Handles the two clipboard-chain messages and returns zero without setting handled,
            // so WPF still processes every message normally.
            switch (msg)
            {
                case CSWPFClipboardViewer.Win32.WM_CHANGECBCHAIN:
                    // wParam is the window leaving the chain; if it is our next viewer, lParam
                    // becomes the new next viewer, otherwise the message travels down the chain.
                    if (wParam == hWndNextViewer)
                    {
                        //clipboard viewer chain changed, need to fix it.
                        hWndNextViewer = lParam;
                    }
                    else if (hWndNextViewer != IntPtr.Zero)
                    {
                        //pass the message to the next viewer.
                        CSWPFClipboardViewer.Win32.SendMessage(hWndNextViewer, msg, wParam, lParam);
                    }
                    break;
                case CSWPFClipboardViewer.Win32.WM_DRAWCLIPBOARD:
                    // Any exception, for example from reading the clipboard or the URL file, is
                    // swallowed so that the message is still passed to the next viewer below.
                    try
                    {
                        bool linkFound = false;
                        // Links are checked only when the prefix list file exists; without it the
                        // button is left as it was.
                        if (System.IO.File.Exists(RootPath + "\\Configs\\videoURL.txt"))
                        {
                            // A playlist link ending in .m3u8 is accepted whatever its host, and
                            // sets linkFound so the prefix loop below cannot disable the button again.
                            if (Clipboard.GetText().EndsWith(".m3u8"))
                            {
                                YoutubeURLBt.IsEnabled = true;
                                BitmapImage bb = new BitmapImage();
                                bb.BeginInit();
                                bb.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/URLPaste.png");
                                bb.EndInit();
                                YoutubeURLBt.LargeImageSource = bb;
                                YoutubeURLBt.Tag = Clipboard.GetText().ToString();
                                RibbonMenuItem watcher = new RibbonMenuItem();
                                watcher.Header = Clipboard.GetText();
                                BitmapImage urlIcon = new BitmapImage();
                                urlIcon.BeginInit();
                                urlIcon.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/url_link-icon.png");
                                urlIcon.EndInit();
                                watcher.ImageSource = urlIcon;
                                watcher.Tag = Clipboard.GetText().ToString();
                                watcher.Click += YoutubeRibbonClick;
                                YoutubeURLBt.Items.Add(watcher);
                                linkFound = true;
                            }
                            // Each line of the file is a prefix. The loop checks all of them: a
                            // miss disables the button only while no link has been found yet, so a
                            // later match re-enables it and an earlier match cannot be undone.
                            URLList = System.IO.File.ReadLines(RootPath + "\\Configs\\videoURL.txt").ToList();
                            for (int u = 0; u < URLList.Count; u++)
                            {
                                if (Clipboard.GetText().StartsWith(URLList[u]))
                                {
                                    // A CRLF after the first character means several lines were
                                    // copied, and each line becomes its own menu item.
                                    if (Clipboard.GetText().ToString().IndexOf("\r\n") > 0)
                                    {
                                        YoutubeURLBt.IsEnabled = true;
                                        BitmapImage multipart = new BitmapImage();
                                        multipart.BeginInit();
                                        multipart.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/URLPaste.png");
                                        multipart.EndInit();
                                        YoutubeURLBt.LargeImageSource = multipart;
                                        string ClipText = Clipboard.GetText().ToString();
                                        // Example: "a\r\nb\r\n" splits into "a", "b" and "", so
                                        // two items are added and the button Tag ends as "b", the
                                        // last non-empty line.
                                        var strlList = Regex.Split(ClipText, "\r\n");
                                        for (int p = 0; p < strlList.Length; p++)
                                        {
                                            // Empty pieces come from blank lines or a trailing
                                            // CRLF and are skipped.
                                            if (strlList[p] != "")
                                            {
                                                YoutubeURLBt.Tag = strlList[p];
                                                RibbonMenuItem watcher = new RibbonMenuItem();
                                                watcher.Header = strlList[p];
                                                BitmapImage urlIcon = new BitmapImage();
                                                urlIcon.BeginInit();
                                                urlIcon.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/url_link-icon.png");
                                                urlIcon.EndInit();
                                                watcher.ImageSource = urlIcon;
                                                watcher.Tag = strlList[p];
                                                watcher.Click += YoutubeRibbonClick;
                                                YoutubeURLBt.Items.Add(watcher);
                                            }
                                        }
                                        linkFound = true;
                                    }
                                    else
                                    {
                                        // Single link: the button Tag and a new menu item both
                                        // hold the whole clipboard text; items build up across
                                        // clipboard changes because the menu is not cleared here.
                                        YoutubeURLBt.IsEnabled = true;
                                        BitmapImage youtube = new BitmapImage();
                                        youtube.BeginInit();
                                        youtube.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/URLPaste.png");
                                        youtube.EndInit();
                                        YoutubeURLBt.LargeImageSource = youtube;
                                        YoutubeURLBt.Tag = Clipboard.GetText().ToString();
                                        RibbonMenuItem watcher = new RibbonMenuItem();
                                        watcher.Header = Clipboard.GetText();
                                        BitmapImage urlIcon = new BitmapImage();
                                        urlIcon.BeginInit();
                                        urlIcon.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/url_link-icon.png");
                                        urlIcon.EndInit();
                                        watcher.ImageSource = urlIcon;
                                        watcher.Tag = Clipboard.GetText().ToString();
                                        watcher.Click += YoutubeRibbonClick;
                                        YoutubeURLBt.Items.Add(watcher);
                                        linkFound = true;
                                    }
                                }
                                else if (linkFound == false)
                                {
                                    // Greys out the button and clears its Tag, so a paste finds no
                                    // link.
                                    BitmapImage notfound = new BitmapImage();
                                    notfound.BeginInit();
                                    notfound.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/URLPasteInactive.png");
                                    notfound.EndInit();
                                    YoutubeURLBt.LargeImageSource = notfound;
                                    YoutubeURLBt.Tag = "";
                                    YoutubeURLBt.IsEnabled = false;
                                }
                            }
                        }
                    }
                    catch (Exception)
                    {
                    }
                    //pass the message to the next viewer.
                    if (hWndNextViewer != IntPtr.Zero)
                        CSWPFClipboardViewer.Win32.SendMessage(hWndNextViewer, msg, wParam, lParam);
                    break;
                default:
                    break;
            }
            return IntPtr.Zero;
        }
        //.::::::CLIPBOARD READ END::::::
        //.::::::RECENT FILES:::::::::::::
        // is required to ADD the File
        void AddFileToRecentFilesList(string fileName)
        {
            // SHARD_PATHW tells the shell that pv is a wide-character path, which matches the
            // LPWStr marshalling of the declaration below.
            SHAddToRecentDocs((uint)ShellAddRecentDocs.SHARD_PATHW, fileName);
        }
        [DllImport("shell32.dll")]
        public static extern void SHAddToRecentDocs(uint uFlags, [MarshalAs(UnmanagedType.LPWStr)] string pv);
        //.::::::RECENT FILES END::::::
        public MainControl()
        {
            InitializeComponent();
        }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Any start argument other than /StartMinimized is treated as one file path and added
            // to the list.
            object startArgument = Application.Current.Properties["ArgumentsName"];
            if (startArgument != null)
            {
                if (startArgument.ToString() != "/StartMinimized")
                {
                    string[] startFiles = new string[] { startArgument.ToString() };
                    AddFiles(startFiles);
                }
            }
            // Reads total CPU usage over all processors; CPUTimer samples it once per second.
            cpuCounter = new PerformanceCounter();
            cpuCounter.CategoryName = "Processor Information";
            cpuCounter.CounterName = "% Processor Time";
            cpuCounter.InstanceName = "_Total";
            CPUTimer.Tick += CPUTimer_Tick;
            CPUTimer.Interval = new TimeSpan(0, 0, 0, 0, 1000);
            CPUTimer.Start();
            WarnDetails.Height = 0;
            WarnDetails.Text = "";
            ErrorPanel.Visibility = Visibility.Hidden;
            ErrorMessages("", "", 0);
            this.DataContext = Window.GetWindow(this);
            ViewTab.ContextualTabGroupHeader = null;
            // Temporary data is deleted before the temp folder is created again, so each session
            // starts with an empty folder.
            DeleteTemp();
            TempFolderCreate();
            // Presets must be loaded first, because ContainerName, PresetName and PresetIcon are
            // read from SettingsPreload right after.
            SettingsPreload.LastPresetsLoad();
            LastVideoContainer = SettingsPreload.ContainerName;
            SettingsLoad();
            CodecsLabels();
            RecentFilesAdding();
            SettingsPreload.PathRead();
            if (SettingsPreload.PresetName != null)
            {
                presetsText.Content = SettingsPreload.PresetName;
            }
            if (SettingsPreload.PresetIcon != null)
            {
                BitmapImage presetIcon = new BitmapImage();
                presetIcon.BeginInit();
                // PresetIcon is a path relative to RootPath, so the two are joined into an
                // absolute file URI.
                presetIcon.UriSource = new Uri(RootPath + SettingsPreload.PresetIcon);
                presetIcon.EndInit();
                SelectedPresetIcon.Source = presetIcon;
                SelectedPresetIcon.Tag = SettingsPreload.PresetIcon;
            }
            if (System.IO.File.Exists(RootPath + "\\Configs\\MediaInfo.txt"))
                MediaInfoSwitch(RootPath + "\\Configs\\MediaInfo.txt");
            // Each CD-ROM drive becomes a menu item whose Tag is its index in this list as text,
            // for example "0" for the first drive, which DvdDrive_Click receives.
            List<DriveInfo> cdDrives = DriveInfo.GetDrives().Where(drive => drive.DriveType == DriveType.CDRom).ToList();
            for (int i = 0; i < cdDrives.Count; i++)
            {
                RibbonMenuItem driveItem = new RibbonMenuItem();
                driveItem.Header = cdDrives[i].ToString();
                BitmapImage driveIcon = new BitmapImage();
                driveIcon.BeginInit();
                driveIcon.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/cdDrive16.png");
                driveIcon.EndInit();
                driveItem.ImageSource = driveIcon;
                driveItem.Tag = i.ToString();
                driveItem.Click += DvdDrive_Click;
                DVDSoureBt.Items.Add(driveItem);
            }
            // Set before the check below, so the LoadedWindow part of that condition always holds
            // at this point.
            LoadedWindow = true;
            // When video output is disabled globally, the control switches to audio-only mode.
            if (ViennaConv.FFMPEG.disable_video && LoadedWindow)
            {
                onlyaudioCb.IsChecked = true;
                MusicFiles(true);
            }
            Updates.SearchEnd += SearchComplette;
            // The taskbar integration is set up only when the setting reads exactly "enabled".
            if (ini.IniReadValue("Settings", "TaskbarControl") == "enabled")
            {
                TaskbarControl();
            }
            LanguageAdd("English", "/Configs/Language/lng-Us.png", "en-US");
            ViennaConv.FFMPEG ffmpeg = new ViennaConv.FFMPEG();
            ffmpeg.AudioRecDevices();
            // One gallery item per recording device that FFMPEG reports, with the device name as
            // both content and tag; nothing is added if the list is empty.
            if (ViennaConv.FFMPEG.RecDevices.Length != 0)
            {
                for (int i = 0; i < ViennaConv.FFMPEG.RecDevices.Length; i++)
                {
                    RibbonGalleryItem deviceItem = new RibbonGalleryItem();
                    deviceItem.Content = ViennaConv.FFMPEG.RecDevices[i];
                    deviceItem.Tag = ViennaConv.FFMPEG.RecDevices[i];
                    ARecList.Items.Add(deviceItem);
                }
            }
            DownScheduleStart.Tick += DownSchedule_Tick;
            DownScheduleStart.Interval = new TimeSpan(0, 0, 1);
            VolumeMeter.Tick += VolumeMeterTimer_Tick;
            // A 10 ms interval gives a smooth volume meter; the timer is configured here but not
            // started.
            VolumeMeter.Interval = new TimeSpan(0, 0, 0, 0, 10);
            // Without AMD encoder support the button is forced off and disabled. With support, the
            // button is checked when the saved choice is on and otherwise keeps its XAML state.
            if (SettingsPreload.amdvce)
            {
                if (SettingsPreload.amdvceSet)
                {
                    amdAMF_bt.IsChecked = true;
                }
            }
            else
            {
                amdAMF_bt.IsChecked = false;
                amdAMF_bt.IsEnabled = false;
            }
            // Copies the button state back, so amdvceSet ends up false whenever the encoder is not
            // available.
            SettingsPreload.amdvceSet = amdAMF_bt.IsChecked.Value;
            if (ini.IniReadValue("Updates", "AutoUpdate") == "true")
            {
                // The downloader update handlers are attached only when automatic updates are
                // enabled in the settings file.
                Updates.YTDownloadEnd += YTDownloadEnd;
                Updates.YTDownloadProgress += YTDownloadProgress;
            }
            SettingsPreload.VideoDownloaderFormats = "";
            PelmeLix.Youtube.CacheCleanup();
        }
        /// <summary>
        /// Runs when the downloader update finishes and may be called off the UI thread, so the
        /// message is queued on the control's dispatcher. It is shown only when the downloader was
        /// not already up to date.
        /// </summary>
        private void YTDownloadEnd(object s, EventArgs e)
        {
            if (!Updates.YTUptoDate)
            {
                this.Dispatcher.BeginInvoke(new ThreadStart(() => ErrorMessages("Youtube letöltő frissült", "Youtube-DL Frissítve", 20)));
            }
        }
    }
}
