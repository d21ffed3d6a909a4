/*
 * Implements the settings dialog, reading and writing Settings.ini through one IniFile instance.
 * The constructor fills the main page, the update page, the addon versions, the custom preset list
 * and the editable video-URL list. It also starts the version and addon checks in Updates and
 * listens for their SearchEnd and SearchEnd2 events. The side menu handlers switch tabControl1
 * pages and keep exactly one Toggle button checked. The codec page is filled only on its first
 * visit or at OK, and OK writes every control back to the ini and to SettingsPreload. Update
 * downloads either save a chosen file or fetch the installer into the temp folder, launch it and
 * end the process.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Navigation;
using System.Xml.Linq;
using System.Windows.Threading;

using Ini;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using Application = System.Windows.Application;
using System.Threading;
using ViennaConv;

namespace RensaLix
{
    public partial class SettingsWindow : Window
    {
        /// <summary>
        /// Picks which of the three pack-URI images UpdateImage puts into UpdateIcon.
        /// </summary>
        public enum TitleIcons { None, Available, Error };

        /// <summary>
        /// Directory of the running assembly. Every config, codec and installer path in this class
        /// is built from it by appending backslash-separated names.
        /// </summary>
        private static string RootPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// The user's temp folder. The self-update installer is downloaded beneath it and launched
        /// from there.
        /// </summary>
        private static string temp = System.IO.Path.GetTempPath();

        /// <summary>
        /// Initialized before the constructor body runs, so every IniReadValue and IniWriteValue in
        /// this class targets the Settings.ini beside the assembly.
        /// </summary>
        IniFile ini = new IniFile(RootPath + "\\Settings.ini");

        private string presetsPath;
        /// <summary>
        /// Shared dialog. DownloadButton_Click sets its filter and default name, and the worker
        /// thread in startDownload reads its FileName afterwards.
        /// </summary>
        Microsoft.Win32.SaveFileDialog saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();
        public delegate void ClearRecentEventHandler();
        /// <summary>
        /// Raised with no null check after FileHistory.txt is emptied, so a subscriber must be
        /// attached before ClearRecently_Click or RestoreDefault_Click reaches that point, or the
        /// call throws NullReferenceException.
        /// </summary>
        public event ClearRecentEventHandler ClearRecent;

        /// <summary>
        /// Replaced in the constructor by the loaded presets.xml. CusRemButton_Click removes nodes
        /// from this in-memory copy and saves it back.
        /// </summary>
        XDocument presetsDoc = new XDocument();

        /// <summary>
        /// True while the audio codec editor is in new-codec mode. AnewButton_Click flips it and
        /// swaps the button caption to match.
        /// </summary>
        bool newacodecs = false;
        /// <summary>
        /// Video counterpart of newacodecs, flipped by VnewButton_Click and cleared again by
        /// VsaveButton_Click.
        /// </summary>
        bool newvcodecs = false;


        /// <summary>
        /// Set by menu2_Click after the first CodecsPageLoad, so later visits to the codec tab
        /// don't add the thread items again or reread the ini.
        /// </summary>
        bool CodecsLoaded = false;
        /// <summary>
        /// Revision suffix shown after the version number. It stays empty when the assembly
        /// revision is 0.
        /// </summary>
        string Beta = "";
        /// <summary>
        /// Used to wrap RootPath in double quotes inside the installer's /DIR= argument, so paths
        /// with spaces stay one argument.
        /// </summary>
        string quote = "\"";

        /// <summary>
        /// Polls Updates.ffDownProgressValue into FFDownProgressbar every 200 ms while an FFmpeg
        /// addon download runs. It is stopped in ffDownloadEnd.
        /// </summary>
        DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Same polling as timer, for the MediaInfo addon and MediaInfoDownProgressBar. It is
        /// stopped in mediainfoDownloadEnd.
        /// </summary>
        DispatcherTimer timer2 = new DispatcherTimer();

        /// <summary>
        /// Client for the self-update installer download. cancelButton_Click cancels it, which
        /// leads client_DownloadFileCompleted1 to delete the partial file.
        /// </summary>
        System.Net.WebClient Downclient = new System.Net.WebClient();

        public SettingsWindow()
        {
            InitializeComponent();

            string copyright = (Attribute.GetCustomAttribute(Assembly.GetExecutingAssembly(), typeof(AssemblyCopyrightAttribute)) as AssemblyCopyrightAttribute).Copyright;

            if (Assembly.GetExecutingAssembly().GetName().Version.Revision > 0 && Assembly.GetExecutingAssembly().GetName().Version.Revision > -1)
            {
                Beta = " " + SplashWindow.thisMinor + Assembly.GetExecutingAssembly().GetName().Version.Revision + " ";
            }
            
            footVer.Content = "Verzió: " + SplashWindow.thisVersion + Beta + " " + copyright;

            // Both download buttons stay hidden until UpdateAvailable shows them. UpdateNone hides
            // them again.
            DownloadButton.Visibility = Visibility.Hidden;

            DownloadUpdateButton.Visibility = Visibility.Hidden;

            label4.Content = SplashWindow.thisVersion + Beta;


            // The checks are started here and the completion handlers attached right after.
            // UpdateRead below renders whatever state Updates holds at this moment, and
            // SearchComplette and SearchComplette2 re-render when a search ends.
            Updates.VersionCheck();
            Updates.SearchEnd += new EventHandler(SearchComplette);
            Updates.AddonsCheck();
            Updates.SearchEnd2 += new EventHandler(SearchComplette2);

            UpdateRead();

            FFMpegVer.Content = Updates.FFMpegVersions;
            mediaInfoDLLVer.Content = Updates.MediaInfoVersions;
            youtubeDLVer.Content = Updates.YoutubeVersions;

            // Shows the stored LastUpdateCheck string exactly as saved, with no date parsing or
            // formatting.
            label8.Content = ini.IniReadValue("Updates", "LastUpdateCheck");
            
            UpdateVer2Lb.Content = Updates.AvailableVersion + "  Módosítva: " + Updates.LastVersionModify;

            // A missing UpdateInterval is written as "0" so that UpdateNoCheck and later opens
            // find a value. A stored non-numeric value makes int.Parse throw.
            if (ini.IniReadValue("Updates", "UpdateInterval") == "")
            {
                ini.IniWriteValue("Updates", "UpdateInterval", "0");
                UpdateTimeCb.SelectedIndex = 0;
            }
            else
            {
                UpdateTimeCb.SelectedIndex = int.Parse(ini.IniReadValue("Updates", "UpdateInterval"));
            }

            // Same defaulting as UpdateInterval. The index written here is saved back unchanged by
            // okButton_Click.
            if (ini.IniReadValue("Updates", "UpdateNotify") == "")
            {
                ini.IniWriteValue("Updates", "UpdateNotify", "0");
                UpdateNotifyCb.SelectedIndex = 0;
            }
            else
            {
                UpdateNotifyCb.SelectedIndex = int.Parse(ini.IniReadValue("Updates", "UpdateNotify"));
            }

            // Only the exact text "true" checks the box. A missing or any other value leaves it
            // unchecked.
            if (ini.IniReadValue("Updates", "AutoUpdate") == "true")
            {
                AutoUpdCb.IsChecked = true;
            }
            else
            {
                AutoUpdCb.IsChecked = false;
            }

            // The supported-sites link is shown only when configured. new Uri throws
            // UriFormatException unless the stored text is an absolute URI.
            if (ini.IniReadValue("Links", "DownSupported") != "")
            {
                DownHelplink.NavigateUri = new Uri(ini.IniReadValue("Links", "DownSupported"));
                DownHelplink.Inlines.Add(ini.IniReadValue("Links", "DownSupported"));
            }


            presetsPath = RootPath + "\\Configs\\presets.xml";
            // XDocument.Load throws when presets.xml is missing or malformed, so the window can't
            // be built without it.
            presetsDoc = XDocument.Load(presetsPath);
           
            // videoURL.txt takes precedence. Otherwise videoURL.default is shown and copied to
            // videoURL.txt, so later opens and SaveDWNListButton_Click work on the .txt file.
            if (File.Exists(RootPath + "\\Configs\\videoURL.txt"))
            {
                List<string> links = File.ReadLines(RootPath + "\\Configs\\videoURL.txt").ToList();
                // Loading text into DownLinks raises DownLinks_TextChanged, which enables the save
                // button. Disabling it on the next line returns the list to an unmodified state.
                DownLinkRTFText(RootPath + "\\Configs\\videoURL.txt");
                SaveDWNListButton.IsEnabled = false;
            }
            else if (File.Exists(RootPath + "\\Configs\\videoURL.default"))
            {
                List<string> links = File.ReadLines(RootPath + "\\Configs\\videoURL.default").ToList();
                DownLinkRTFText(RootPath + "\\Configs\\videoURL.default");
                SaveDWNListButton.IsEnabled = false;
                // Copies line by line. AppendLine adds Environment.NewLine after each line, so the
                // copy always ends with a line break even if the default file didn't.
                StringBuilder sb = new StringBuilder();
                using (StreamReader reader = new StreamReader(RootPath + "\\Configs\\videoURL.default"))
                {
                    string metin;
                    while ((metin = reader.ReadLine()) != null)
                    {
                        sb.AppendLine(metin);
                    }
                }
                System.IO.StreamWriter linkfile = new System.IO.StreamWriter(RootPath + "\\Configs\\videoURL.txt");
                linkfile.Write(sb);
                linkfile.Close();
            }

            // Shows only the file name. For example, "Codecs\Youtube\youtube-dl.exe" appears as
            // "youtube-dl.exe", and okButton_Click prepends the folder again when saving.
            DownloaderProgramCb.Text = ini.IniReadValue("Path", "Youtube-dl").Replace("Codecs\\Youtube\\", "");

            presetsloading();
            MainPageLoad();

        }

        /// <summary>
        /// Adds each PresetName whose first attribute value is "Custom" and selects index 0. The
        /// remove button is enabled only if at least one matched. An element with no attributes
        /// makes FirstAttribute null and throws.
        /// </summary>
        private void presetsloading()
        {
            foreach (XElement xele2 in presetsDoc.Descendants("PresetName"))
            {
                if (xele2.FirstAttribute.Value == "Custom")
                {
                    SeCombobox.Items.Add(xele2.Value);
                    SeCombobox.SelectedIndex = 0;
                    CusRemButton.IsEnabled = true;
                }
            }
        }

        private void Hyperlink_MouseLeftButtonDown(object sender, MouseEventArgs e)
        {
            Hyperlink link = (Hyperlink)sender;
            // Opens the link's target with the shell's default handler.
            Process.Start(link.NavigateUri.ToString());
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Makes the side menu match a window that opens on the first page, since no menu click
            // has run yet.
            if (tabControl1.SelectedIndex == 0)
            {
                Toggle1.IsChecked = true;
            }

            // The check runs after the window is shown, so NoFileUpdateMessage receives a loaded
            // window as its argument.
            if (!File.Exists(RootPath + "\\Codecs\\Youtube\\youtube-dl.exe"))
            {
                Updates.NoFileUpdateMessage(this);
            }
        }

        /// <summary>
        /// Sets the two gradient stops of the update page's side bar. The colour strings are in
        /// #AARRGGBB form, and ConvertFromString throws on text it can't parse. Dispatcher.Invoke
        /// makes the method callable from any thread.
        /// </summary>
        private void UpdateSideColors(string StartColor, string StopColor)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {


                var BC = (Color)ColorConverter.ConvertFromString(StartColor);
                var BC2 = (Color)ColorConverter.ConvertFromString(StopColor);

                SidecolorStart.Color = BC;
                SidecolorStop.Color = BC2;
            }));
        }

        /// <summary>
        /// The first two checks are exclusive, so exactly one of UpdateNone or UpdateAvailable
        /// runs. UpdateError then overwrites icon, colours and texts, but UpdateCountBg stays
        /// visible if the available branch ran first.
        /// </summary>
        private void UpdateRead()
        {
            if (Updates.UpdateNone)
            {
                UpdateNone();
                UpdateVer2Lb.Content = Updates.AvailableVersion + "  Módosítva: " + Updates.LastVersionModify;
            }

            if (!Updates.UpdateNone)
            {
                UpdateAvailable();
                UpdateVer2Lb.Content = Updates.AvailableVersion + "  Módosítva: " + Updates.LastVersionModify;
                UpdateCountBg.Visibility = Visibility.Visible;
            }

            if (Updates.UpdateError)
            {
                UpdateError();
            }
        }

        /// <summary>
        /// Handles Updates.SearchEnd. UpdateRead marshals its own changes, but the progress bar and
        /// button lines touch controls directly, so the event must be raised on the UI thread. The
        /// check button disabled by UpdateCheckButton_Click is re-enabled here.
        /// </summary>
        private void SearchComplette(object s, EventArgs e)
        {
            UpdateRead();
            UpdateProgressBar.IsIndeterminate = false;
            UpdateProgressBar.Value = 100;
            UpdateCheckButton.IsEnabled = true;
        }

        /// <summary>
        /// Loads the image from the ViennaResources assembly through a pack URI. A value outside
        /// the three cases leaves the current icon in place.
        /// </summary>
        public void UpdateImage(TitleIcons image)
        {
            switch (image)
            {
                case TitleIcons.None:
                    UpdateIcon.Source = BitmapFrame.Create(new Uri("pack://application:,,,/ViennaResources;Component/Images/update_none.png"));
                    break;

                case TitleIcons.Available:
                    UpdateIcon.Source = BitmapFrame.Create(new Uri("pack://application:,,,/ViennaResources;Component/Images/update_aviable.png"));
                    break;

                case TitleIcons.Error:
                    UpdateIcon.Source = BitmapFrame.Create(new Uri("pack://application:,,,/ViennaResources;Component/Images/update_error.png"));
                    break;
            }
        }

        /// <summary>
        /// Renders the up-to-date state and hides both download buttons. The content text gets no
        /// cursor because it offers nothing to click.
        /// </summary>
        public void UpdateNone()
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                UpdateImage(TitleIcons.None);
                label2.Content = "A program naprakész";
                DownloadButton.Visibility = Visibility.Hidden;
                DownloadUpdateButton.Visibility = Visibility.Hidden;
                UpdateSideColors("#FF167614", "#FF41B23D");
                UpdateContent.Text = "Nem érhető el új verzió :( A legfrissebb kiadást használod!\nKérlek keress később frissítéseket.";
                UpdateContent.Cursor = System.Windows.Input.Cursors.None;
                UpdateVerLb.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// Renders the update-available state, shows both download buttons and gives the content
        /// text a hand cursor.
        /// </summary>
        public void UpdateAvailable()
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                UpdateImage(TitleIcons.Available);
                UpdateSideColors("#FFF2B100", "#FFFECD48");
                DownloadButton.Visibility = Visibility.Visible;
                DownloadUpdateButton.Visibility = Visibility.Visible;
                UpdateContent.Text = "Letölthető egy frissebb verzió a www.encoder-site.example weboldaláról.\nA letöltéshez kattints a Letöltés gombra vagy keresd fel a \nwww.encoder-site.example weboldalt!";
                label2.Content = "Új verzió elérhető!";
                UpdateContent.Cursor = System.Windows.Input.Cursors.Hand;
                UpdateVerLb.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// Leaves the download buttons' visibility as the previous state set it, and replaces the
        /// available-version label with the not-available text.
        /// </summary>
        public void UpdateError()
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                UpdateImage(TitleIcons.Error);
                UpdateSideColors("#FFAC0100", "#FFDD0100");
                UpdateContent.Text = "Nem lehet csatlakozni a www.encoder-site.example weboldalához!\nLehet hogy nincs internetkapcsolat vagy a frissítés-szolgáltatás nem aktív.";
                label2.Content = "Hiba a csatlakozáskor!";
                UpdateVer2Lb.Content = "Nem elérhető";
                UpdateVerLb.Visibility = Visibility.Visible;
            }));
        }

        /// <summary>
        /// Only when a last-check date exists is the text chosen from UpdateInterval. "1" and "2"
        /// replace it only if the last check falls within a month or seven days. "3" and "0" always
        /// replace it.
        /// </summary>
        public void UpdateNoCheck()
        {
            if (ini.IniReadValue("Updates", "LastUpdateCheck") != "")
            {
                this.Dispatcher.Invoke((Action)(() =>
                {

                    UpdateSideColors("#FF00589E", "#FF0082E0");


                    // DateTime.Parse uses the current culture, so a date saved under another
                    // culture's format may throw here.
                    DateTime dt = DateTime.Parse(ini.IniReadValue("Updates", "LastUpdateCheck"));

                    label2.Content = "Nincs ellenőrizve frissítés";

                    if (ini.IniReadValue("Updates", "UpdateInterval") == "1")
                    {

                        // Example: a check stored 40 days ago fails dt.AddMonths(1) > now, so
                        // UpdateContent keeps whatever text it had.
                        if (dt.AddMonths(1) > DateTime.Now)
                        {
                            UpdateContent.Text = "Frissítés egy hónapon belül volt keresve. \nAz automatikus frissítés ütemezve van havi rendszerességgel de ha szeretnéd \nleellenőrizni hogy van e újabb verziójú RensaLix akkor a \nFrissítés ellenőrzése gombbal megteheted!";
                        }
                    }
                    else if (ini.IniReadValue("Updates", "UpdateInterval") == "2")
                    {
                        if (dt.AddDays(7) > DateTime.Now)
                        {
                            UpdateContent.Text = "Frissítés egy héten belül volt keresve. \nAz automatikus frissítés ütemezve van heti rendszerességgel de ha szeretnéd \nleellenőrizni hogy van e újabb verziójú RensaLix akkor a \nFrissítés ellenőrzése gombbal megteheted!";
                        }
                    }
                    else if (ini.IniReadValue("Updates", "UpdateInterval") == "3")
                    {
                        UpdateContent.Text = "Frissítés indításkor volt keresve. \nAz automatikus frissítés ütemezve van de ha szeretnéd leellenőrizni hogy van e újabb \nverziójú RensaLix akkor a Frissítés ellenőrzése gombbal megteheted!";
                    }
                    else if (ini.IniReadValue("Updates", "UpdateInterval") == "0")
                    {
                        UpdateContent.Text = "Frissítés nem volt a közelmúltban keresve vagy nincs ütemezve \naz automatikus frissítés! Ha szeretnéd leellenőrizni hogy van e újabb \nverziójú RensaLix akkor a Frissítés ellenőrzése gombbal megteheted!";
                    }

                    UpdateVerLb.Visibility = Visibility.Hidden;
                }));
            }
            else
            {
                // Runs without Dispatcher.Invoke, unlike the branch above, so this path needs the
                // caller on the UI thread.
                label2.Content = "Nem volt ellenőrizve frissítés";
            }
        }

        /// <summary>
        /// The worker thread only wires a new WebClient and starts DownloadFileAsync, then ends.
        /// The download continues asynchronously and reports through the two handlers below.
        /// IsPortable picks the portable or setup URL, and an empty FileName starts nothing.
        /// </summary>
        public void startDownload(bool IsPortable)
        {
            Thread thread = new Thread(() =>
            {
                System.Net.WebClient client = new System.Net.WebClient();
                client.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(client_DownloadProgressChanged);
                client.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(client_DownloadFileCompleted);



                if (IsPortable == true)
                {
                    if (saveFileDialog1.FileName != "")
                    {
                        client.DownloadFileAsync(new Uri(Updates.downloadPortable), saveFileDialog1.FileName);
                    }
                }
                else
                {
                    if (saveFileDialog1.FileName != "")
                    {
                        client.DownloadFileAsync(new Uri(Updates.downloadSetup), saveFileDialog1.FileName);
                    }
                }
            });
            thread.Start();
        }

        /// <summary>
        /// Example: 5,242,880 of 20,971,520 bytes gives 25 percent. The label shows "5MB a
        /// 20MB-ból" because each count is integer-divided by 1024 twice.
        /// </summary>
        private void client_DownloadProgressChanged(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {

                double bytesIn = double.Parse(e.BytesReceived.ToString());
                double totalBytes = double.Parse(e.TotalBytesToReceive.ToString());
                double percentage = bytesIn / totalBytes * 100;
                label2.Content = "Letöltés... " + (e.BytesReceived / 1024) / 1024 + "MB a " + (e.TotalBytesToReceive / 1024) / 1024 + "MB-ból";
                UpdateProgressBar.Value = int.Parse(Math.Truncate(percentage).ToString());
            }));
        }

        /// <summary>
        /// Re-enables both buttons that DownloadButton_Click disabled, whatever the outcome. The
        /// label reports done or error from e.Error.
        /// </summary>
        private void client_DownloadFileCompleted(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {
            this.Dispatcher.Invoke((Action)(() =>
            {
                label2.Content = e.Error == null ? "Letöltés Kész!" : "Letöltési Hiba";
                DownloadButton.IsEnabled = true;
                DownloadUpdateButton.IsEnabled = true;
            }));
        }




        /// <summary>
        /// Clears all seven side toggles, so each menu handler can check exactly one afterwards.
        /// </summary>
        private void ToggleUncheck()
        {
            Toggle1.IsChecked = false;
            Toggle2.IsChecked = false;
            Toggle3.IsChecked = false;
            Toggle4.IsChecked = false;
            Toggle5.IsChecked = false;
            Toggle6.IsChecked = false;
            Toggle7.IsChecked = false;
        }

        /// <summary>
        /// Each menuN handler selects tab N-1 and checks ToggleN. UpdateShow, AboutShow and
        /// AddonsShow reuse the same pairs for tabs 3, 5 and 6.
        /// </summary>
        private void menu1_Click(object sender, RoutedEventArgs e)
        {
            tabControl1.SelectedIndex = 0;
            ToggleUncheck();
            Toggle1.IsChecked = true;
        }

        private void menu2_Click(object sender, RoutedEventArgs e)
        {
            tabControl1.SelectedIndex = 1;
            ToggleUncheck();
            Toggle2.IsChecked = true;

            // Loads the codec page on its first visit only. The flag is set even if it was already
            // true.
            if (!CodecsLoaded)
            {
                CodecsPageLoad();
            }
            CodecsLoaded = true;
        }

        private void menu3_Click(object sender, RoutedEventArgs e)
        {
            tabControl1.SelectedIndex = 2;
            ToggleUncheck();
            Toggle3.IsChecked = true;
        }

        private void menu4_Click(object sender, RoutedEventArgs e)
        {
            tabControl1.SelectedIndex = 3;
            ToggleUncheck();
            Toggle4.IsChecked = true;
        }

        private void menu5_Click(object sender, RoutedEventArgs e)
        {
            tabControl1.SelectedIndex = 4;
            ToggleUncheck();
            Toggle5.IsChecked = true;
            // Reloads VersionHistory.rtf on every visit, replacing the box's whole content.
            HistoryRTFText(RootPath + "\\Configs\\VersionHistory.rtf");
        }

        private void menu6_Click(object sender, RoutedEventArgs e)
        {
            tabControl1.SelectedIndex = 5;
            ToggleUncheck();
            Toggle6.IsChecked = true;
            // Reloads License.rtf on every visit, as AboutShow does.
            AboutRTFText(RootPath + "\\Configs\\License.rtf");
        }


        public void UpdateShow()
        {
            tabControl1.SelectedIndex = 3;
            ToggleUncheck();
            Toggle4.IsChecked = true;
        }

        public void AboutShow()
        {
            tabControl1.SelectedIndex = 5;
            ToggleUncheck();
            Toggle6.IsChecked = true;
            AboutRTFText(RootPath + "\\Configs\\License.rtf");
        }

        public void AddonsShow()
        {
            tabControl1.SelectedIndex = 6;
            ToggleUncheck();
            Toggle7.IsChecked = true;
        }

        private void cancelButton_Click(object sender, RoutedEventArgs e)
        {
            // CancelAsync does nothing when no download is pending. If one is running,
            // cancellation reaches client_DownloadFileCompleted1 only if
            // DownloadUpdateButton_Click attached it.
            if (Downclient != null)
            {
                Downclient.CancelAsync();
            }
            Close();
        }

        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {

            // The filter and default name come from the setup URL's last segment. A URL ending in
            // "Setup.exe" gives the filter "(*.exe)|*.exe" plus an all-files entry, and the
            // default name "Setup".
            saveFileDialog1.Filter = "(*" + Path.GetExtension(Updates.downloadSetup) + ")|*" + Path.GetExtension(Updates.downloadSetup) + "|Minden fájl (*.*)|*.*";
            saveFileDialog1.FileName = Path.GetFileNameWithoutExtension(Updates.downloadSetup);

            if (saveFileDialog1.ShowDialog() == true)
            {
                // The buttons stay disabled until client_DownloadFileCompleted re-enables them.
                DownloadButton.IsEnabled = false;
                DownloadUpdateButton.IsEnabled = false;
                startDownload(false);
            }
        }

        private void DownloadUpdateButton_Click(object sender, RoutedEventArgs e)
        {
            DownloadButton.IsEnabled = false;
            DownloadUpdateButton.IsEnabled = false;
            // Each click adds another pair of handlers to the shared Downclient. The Update folder
            // under temp has to exist, because DownloadFileAsync doesn't create directories, and a
            // failure arrives as e.Error in the completion handler.
            Thread thread = new Thread(() =>
            {
                Downclient.DownloadProgressChanged += new System.Net.DownloadProgressChangedEventHandler(client_DownloadProgressChanged1);
                Downclient.DownloadFileCompleted += new System.ComponentModel.AsyncCompletedEventHandler(client_DownloadFileCompleted1);
                Downclient.DownloadFileAsync(new Uri(Updates.downloadSetup), temp + "\\rensalix\\Update\\RensaLix.exe");
            });

            thread.Start();
        }

        /// <summary>
        /// Updates only the progress bar, with the same truncated percentage as
        /// client_DownloadProgressChanged. The byte label is left unchanged.
        /// </summary>
        private void client_DownloadProgressChanged1(object sender, System.Net.DownloadProgressChangedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke((Action)(() =>
            {

                double bytesIn = double.Parse(e.BytesReceived.ToString());
                double totalBytes = double.Parse(e.TotalBytesToReceive.ToString());
                double percentage = bytesIn / totalBytes * 100;
                UpdateProgressBar.Value = int.Parse(Math.Truncate(percentage).ToString());
            }));
        }

        private void client_DownloadFileCompleted1(object sender, System.ComponentModel.AsyncCompletedEventArgs e)
        {

            // On cancel or error, removes any partial installer and gives both buttons back to the
            // user.
            if (e.Cancelled || e.Error != null)
            {
                if (File.Exists(temp + "\\rensalix\\Update\\RensaLix.exe"))
                {
                    File.Delete(temp + "\\rensalix\\Update\\RensaLix.exe");
                }
                this.Dispatcher.Invoke((Action)(() =>
                {
                    DownloadButton.IsEnabled = true;
                    DownloadUpdateButton.IsEnabled = true;
                }));
            }
            else
                Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    // Without unins000.exe in RootPath, the installer gets the switch string from
                    // Updates plus /DIR="RootPath", chosen by this assembly's bitness. With that
                    // file present, it is started without arguments. Each branch calls
                    // Environment.Exit(1) right after launching.
                    if (!File.Exists(RootPath + "\\unins000.exe"))
                    {
                        Process process;
                        if (architecture.UnmanagedDllIs64Bit(Assembly.GetExecutingAssembly().Location) == true)
                        {
                            if (Updates.SetupPortableX64 != "")
                            {
                                process = new Process();
                                process.StartInfo.FileName = temp + "\\rensalix\\Update\\RensaLix.exe";
                                // Example: if SetupPortableX64 is "/A" and RootPath is C:\R,
                                // Arguments becomes /A /DIR="C:\R". An empty switch string falls
                                // through to a plain start.
                                process.StartInfo.Arguments = Updates.SetupPortableX64 + " /DIR=" + quote + RootPath + quote;
                                process.Start();
                                Environment.Exit(1);
                            }
                            else
                            {
                                Process.Start(temp + "\\rensalix\\Update\\RensaLix.exe");
                                Environment.Exit(1);
                            }
                        }
                        else
                        {
                            if (Updates.SetupPortable != "")
                            {
                                process = new Process();
                                process.StartInfo.FileName = temp + "\\rensalix\\Update\\RensaLix.exe";
                                process.StartInfo.Arguments = Updates.SetupPortable + " /DIR=" + quote + RootPath + quote;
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

        private void UpdateCheckButton_Click(object sender, RoutedEventArgs e)
        {
            // Starts a fresh check. SearchComplette ends the indeterminate bar and re-enables the
            // button.
            Updates.MainVersionNowCheck();
            UpdateProgressBar.Visibility = System.Windows.Visibility.Visible;
            UpdateProgressBar.IsIndeterminate = true;
            label2.Content = "Frissítés keresése...";
            UpdateCheckButton.IsEnabled = false;
        }

        private void okButton_Click(object sender, RoutedEventArgs e)
        {
            // Without this, an unvisited codec tab would still hold XAML defaults, and the writes
            // below would overwrite the saved codec settings with them.
            if (!CodecsLoaded)
            {
                CodecsPageLoad();
            }
            ini.IniWriteValue("Settings", "FileOverWrite", FileExtCB.SelectedIndex.ToString());
            ini.IniWriteValue("Updates", "UpdateInterval", UpdateTimeCb.SelectedIndex.ToString());
            ini.IniWriteValue("Updates", "UpdateNotify", UpdateNotifyCb.SelectedIndex.ToString());
            Thread.Sleep(10);

            if (HWCheckBox.IsChecked == true)
            {
                ini.IniWriteValue("Settings", "HardwareAcc", "true");
            }
            else
            {
                ini.IniWriteValue("Settings", "HardwareAcc", "false");
            }


            if (opencl264Cb.IsChecked == true)
            {
                ini.IniWriteValue("HWAcc", "Openclx264", "true");
            }
            else
            {
                ini.IniWriteValue("HWAcc", "Openclx264", "false");
            }

            if (opencl265Cb.IsChecked == true)
            {
                ini.IniWriteValue("HWAcc", "Openclx265", "true");
            }
            else
            {
                ini.IniWriteValue("HWAcc", "Openclx265", "false");
            }

            // Writes HWInterlacedDV from the radio buttons. The block further down writes the same
            // key again together with InterlaceType.
            if (ScanTypeRb0.IsChecked == true)
            {
                ini.IniWriteValue("HWAcc", "HWInterlacedDV", "false");
            }
            if (ScanTypeRb1.IsChecked == true)
            {
                ini.IniWriteValue("HWAcc", "HWInterlacedDV", "auto");
            }
            if (ScanTypeRb2.IsChecked == true)
            {
                ini.IniWriteValue("HWAcc", "HWInterlacedDV", "true");
            }

            // threadsCb holds ComboBoxItems, so Text is the shown number, such as "4". Nothing is
            // written when no item is selected.
            if (threadsCb.SelectedItem != null)
            {
                ini.IniWriteValue("Settings", "Threads", threadsCb.Text);
            }



            if (UseCabac.IsChecked == true)
            {
                ini.IniWriteValue("Settings", "x264Cabac", "true");
            }
            else
            {
                ini.IniWriteValue("Settings", "x264Cabac", "false");
            }

            if (LastPresetCb.IsChecked == true)
            {
                ini.IniWriteValue("Settings", "LastPreset", "true");
            }
            else
            {
                ini.IniWriteValue("Settings", "LastPreset", "false");
            }

            if (MaxProcessCb.SelectedItem != null)
            {
                ini.IniWriteValue("Settings", "MaxProcess", MaxProcessCb.Text);
            }
            Thread.Sleep(10);

            if (HidecmdCb.IsChecked == true)
            {
                ini.IniWriteValue("Settings", "HideCMD", "true");
            }
            else
            {
                ini.IniWriteValue("Settings", "HideCMD", "false");
            }


            if (TaskbarControlCb.IsChecked == true)
            {
                ini.IniWriteValue("Settings", "TaskbarControl", "enabled");
            }
            else
            {
                ini.IniWriteValue("Settings", "TaskbarControl", "disabled");
            }

            Thread.Sleep(10);

            if (DebugCb.IsChecked == true)
            {
                ini.IniWriteValue("Settings", "Debug", "true");
            }
            else
            {
                ini.IniWriteValue("Settings", "Debug", "false");
            }

            if (SleepCb.IsChecked == true)
            {
                ini.IniWriteValue("Settings", "EnableSleep", "true");
            }
            else
            {
                ini.IniWriteValue("Settings", "EnableSleep", "false");
            }

            if (RecentCb.IsChecked == true)
            {
                ini.IniWriteValue("Settings", "Recent", "true");
            }
            else
            {
                ini.IniWriteValue("Settings", "Recent", "false");
            }

            if (EmptyListCb.IsChecked == true)
            {
                ini.IniWriteValue("Settings", "EmptyListStopButton", "true");
            }
            else
            {
                ini.IniWriteValue("Settings", "EmptyListStopButton", "false");
            }

            if (TraybarCb.IsChecked == true)
            {
                ini.IniWriteValue("Settings", "SMTaskbar", "true");
            }
            else
            {
                ini.IniWriteValue("Settings", "SMTaskbar", "false");
            }
            if (LogScrollCb.IsChecked == true)
            {
                ini.IniWriteValue("Settings", "LogScroll", "true");
            }
            else
            {
                ini.IniWriteValue("Settings", "LogScroll", "false");
            }

            if (AutoUpdCb.IsChecked == true)
            {
                ini.IniWriteValue("Updates", "AutoUpdate", "true");
            }
            else
            {
                ini.IniWriteValue("Updates", "AutoUpdate", "false");
            }






            // These flags go only to SettingsPreload's memory, not to the ini. The (bool) cast
            // throws if a checkbox is in the indeterminate null state.
            SettingsPreload.dxva2Set = (bool)dxva2Cb.IsChecked;

            SettingsPreload.qsvSet = (bool)qsvCb.IsChecked;

            SettingsPreload.cudaSet = (bool)cudaCb.IsChecked;

            SettingsPreload.nvencSet = (bool)nvencCb.IsChecked;

            SettingsPreload.amdvceSet = (bool)AmdAppCb.IsChecked;






            // Radio 0, 1 or 2 maps to InterlaceType "0", "1" or "2" and to HWInterlacedDV "false",
            // "auto" or "true".
            if (ScanTypeRb0.IsChecked == true)
            {
                ini.IniWriteValue("HWAcc", "InterlaceType", "0");
                ini.IniWriteValue("HWAcc", "HWInterlacedDV", "false");
            }
            if (ScanTypeRb1.IsChecked == true)
            {
                ini.IniWriteValue("HWAcc", "InterlaceType", "1");
                ini.IniWriteValue("HWAcc", "HWInterlacedDV", "auto");
            }
            if (ScanTypeRb2.IsChecked == true)
            {
                ini.IniWriteValue("HWAcc", "HWInterlacedDV", "true");
                ini.IniWriteValue("HWAcc", "InterlaceType", "2");
                // Order is 0 when both order buttons are disabled, and 1 or 2 for the checked
                // enabled one. If they are enabled but neither is checked, the stored value is
                // left unchanged.
                if (!interlaceOrderTop.IsEnabled && !interlaceOrderBottom.IsEnabled)
                    ini.IniWriteValue("HWAcc", "InterlaceOrder", "0");
                if (interlaceOrderTop.IsEnabled && interlaceOrderTop.IsChecked == true)
                    ini.IniWriteValue("HWAcc", "InterlaceOrder", "1");
                if (interlaceOrderBottom.IsEnabled && interlaceOrderBottom.IsChecked == true)
                    ini.IniWriteValue("HWAcc", "InterlaceOrder", "2");


                // Writes 0 when InterlaceMethod1 is disabled. ScanTypeRadioButton_Checked enables
                // and disables both method buttons together.
                if (!InterlaceMethod1.IsEnabled && !InterlaceMethod1.IsEnabled)
                    ini.IniWriteValue("HWAcc", "InterlaceMethod", "0");
                if (InterlaceMethod1.IsEnabled && InterlaceMethod1.IsChecked == true)
                    ini.IniWriteValue("HWAcc", "InterlaceMethod", "1");
                if (InterlaceMethod2.IsEnabled && InterlaceMethod2.IsChecked == true)
                    ini.IniWriteValue("HWAcc", "InterlaceMethod", "2");
            }

            if (BlurCb.IsChecked == true)
            {
                ini.IniWriteValue("Settings", "Blur", "1");
            }
            else
            {
                ini.IniWriteValue("Settings", "Blur", "0");
            }

            // Updates the in-memory youtube-dl path and stores it relative to RootPath, restoring
            // the folder prefix removed in the constructor.
            PelmeLix.Youtube.YoutubePath = RootPath + "\\Codecs\\Youtube\\" + DownloaderProgramCb.Text;
            ini.IniWriteValue("Path", "Youtube-dl", "Codecs\\Youtube\\" + DownloaderProgramCb.Text);

            this.Close();
        }





        private void SeCombobox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            ComboBox combo = (ComboBox)sender;

            // Focus() moves keyboard focus to the combo and returns false when the control can't
            // take focus. In that case the handler stops without touching the remove button.
            if (!combo.Focus())
            {
                return;
            }

            string s = SeCombobox.SelectedItem as string;

            if (s != null)
            {
                // Finds each PresetList whose PresetName text equals the selection. An "Original"
                // attribute disables removal, "Custom" enables it, and any other value leaves the
                // button as it was.
                IEnumerable<XElement> selectedPresets = from xle1 in presetsDoc.Root.Descendants("PresetList") where xle1.Element("PresetName").Value == s select xle1;


                foreach (XElement xele2 in selectedPresets)
                {
                    if (xele2.Element("PresetName").FirstAttribute.Value == "Original")
                    {
                        CusRemButton.IsEnabled = false;
                    }
                    else if (xele2.Element("PresetName").FirstAttribute.Value == "Custom")
                    {
                        CusRemButton.IsEnabled = true;
                    }
                }


            }
        }

        private void CusRemButton_Click(object sender, RoutedEventArgs e)
        {
            // Removes every PresetList whose PresetName matches, so duplicates go together. The
            // string cast gives null for a missing PresetName, and such nodes don't match.
            presetsDoc.Descendants("PresetList").
                Where(node => (string)node.Element("PresetName") == SeCombobox.Text)
                .Remove();
            presetsDoc.Save(RootPath + "\\Configs\\presets.xml");
            // Rebuilds the list from the saved document. The button is disabled afterwards even if
            // custom presets remain, until a selection re-enables it.
            SeCombobox.Items.Clear();
            presetsloading();
            CusRemButton.IsEnabled = false;
        }




        /// <summary>
        /// Marks a required field: empty text gets a salmon background and its warning icon, and
        /// filled text gets a white background with the icon hidden. The other CtextBox handlers
        /// repeat this for their own box and icon.
        /// </summary>
        private void CtextBox1_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (CtextBox1.Text != "")
            {
                CtextBox1.Background = Brushes.White;
                CpictureBox1.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                CtextBox1.Background = Brushes.LightSalmon;
                CpictureBox1.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void CtextBox2_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (CtextBox2.Text != "")
            {
                CtextBox2.Background = Brushes.White;
                CpictureBox2.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                CtextBox2.Background = Brushes.LightSalmon;
                CpictureBox2.Visibility = System.Windows.Visibility.Visible;
            }
        }

        /// <summary>
        /// CharacterCasing affects only typed input. Once CtextBox4 holds text, it is overwritten
        /// with "." and CtextBox3's text, so "MKV" gives ".MKV". While CtextBox4 is empty, it is
        /// only flagged.
        /// </summary>
        private void CtextBox3_TextChanged(object sender, TextChangedEventArgs e)
        {
            CtextBox3.CharacterCasing = CharacterCasing.Upper;

            if (CtextBox4.Text != "")
            {
                CtextBox4.Background = Brushes.White;
                CpictureBox5.Visibility = System.Windows.Visibility.Hidden;

                CtextBox4.CharacterCasing = CharacterCasing.Lower;
                // Setting Text here raises CtextBox4_TextChanged, which repeats the
                // white-background check.
                CtextBox4.Text = "." + CtextBox3.Text;
            }
            else
            {
                CtextBox4.Background = Brushes.LightSalmon;
                CpictureBox5.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void CtextBox4_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (CtextBox4.Text != "")
            {
                CtextBox4.Background = Brushes.White;
                CpictureBox5.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                CtextBox4.Background = Brushes.LightSalmon;
                CpictureBox5.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void CtextBox5_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (CtextBox5.Text != "")
            {
                CtextBox5.Background = Brushes.White;
                CpictureBox3.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                CtextBox5.Background = Brushes.LightSalmon;
                CpictureBox3.Visibility = System.Windows.Visibility.Visible;
            }
        }

        private void CtextBox6_TextChanged(object sender, TextChangedEventArgs e)
        {
            if (CtextBox6.Text != "")
            {
                CtextBox6.Background = Brushes.White;
                CpictureBox4.Visibility = System.Windows.Visibility.Hidden;
            }
            else
            {
                CtextBox6.Background = Brushes.LightSalmon;
                CpictureBox4.Visibility = System.Windows.Visibility.Visible;
            }
        }
        /// <summary>
        /// First click enters new-codec mode: clears the name fields, flags them and relabels the
        /// button as cancel. Second click leaves the mode and empties VcCombobox's item list.
        /// </summary>
        private void VnewButton_Click(object sender, RoutedEventArgs e)
        {
            if (!newvcodecs)
            {
                newvcodecs = true;
                CtextBox1.Text = "";
                CtextBox1.Background = Brushes.LightSalmon;
                CtextBox2.Text = "";
                CtextBox2.Background = Brushes.LightSalmon;
                VcCombobox.Text = "";
                VnewButton.Content = "Mégsem";
            }
            else
            {
                newvcodecs = false;
                VnewButton.Content = "Új Kodek";
                VcCombobox.Items.Clear();
            }

        }

        private void VsaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (CtextBox1.Text != "")
            {
                // With a name entered, saving while in new-codec mode just leaves that mode.
                // VnewButton keeps its caption.
                if (newvcodecs == true)
                {
                    newvcodecs = false;
                }
                else
                {
                    string s = VcCombobox.SelectedItem as string;
                    if (s != null)
                    {
                    }
                }

            }

        }




        private void AsaveButton_Click(object sender, RoutedEventArgs e)
        {
            if (CtextBox5.Text != "")
            {
                if (newacodecs == true)
                {
                }
                else
                {
                    string s = AcCombobox.SelectedItem as string;
                    if (s != null)
                    {
                    }
                }

            }
        }

        /// <summary>
        /// Audio counterpart of VnewButton_Click, acting on CtextBox5, CtextBox6 and AcCombobox.
        /// </summary>
        private void AnewButton_Click(object sender, RoutedEventArgs e)
        {
            if (!newacodecs)
            {
                newacodecs = true;
                CtextBox5.Text = "";
                CtextBox5.Background = Brushes.LightSalmon;
                CtextBox6.Text = "";
                CtextBox6.Background = Brushes.LightSalmon;
                AcCombobox.Text = "";
                AnewButton.Content = "Mégsem";
            }
            else
            {
                newacodecs = false;
                AnewButton.Content = "Új Kodek";
                AcCombobox.Items.Clear();
            }
        }





        /// <summary>
        /// Takes DragCompletedEventArgs, so the label follows the slider when a thumb drag ends. A
        /// value of 17 shows the "Nincs" text, and any other value shows its number, such as "23".
        /// </summary>
        private void trackBar1_ValueChanged(object sender, DragCompletedEventArgs e)
        {
            if (trackBar1.Value == 17)
            {
                CodCRFLb.Content = "Nincs";
            }
            else
            {
                CodCRFLb.Content = trackBar1.Value.ToString();
            }
        }

        /// <summary>
        /// Writes the profile to the ini immediately, not at OK. Choosing "none" also sets the
        /// level combo's text to "none". SelectedItem must be non-null here.
        /// </summary>
        private void x264ProfileCb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (x264ProfileCb.SelectedItem.ToString() != "none")
            {
                ini.IniWriteValue("x264_x265", "x264Profile", x264ProfileCb.SelectedValue.ToString());
            }
            else
            {
                ini.IniWriteValue("x264_x265", "x264Profile", "none");
                x264ProfileLevelCb.Text = "none";
            }
        }

        /// <summary>
        /// A level is written only while both level and profile are other than "none". Choosing
        /// "none" writes "none", and a real level with profile "none" writes nothing.
        /// </summary>
        private void x264ProfileLevelCb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (x264ProfileLevelCb.SelectedItem.ToString() != "none" && x264ProfileCb.SelectedValue.ToString() != "none")
            {
                ini.IniWriteValue("x264_x265", "x264ProfileLevel", x264ProfileLevelCb.SelectedValue.ToString());
            }
            if (x264ProfileLevelCb.SelectedItem.ToString() == "none")
            {
                ini.IniWriteValue("x264_x265", "x264ProfileLevel", "none");
            }
        }

        private void h264PresetsCb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Preset selection is saved immediately, with "none" written literally, as for the
            // profile level.
            if (h264PresetsCb.SelectedItem.ToString() != "none" && h264PresetsCb.SelectedValue.ToString() != "none")
            {
                ini.IniWriteValue("x264_x265", "x264Presets", h264PresetsCb.SelectedValue.ToString());
            }
            if (h264PresetsCb.SelectedItem.ToString() == "none")
            {
                ini.IniWriteValue("x264_x265", "x264Presets", "none");
            }
        }

        private void CodecsPageLoad()
        {

            tuneCb.Text = ini.IniReadValue("Settings", "Tuning");

            if (ini.IniReadValue("Settings", "HardwareAcc") == "true")
            {
                HWCheckBox.IsChecked = true;
            }
            else
            {
                HWCheckBox.IsChecked = false;
            }

            if (ini.IniReadValue("HWAcc", "Openclx264") == "true")
            {
                opencl264Cb.IsChecked = true;
            }
            else
            {
                opencl264Cb.IsChecked = false;
            }

            if (ini.IniReadValue("HWAcc", "Openclx265") == "true")
            {
                opencl265Cb.IsChecked = true;
            }
            else
            {
                opencl265Cb.IsChecked = false;
            }


            // HWInterlacedDV sets the radios first. The InterlaceType checks below run afterwards
            // and win, so "true" with InterlaceType "1" ends with ScanTypeRb1 checked.
            if (ini.IniReadValue("HWAcc", "HWInterlacedDV") == "false")
            {
                ScanTypeRb0.IsChecked = true;
                ScanTypeRb1.IsChecked = false;
                ScanTypeRb2.IsChecked = false;
            }

            if (ini.IniReadValue("HWAcc", "HWInterlacedDV") == "auto")
            {
                ScanTypeRb0.IsChecked = false;
                ScanTypeRb1.IsChecked = true;
                ScanTypeRb2.IsChecked = false;
            }

            if (ini.IniReadValue("HWAcc", "HWInterlacedDV") == "true")
            {
                ScanTypeRb0.IsChecked = false;
                ScanTypeRb1.IsChecked = false;
                ScanTypeRb2.IsChecked = true;
            }


            if (ini.IniReadValue("HWAcc", "InterlaceType") == "0")
            {
                ScanTypeRb0.IsChecked = true;
                ScanTypeRb1.IsChecked = false;
                ScanTypeRb2.IsChecked = false;
                // Progressive and auto types disable and uncheck the field-order and method
                // buttons.
                UncheckInterlaced(false);
            }

            if (ini.IniReadValue("HWAcc", "InterlaceType") == "1")
            {
                ScanTypeRb0.IsChecked = false;
                ScanTypeRb1.IsChecked = true;
                ScanTypeRb2.IsChecked = false;
                UncheckInterlaced(false);
            }

            if (ini.IniReadValue("HWAcc", "InterlaceType") == "2")
            {
                ScanTypeRb0.IsChecked = false;
                ScanTypeRb1.IsChecked = false;
                ScanTypeRb2.IsChecked = true;

                // Stored order and method values 1 or 2 enable both buttons of their pair and
                // check the matching one. 0 only unchecks them.
                if (ini.IniReadValue("HWAcc", "InterlaceOrder") == "0")
                {
                    interlaceOrderTop.IsChecked = false;
                    interlaceOrderBottom.IsChecked = false;
                }

                if (ini.IniReadValue("HWAcc", "InterlaceOrder") == "1")
                {
                    interlaceOrderTop.IsEnabled = true;
                    interlaceOrderBottom.IsEnabled = true;

                    interlaceOrderTop.IsChecked = true;
                    interlaceOrderBottom.IsChecked = false;
                }

                if (ini.IniReadValue("HWAcc", "InterlaceOrder") == "2")
                {
                    interlaceOrderTop.IsEnabled = true;
                    interlaceOrderBottom.IsEnabled = true;

                    interlaceOrderTop.IsChecked = false;
                    interlaceOrderBottom.IsChecked = true;
                }

                if (ini.IniReadValue("HWAcc", "InterlaceMethod") == "0")
                {
                    InterlaceMethod1.IsChecked = false;
                    InterlaceMethod2.IsChecked = false;
                }

                if (ini.IniReadValue("HWAcc", "InterlaceMethod") == "1")
                {
                    InterlaceMethod1.IsEnabled = true;
                    InterlaceMethod2.IsEnabled = true;

                    InterlaceMethod1.IsChecked = true;
                    InterlaceMethod2.IsChecked = false;
                }

                if (ini.IniReadValue("HWAcc", "InterlaceMethod") == "2")
                {
                    InterlaceMethod1.IsEnabled = true;
                    InterlaceMethod2.IsEnabled = true;

                    InterlaceMethod1.IsChecked = false;
                    InterlaceMethod2.IsChecked = true;
                }
            }





            if (ini.IniReadValue("Settings", "x264Cabac") == "true")
            {
                UseCabac.IsChecked = true;
            }
            else
            {
                UseCabac.IsChecked = false;
            }

            // Adds items 0 through ProcessorCount, so 8 cores give nine entries, and the last one
            // stays selected. The stored Threads text then replaces that choice when it matches an
            // item.
            for (int i = 0; i < System.Environment.ProcessorCount + 1; i++)
            {
                ComboBoxItem theNewItem = new ComboBoxItem();
                theNewItem.Content = i;
                threadsCb.Items.Add(theNewItem);
                threadsCb.SelectedIndex = i;
            }

            threadsCb.Text = ini.IniReadValue("Settings", "Threads");
            x264ProfileCb.Text = ini.IniReadValue("x264_x265", "x264Profile");
            x264ProfileLevelCb.Text = ini.IniReadValue("x264_x265", "x264ProfileLevel");

            CodCRFLb.Content = ini.IniReadValue("x264_x265", "x264crf");
            // The label shows the stored text as is. The slider moves only for numeric values, and
            // text other than "Nincs", "none" or empty makes int.Parse throw.
            if (ini.IniReadValue("x264_x265", "x264crf") != "Nincs" && ini.IniReadValue("x264_x265", "x264crf") != "" && ini.IniReadValue("x264_x265", "x264crf") != "none")
            {
                trackBar1.Value = int.Parse(ini.IniReadValue("x264_x265", "x264crf"));
            }

            h264PresetsCb.Text = ini.IniReadValue("x264_x265", "x264Presets");


            // An unavailable accelerator is unchecked and disabled. An available one takes its
            // remembered *Set flag, except dxva2Cb, which is only ever checked here, never
            // unchecked.
            if (SettingsPreload.dxva2 == true)
            {
                if (SettingsPreload.dxva2Set == true)
                {
                    dxva2Cb.IsChecked = true;
                }
            }
            else if (SettingsPreload.dxva2 == false)
            {
                dxva2Cb.IsChecked = false;
                dxva2Cb.IsEnabled = false;
            }

            if (SettingsPreload.qsv == true)
            {
                qsvCb.IsChecked = SettingsPreload.qsvSet;
            }
            else if (SettingsPreload.qsv == false)
            {
                qsvCb.IsChecked = false;
                qsvCb.IsEnabled = false;
            }

            if (SettingsPreload.cuda == true)
            {
                cudaCb.IsChecked = SettingsPreload.cudaSet;
            }
            else if (SettingsPreload.cuda == false)
            {
                cudaCb.IsChecked = false;
                cudaCb.IsEnabled = false;
            }
            if (SettingsPreload.nvenc == true)
            {
                nvencCb.IsChecked = SettingsPreload.nvencSet;
            }
            else if (SettingsPreload.nvenc == false)
            {
                nvencCb.IsChecked = false;
                nvencCb.IsEnabled = false;
            }

            if (SettingsPreload.amdvce == true)
            {
                AmdAppCb.IsChecked = SettingsPreload.amdvceSet;
            }
            else if (SettingsPreload.amdvce == false)
            {
                AmdAppCb.IsChecked = false;
                AmdAppCb.IsEnabled = false;
            }


            MaxProcessCb.Text = ini.IniReadValue("Settings", "MaxProcess");
        }

        /// <summary>
        /// Sets enabled and checked to the same value on all four interlace buttons. This class
        /// only calls it with false.
        /// </summary>
        public void UncheckInterlaced(bool value)
        {
            interlaceOrderTop.IsEnabled = value;
            interlaceOrderBottom.IsEnabled = value;
            interlaceOrderTop.IsChecked = value;
            interlaceOrderBottom.IsChecked = value;
            InterlaceMethod1.IsEnabled = value;
            InterlaceMethod2.IsEnabled = value;
            InterlaceMethod1.IsChecked = value;
            InterlaceMethod2.IsChecked = value;
        }

        /// <summary>
        /// FileInfo.Length throws when the file is missing. An empty file leaves the box's previous
        /// content. Otherwise the RTF replaces the whole document.
        /// </summary>
        public void HistoryRTFText(string text)
        {
            if (new FileInfo(text).Length > 0)
            {
                TextRange textRange = new TextRange(HistoryRtb.Document.ContentStart, HistoryRtb.Document.ContentEnd);
                FileStream fileStream = new FileStream(text, FileMode.OpenOrCreate);
                textRange.Load(fileStream, System.Windows.DataFormats.Rtf);
                fileStream.Close();
            }
        }

        public void AboutRTFText(string text)
        {
            if (new FileInfo(text).Length > 0)
            {
                TextRange textRange = new TextRange(AboutRtb.Document.ContentStart, AboutRtb.Document.ContentEnd);
                FileStream fileStream = new FileStream(text, FileMode.OpenOrCreate);
                textRange.Load(fileStream, System.Windows.DataFormats.Rtf);
                fileStream.Close();
            }
        }

        /// <summary>
        /// Same pattern as HistoryRTFText, but the file is read as plain text into DownLinks.
        /// </summary>
        public void DownLinkRTFText(string text)
        {
            if (new FileInfo(text).Length > 0)
            {
                TextRange textRange = new TextRange(DownLinks.Document.ContentStart, DownLinks.Document.ContentEnd);
                FileStream fileStream = new FileStream(text, FileMode.OpenOrCreate);
                textRange.Load(fileStream, System.Windows.DataFormats.Text);
                fileStream.Close();
            }
        }

        private void MainPageLoad()
        {
            // On Windows versions below 6, the taskbar option is disabled and "disabled" is
            // stored. The later read therefore leaves the box unchecked.
            if (Environment.OSVersion.Version.Major < 6)
            {
                TaskbarControlCb.IsEnabled = false;
                ini.IniWriteValue("Settings", "TaskbarControl", "disabled");
                if (Environment.OSVersion.Version.Minor < 1)
                {
                    ini.IniWriteValue("Settings", "TaskbarControl", "disabled");
                    TaskbarControlCb.IsEnabled = false;
                }
            }

            if (ini.IniReadValue("Settings", "LastPreset") == "true")
            {
                LastPresetCb.IsChecked = true;
            }
            else
            {
                LastPresetCb.IsChecked = false;
            }


            if (ini.IniReadValue("Settings", "HideCMD") == "true")
            {
                HidecmdCb.IsChecked = true;
            }
            else
            {
                HidecmdCb.IsChecked = false;
            }

            // Values other than "enabled" or "disabled" leave TaskbarControlCb in its XAML state.
            if (ini.IniReadValue("Settings", "TaskbarControl") == "enabled")
            {
                TaskbarControlCb.IsChecked = true;
            }
            else if (ini.IniReadValue("Settings", "TaskbarControl") == "disabled")
            {
                TaskbarControlCb.IsChecked = false;
            }

            if (ini.IniReadValue("Settings", "Debug") == "true")
            {
                DebugCb.IsChecked = true;
            }
            else
            {
                DebugCb.IsChecked = false;
            }

            if (ini.IniReadValue("Settings", "EnableSleep") == "true")
            {
                SleepCb.IsChecked = true;
            }
            else
            {
                SleepCb.IsChecked = false;
            }

            if (ini.IniReadValue("Settings", "Recent") == "true")
            {
                RecentCb.IsChecked = true;
            }
            else
            {
                RecentCb.IsChecked = false;
            }

            if (ini.IniReadValue("Settings", "EmptyListStopButton") == "true")
            {
                EmptyListCb.IsChecked = true;
            }
            else
            {
                EmptyListCb.IsChecked = false;
            }

            if (ini.IniReadValue("Settings", "SMTaskbar") == "true")
            {
                TraybarCb.IsChecked = true;
            }
            else
            {
                TraybarCb.IsChecked = false;
            }

            if (ini.IniReadValue("Settings", "LogScroll") == "true")
            {
                LogScrollCb.IsChecked = true;
            }
            else
            {
                LogScrollCb.IsChecked = false;
            }

            if (ini.IniReadValue("Settings", "FileOverWrite") != "")
            {
                // Index into FileExtCB. A non-numeric stored value makes int.Parse throw, and an
                // empty one keeps the XAML selection.
                FileExtCB.SelectedIndex = int.Parse(ini.IniReadValue("Settings", "FileOverWrite"));

            }

            if (ini.IniReadValue("Settings", "Blur") == "1")
            {
                BlurCb.IsChecked = true;
            }
            else
            {
                BlurCb.IsChecked = false;
            }





        }

        private void SettingsHelp_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Opens the program's website in the default browser.
            Process.Start("http://www.encoder-site.example/");
        }

        private void menu7_Click(object sender, RoutedEventArgs e)
        {
            tabControl1.SelectedIndex = 6;
            ToggleUncheck();
            Toggle7.IsChecked = true;
        }

        private void FFMpegURL_Click(object sender, RoutedEventArgs e)
        {
            // The FFmpeg, MediaInfo, youtube-dl and K-Lite link handlers open URLs from the ini's
            // Links section. An empty value makes Process.Start throw.
            Process.Start(ini.IniReadValue("Links", "FFMpeg"));
        }

        private void MediaInfoURL_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(ini.IniReadValue("Links", "MediaInfo"));
        }

        private void YoutubeDLURL_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(ini.IniReadValue("Links", "Youtube-dl"));
        }

        private void ClearRecently_Click(object sender, RoutedEventArgs e)
        {
            // FileMode.Truncate needs an existing file, hence the check. Truncation alone empties
            // the history, and the empty Write adds nothing.
            if (File.Exists(RootPath + "\\Configs\\FileHistory.txt"))
            {
                var path = RootPath + "\\Configs\\FileHistory.txt";
                using (FileStream stream = new FileStream(path, FileMode.Truncate))
                {
                    using (StreamWriter Writer = new StreamWriter(stream))
                    {
                        Writer.Write("");
                    }
                }
                ClearRecent();
            }
        }

        private void RestoreDefault_Click(object sender, RoutedEventArgs e)
        {
            // The destination is the relative name Settings.ini, resolved against the current
            // directory. It matches the ini field's file only when the current directory is
            // RootPath.
            File.Copy(RootPath + "\\Configs\\Settings.default", "Settings.ini", true);
            if (File.Exists(RootPath + "\\Configs\\FileHistory.txt"))
            {
                var path = RootPath + "\\Configs\\FileHistory.txt";
                using (FileStream stream = new FileStream(path, FileMode.Truncate))
                {
                    using (StreamWriter Writer = new StreamWriter(stream))
                    {
                        Writer.Write("");
                    }
                }
                ClearRecent();
            }
            // Appends one empty CustomSettings element under the FFMpegPresets root on every call.
            // The root must have that name, or Element returns null and Add throws.
            XDocument xFFmpegPresets = XDocument.Load(RootPath + "\\Configs\\lastpreset.xml");

            XElement xNode = new XElement("CustomSettings");

            xFFmpegPresets.Element("FFMpegPresets").Add(xNode);
            xFFmpegPresets.Save(RootPath + "\\Configs\\lastpreset.xml");
        }

        private void KliteURL_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(ini.IniReadValue("Links", "K-liteCodec"));
        }




        private void ScanTypeRadioButton_Checked(object sender, RoutedEventArgs e)
        {
            // The null checks matter because Checked can fire during InitializeComponent, before
            // the later radio buttons are assigned. Only the interlaced choice enables the order
            // and method buttons, and their checked state is left as is.
            if (ScanTypeRb0 != null && ScanTypeRb1 != null && ScanTypeRb2 != null)
                if (ScanTypeRb2.IsChecked == true)
                {
                    interlaceOrderTop.IsEnabled = true;
                    interlaceOrderBottom.IsEnabled = true;
                    InterlaceMethod1.IsEnabled = true;
                    InterlaceMethod2.IsEnabled = true;
                }
                else
                {
                    interlaceOrderTop.IsEnabled = false;
                    interlaceOrderBottom.IsEnabled = false;
                    InterlaceMethod1.IsEnabled = false;
                    InterlaceMethod2.IsEnabled = false;
                }
        }

        /// <summary>
        /// The four click handlers keep each pair, top/bottom and method 1/method 2, mutually
        /// exclusive by unchecking the partner.
        /// </summary>
        private void interlaceOrderBottom_Click(object sender, RoutedEventArgs e)
        {
            interlaceOrderTop.IsChecked = false;
        }

        private void interlaceOrderTop_Click(object sender, RoutedEventArgs e)
        {
            interlaceOrderBottom.IsChecked = false;
        }

        private void InterlaceMethod1_Click(object sender, RoutedEventArgs e)
        {
            InterlaceMethod2.IsChecked = false;
        }

        private void InterlaceMethod2_Click(object sender, RoutedEventArgs e)
        {
            InterlaceMethod1.IsChecked = false;
        }

        private void FFMpegDown_Click(object sender, RoutedEventArgs e)
        {
            // Each click adds another Tick and ffDownloadEnd handler. Setting IsEnabled already
            // starts the timer before the Tick handler and interval are set.
            Updates.FFMpegAddonDownload();
            timer.IsEnabled = true;
            timer.Tick += new EventHandler(timer_Tick);
            timer.Interval = new TimeSpan(0, 0, 0, 0, 200);
            timer.Start();
            Updates.ffDownloadEnd += new EventHandler(ffDownloadEnd);
        }

        private void MediaInfoDown_Click(object sender, RoutedEventArgs e)
        {
            Updates.MediaInfoAddonDownload();
            timer2.IsEnabled = true;
            timer2.Tick += new EventHandler(timer2_Tick);
            timer2.Interval = new TimeSpan(0, 0, 0, 0, 200);
            timer2.Start();
            Updates.mediainfoDownloadEnd += new EventHandler(mediainfoDownloadEnd);
        }

        private void YoutubeDLDown_Click(object sender, RoutedEventArgs e)
        {
            // Unlike the FFmpeg and MediaInfo downloads, no timer polls progress here. Only the
            // end event refreshes the version and side colour.
            Updates.YoutubeAddonDownload();
            Updates.YTDownloadEnd += new EventHandler(YTDownloadEnd);
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            FFDownProgressbar.Value = Updates.ffDownProgressValue;
        }

        private void timer2_Tick(object sender, EventArgs e)
        {
            MediaInfoDownProgressBar.Value = Updates.mediainfoDownProgressValue;
        }

        /// <summary>
        /// Stops polling and reruns the version check. It then waits 200 ms on the raising thread
        /// before applying side code 1 and refreshing the label. Code 3 replaces code 1 when the
        /// addon update failed.
        /// </summary>
        private void ffDownloadEnd(object s, EventArgs e)
        {
            timer.Stop();
            Updates.VersionCheck();
            System.Threading.Thread.Sleep(200);
            Updates.AddonsSideColors(1, FFSide);
            this.Dispatcher.Invoke((Action)(() =>
            {
                FFMpegVer.Content = Updates.FFMpegVersions;
            }));
            if (Updates.FFAddonsUpdateError)
            {
                Updates.AddonsSideColors(3, FFSide);
            }
        }

        /// <summary>
        /// Same completion sequence as ffDownloadEnd, applied to MedSide and the MediaInfo version
        /// label.
        /// </summary>
        private void mediainfoDownloadEnd(object s, EventArgs e)
        {
            timer2.Stop();
            Updates.VersionCheck();
            System.Threading.Thread.Sleep(200);
            Updates.AddonsSideColors(1, MedSide);
            this.Dispatcher.Invoke((Action)(() =>
            {
                mediaInfoDLLVer.Content = Updates.MediaInfoVersions;
            }));
            if (Updates.MEDAddonsUpdateError)
            {
                Updates.AddonsSideColors(3, MedSide);
            }
        }

        /// <summary>
        /// Same sequence as the other end handlers, except the label is refreshed before side code
        /// 1 is applied.
        /// </summary>
        private void YTDownloadEnd(object s, EventArgs e)
        {
            Updates.VersionCheck();
            System.Threading.Thread.Sleep(200);
            this.Dispatcher.Invoke((Action)(() =>
            {
                youtubeDLVer.Content = Updates.YoutubeVersions;
            }));
            Updates.AddonsSideColors(1, YTSide);
            if (Updates.YoutubeAddonsUpdateError)
            {
                Updates.AddonsSideColors(3, YTSide);
            }
        }




        /// <summary>
        /// Handles Updates.SearchEnd2. Each addon gets side code 2 when an update is available and
        /// 1 otherwise. Example: FFmpeg and youtube-dl available gives a count of 2, a visible
        /// badge and the text "2".
        /// </summary>
        private void SearchComplette2(object s, EventArgs e)
        {

            int addonUpdCount = 0;

            if (Updates.FFUpdateAvailable)
            {
                Updates.AddonsSideColors(2, FFSide);
                PluginCountBg.Visibility = Visibility.Visible;
                addonUpdCount++;
            }
            else
            {
                Updates.AddonsSideColors(1, FFSide);
            }

            if (Updates.MediaInfoAvailable)
            {
                Updates.AddonsSideColors(2, MedSide);
                PluginCountBg.Visibility = Visibility.Visible;
                addonUpdCount++;
            }
            else
            {
                Updates.AddonsSideColors(1, MedSide);
            }

            if (Updates.YoutubeAvailable)
            {
                Updates.AddonsSideColors(2, YTSide);
                PluginCountBg.Visibility = Visibility.Visible;
                addonUpdCount++;
            }
            else
            {
                Updates.AddonsSideColors(1, YTSide);
            }


            // A general addon error overrides all three sides with code 3, after the per-addon
            // codes are set.
            if (Updates.AddonsUpdateError)
            {
                Updates.AddonsSideColors(3, MedSide);
                Updates.AddonsSideColors(3, FFSide);
                Updates.AddonsSideColors(3, YTSide);
            }

            if (addonUpdCount > 0)
            {
                PluginCounter.Content = addonUpdCount.ToString();
            }
        }

        private void DownLinks_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Any edit enables saving. The button stays enabled after a save.
            SaveDWNListButton.IsEnabled = true;
        }

        private void SaveDWNListButton_Click(object sender, RoutedEventArgs e)
        {
            TextRange textRange = new TextRange(DownLinks.Document.ContentStart, DownLinks.Document.ContentEnd);
            // FileMode.Create overwrites videoURL.txt, and the rich text box content is saved as
            // plain text.
            FileStream fileStream = new FileStream(RootPath + "\\Configs\\videoURL.txt", FileMode.Create);
            textRange.Save(fileStream, System.Windows.DataFormats.Text);
            fileStream.Close();
        }

        private void DownHelplink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new System.Diagnostics.ProcessStartInfo(e.Uri.AbsoluteUri));
            // Setting Handled stops the Hyperlink's own navigation after the shell has opened the
            // absolute URI.
            e.Handled = true;
        }

        private void AboutRtb_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            var run = e.OriginalSource as System.Windows.Documents.Run;
            if (run != null && (run.Text.StartsWith("http://") || run.Text.StartsWith("https://")))
            {
                Process.Start(new Hyperlink { IsEnabled = true, Inlines = { run.Text }, NavigateUri = new Uri(run.Text) }.NavigateUri.ToString());
                e.Handled = true;
            }
        }
    }
}
