/*
 * Handles the list view's join and download actions, the warning panel and the recent-path history
 * kept in Configs\FileHistory.txt under RootPath. URLs enter through the URL button or ribbon
 * items via FirstURLADD, which opens either a single-clip form or a playlist form; playlist picks
 * come back through ListForm_TextAvailable to YoutubeURLAdd, which adds the row, records the URL
 * in the history and, unless a scheduled download or a playlist batch is pending, calls
 * MediaDownload. The FFMPEG and Youtube classes are configured through static members set before
 * an instance call is made. Joining polls FFMPEG's progress dictionaries on a 100 ms timer. Many
 * methods reuse the shared ListviewObject field as a loop cursor, so it is left pointing at
 * whatever row the last loop touched.
 */
#pragma warning disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Diagnostics;
using System.Windows.Threading;
using ViennaConv;
using PelmeLix;
using RensaLix.Control;
using System.Threading;
using System.Xml.Linq;
using System.Windows.Ink;
using System.Windows.Controls.Ribbon;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;
using RensaLix.Forms;
using System.Net.NetworkInformation;

namespace RensaLix
{
    /// <summary>
    /// Interaction logic for MainControl.xaml
    /// </summary>
    public partial class MainControl : System.Windows.Controls.UserControl
    {
        private void RecentItemWrite(string text)
        {
            // recentcheck turns true when text already matches a kept line, and in that case the
            // history file is not rewritten at all.
            bool recentcheck = false;
            var newStudies = new List<string>();
            try
            {
                if (File.Exists(RootPath + "\\Configs\\FileHistory.txt"))
                {
                    newStudies = File.ReadLines(RootPath + "\\Configs\\FileHistory.txt").ToList();

                    // While the list still holds 17 or more lines, each pass drops its first
                    // (oldest) line. With 20 lines, passes i = 0 to 3 each remove one, leaving 16,
                    // so appending a new entry writes 17 lines.
                    for (int i = 0; i < newStudies.Count; i++)
                    {
                        if (!(newStudies.Count < 17))
                        {
                            newStudies.RemoveAt(0);
                        }
                        if (text == newStudies[i])
                        {
                            recentcheck = true;
                        }
                    }
                }

                if (!recentcheck)
                {
                    // An empty text is never stored, though RecentFilesAdding below still runs.
                    if (text != "")
                    {

                        newStudies.Add(text);

                        File.WriteAllLines(RootPath + "\\Configs\\FileHistory.txt", newStudies);
                    }
                }
                RecentFilesAdding();

            }
            catch (Exception ex)
            {
                string docpath =
                     System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal);



                // A report is written only when the ErrorLOGpath folder already exists. The name
                // carries the time to the minute, so two failures in the same minute share one
                // name and WriteAllText replaces the earlier report before the separator line is
                // appended.
                if (Directory.Exists(ErrorLOGpath))
                {
                    string pt = ErrorLOGpath + "\\Error_RensaLix_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm") + ".txt";
                    File.WriteAllText(pt, "Message :" + ex.Message + System.Environment.NewLine + "StackTrace :" + ex.StackTrace + "" + System.Environment.NewLine + "Date :" + DateTime.Now.ToString());
                    string str = "" + System.Environment.NewLine + "-----------------------------------------------------------------------------" + System.Environment.NewLine;
                    File.AppendAllText(pt, str);
                }
                // If the history file is missing at this point, it is created, its handle is
                // released through Dispose, and text is appended as its only content, without a
                // trailing newline.
                if (!File.Exists(RootPath + "\\Configs\\FileHistory.txt"))
                {
                    File.Create(RootPath + "\\Configs\\FileHistory.txt").Dispose();
                    File.AppendAllText(RootPath + "\\Configs\\FileHistory.txt", text);
                    // Ne találta a fájlt ki kell írjuk
                }
            }
        }
        /// <summary>
        /// The history file is rewritten without the lines that equal the given text; every other
        /// entry stays.
        /// </summary>
        private void RecentItemRemove(string text)
        {
            if (File.Exists(RootPath + "\\Configs\\FileHistory.txt"))
            {
                // All lines are read before the StreamWriter opens the same path, because opening
                // it this way truncates the file.
                string[] lines = File.ReadAllLines(RootPath + "\\Configs\\FileHistory.txt");
                StreamWriter sw = new StreamWriter(RootPath + "\\Configs\\FileHistory.txt");
                foreach (string line in lines.Where(l => l != text))
                    sw.WriteLine(line);
                sw.Close();
            }
        }


        private void WarnImage_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The panel toggles between collapsed (height 0) and 48 units high. Each branch
            // installs a fresh ScaleTransform around the image centre, so the flips replace each
            // other rather than accumulate: horizontal when collapsing, vertical when expanding.
            if (WarnDetails.Height > 0)
            {
                WarnDetails.Height = 0;
                DetailsImage.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                ScaleTransform flipTrans = new ScaleTransform();
                flipTrans.ScaleX = -1;
                DetailsImage.RenderTransform = flipTrans;
            }
            else
            {
                WarnDetails.Height = 48;
                DetailsImage.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5);
                ScaleTransform flipTrans = new ScaleTransform();
                flipTrans.ScaleY = -1;
                DetailsImage.RenderTransform = flipTrans;
            }
        }

        private void presetsButton_Click(object sender, RoutedEventArgs e)
        {
            presetButtonChanged = true;


            // This is the button's top-left corner in the host window's coordinates, used to place
            // the presets window next to it.
            Point location =
                    presetsButton.TransformToAncestor(Window.GetWindow(this)).Transform(new Point(0, 0));


            PresetsWindow PresetWin = new PresetsWindow(Window.GetWindow(this), false);
            double winWidth = PresetWin.Width;
            double winHeight = PresetWin.Height;
            // The window's bottom edge sits at the button's top, and its right edge sits 200 units
            // right of the button's left edge. For example, with window Left 100, button X 500 and
            // width 400, Left = 100 + 500 − 400 + 200 = 400.
            PresetWin.Top = Window.GetWindow(this).Top + location.Y - winHeight;
            PresetWin.Left = Window.GetWindow(this).Left + location.X - winWidth + 200;
            // Feliratkozás a szöveghez az esemény figyeléséhez
            PresetWin.TextAvailable += new PresetsWindow.TextAvailableEventHandler(FrmPreset_TextAvailable);
            // The window is shown without blocking. Each click creates a new window with its own
            // subscription, and the chosen preset comes back through FrmPreset_TextAvailable.
            PresetWin.Show();



           
        }

        /// <summary>
        /// A presets Ablak sorátadott presets Neve, Kiterjesztése, Kategóriája, amikor aktiválódik az esemény
        /// </summary>
        private void FrmPreset_TextAvailable(string NAME, string EXT, string CATEGORY)
        {
            presetsText.Content = NAME;
            presetsAdd(EXT, CATEGORY);
        }

        private void X264_X265_Read()
        {
            // A value is copied into the FFMPEG static only when the key is non-empty and not a
            // placeholder. Otherwise the static keeps whatever value it already had.
            if (ini.IniReadValue("x264_x265", "x264Presets") != "" && ini.IniReadValue("x264_x265", "x264Presets") != null)
            {
                FFMPEG.presets = ini.IniReadValue("x264_x265", "x264Presets");
            }
            if (ini.IniReadValue("x264_x265", "x264ProfileLevel") != "" && ini.IniReadValue("x264_x265", "x264ProfileLevel") != "none")
            {
                FFMPEG.x264ProfileLevel = ini.IniReadValue("x264_x265", "x264ProfileLevel");
            }
            // The crf key additionally treats "Nincs" as a placeholder, alongside "none".
            if (ini.IniReadValue("x264_x265", "x264crf") != "" && ini.IniReadValue("x264_x265", "x264crf") != "none" && ini.IniReadValue("x264_x265", "x264crf") != "Nincs")
            {
                FFMPEG.x264crf = ini.IniReadValue("x264_x265", "x264crf");
            }
            if (ini.IniReadValue("x264_x265", "x264Cabac") != "" && ini.IniReadValue("x264_x265", "x264Cabac") != "false")
            {
            }

        }

        private void ARecCodecSel_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        private void ARecBitrateSel_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        private void ListImageThumbnail_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // The click may land on an inner element of the row template, so the visual tree is
            // walked upward until the containing ListViewItem is found.
            DependencyObject dep = (DependencyObject)e.OriginalSource;

            while ((dep != null) && !(dep is ListViewItem))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }

            // A click that reaches no ListViewItem, such as one on empty list space, does nothing.
            if (dep == null)
                return;

            int childNumber = listView1.ItemContainerGenerator.IndexFromContainer(dep);

            ListviewObject = (ListViewItemsData)listView1.Items[childNumber];

            if (ListviewObject != null)
            {
                if (ListviewObject.SourceFilePath.Contains("http://"))
                {
                    // Open with browser
                    Process.Start(ListviewObject.SourceFilePath);
                }
                else if (ListviewObject.SourceFilePath.Contains("https://"))
                {
                    // Open with browser
                    Process.Start(ListviewObject.SourceFilePath);
                }
                else
                {
                    // Open with videoplayer page
                    VideoPlayer newPlayer = new VideoPlayer();
                    newPlayer.FileNameText = ListviewObject.SourceFilePath;
                    // Existing cut points are handed to the player only when at least one cut
                    // label is set.
                    if (ListviewObject.ListEndCutLbl != "" || ListviewObject.ListStartCutLbl != "")
                    {
                        newPlayer.ExistCutTotal = ListviewObject.FullDurationTime;
                        newPlayer.ExistCutStart = ListviewObject.ListStartCutLbl;
                        newPlayer.ExistCutEnd = ListviewObject.ListEndCutLbl;
                    }
                    newPlayer.Show();
                }
            }
        }

        private void VideoJoinBt_Click(object sender, RoutedEventArgs e)
        {
            // With an empty list, the button does nothing.
            if (listView1.Items.Count > 0)
            {
                // Amikor ezt a funkciót választotta itt a list fájlok továbbadása zajlik
                FFMPEG.MediaJoinList = new List<string>(listView1.Items.Count);
                // Állítsa be a fájl méretét a listes elemek mennyiségével
                String[] templist = new String[listView1.Items.Count];
                // A bemeneti fájl kiterjesztésének ellenőrzése
                String inputExt = "";
               
                //Mediainfo library
                MediaInfoLib.MediaInfo MI11 = new MediaInfoLib.MediaInfo();
                bool OnlyAudio = false;

                // Every row is added to MediaJoinList in list order, whether or not its checkbox
                // is set.
                for (int i = 0; i < listView1.Items.Count; i++)
                {
                    ListviewObject = (ListViewItemsData)listView1.Items[i];
                    FFMPEG.MediaJoinList.Add(ListviewObject.SourceFilePath.ToString());
                    templist[i] = ListviewObject.SourceFilePath;
                    // inputExt is overwritten on each pass, so the save dialog's filter follows
                    // the last row's extension.
                    inputExt = System.IO.Path.GetExtension(ListviewObject.SourceFilePath);

                    MI11.Open(System.IO.Path.GetFullPath(ListviewObject.SourceFilePath));
                    String Dur = MI11.Get(MediaInfoLib.StreamKind.General, 0, MedInfoDur);

                    // A file with neither a video bitrate nor a video codec counts as audio-only.
                    // Once any file matches, OnlyAudio stays true for the whole join.
                    if (MI11.Get(MediaInfoLib.StreamKind.Video, 0, MedInfoVBitr) == "" &&
                        MI11.Get(MediaInfoLib.StreamKind.Video, 0, MedInfoVCod) == "")
                    {
                        OnlyAudio = true;
                    }
                }


                // A Következő képernyőn kiválasztott helyre és néven lesz mentve a projekt
                Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
                // Standard fájlnevet és kiterjesztést ad
                dlg.FileName = "";
                // For a last file "clip.mp4", the filter becomes "MP4 Fájl|*.mp4|Minden fájl
                // (*.*)|*.*".
                dlg.Filter = inputExt.TrimStart('.').ToUpper() + " Fájl|*" + inputExt + "|Minden fájl (*.*)|*.*";
                // Mutassa a képernyőn megfelelő válasz esetén kezdődhet a művelet
                if (dlg.ShowDialog() == true)
                {
                    // FFMPEG útvonal
                    FFMPEG.ffmpegPath = RootPath + "\\Codecs\\FFMpeg\\ffmpeg.exe";
                    // FFMPEG paraméterköltöztetése 
                    FFMPEG vlist = new FFMPEG();
                    // MediaJoin metodus meghívása, bemenetnek a kimenetet és a listát kell elküldeni
                    vlist.MediaJoin(dlg.FileName, OnlyAudio);
                    //  Amikor befejezi akkor fut le az esemény
                    vlist.ConvertingEnd += new EventHandler(JoinFinish);
                    //Jelzi hogy a gombot lenyomtuk
                    VideoJoinButton = true;
                    // Beállítja a Progressbarban a maximumot
                    this.progressBar1.Maximum = FFMPEG.FFProgressMax[FFMPEG.ConvertID];
                    // Ha nem aktív az időzítő akkor aktiválja és elindítja, valamint megadja az eseményt
                    if (!JoinTimer.IsEnabled)
                    {
                        // The Tick handler is attached only when the timer is being turned on
                        // here, so a join started while the timer runs adds no second handler.
                        JoinTimer.IsEnabled = true;
                        JoinTimer.Tick += new EventHandler(JoinTimer_Tick);
                        JoinTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                        JoinTimer.Start();
                    }
                    // The stopwatch is only started here, never reset, so the elapsed time
                    // continues from any earlier run that left it running.
                    if (elapsedTime.IsRunning == false)
                    {
                        elapsedTime.Start();
                    }
                }
            }
        }


        private void JoinFinish(Object s, EventArgs e)
        {
            // BeginInvoke queues JoinAllFinish on this control's dispatcher, so its UI work runs
            // on that thread whichever thread raised ConvertingEnd, and the caller does not wait
            // for it.
            this.Dispatcher.BeginInvoke(new ThreadStart(() => JoinAllFinish()));
        }

        private void JoinTimer_Tick(Object sender, EventArgs e)
        {
            // Frissíti a progressbart
            if (FFMPEG.FFProgress.ContainsKey(FFMPEG.ConvertID))
            {
                // The progress entry for the current ConvertID may not exist yet in the first
                // ticks, hence the ContainsKey guard.
                MainProgressbar(FFMPEG.FFProgress[FFMPEG.ConvertID], 1);
            }
            alltimes = elapsedTime.Elapsed;
            // The colons are escaped as the custom TimeSpan format requires. hh shows only the
            // hours part, so after 25 hours the label reads 01:…, with the day dropped.
            TimerLabel.Content = alltimes.ToString(@"hh\:mm\:ss");
        }

        private void MusicFiles(bool IsMusic)
        {
            // Audio mode ticks the checkbox, turns off video in FFMPEG and selects the MP3 192k
            // preset. Leaving it re-enables video but keeps whatever preset label is showing.
            if (IsMusic)
            {
                onlyaudioCb.IsChecked = true;
                FFMPEG.disable_video = true;
                presetsText.Content = "MP3 Audio 192k";
                presetsAdd("MP3", "MP3");

              
            }
            else
            {
                onlyaudioCb.IsChecked = false;
                FFMPEG.disable_video = false;
            }
        }

        /// <summary>
        /// A listában a rekordok checkbox értékének lekérdezése, az értéke megjelenítése a lista alján
        /// </summary>
        private void ListCheckName_Checked(object sender, RoutedEventArgs e)
        {
            CheckedCounter();
        }

        /// <summary>
        /// A listában a rekordok checkbox értékének lekérdezése, az értéke megjelenítése a lista alján
        /// </summary>
        private void ListCheckName_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckedCounter();
        }
        private int CheckedCounter()
        {
            int ListboxChecked = 0;
            for (int i = 0; i < listView1.Items.Count; i++)
            {
                ListviewObject = (ListViewItemsData)listView1.Items[i];
                // ListCheck is a string, so only the exact text "True" counts as checked.
                if (ListviewObject.ListCheck == "True")
                {
                    ListboxChecked++;
                }
            }
            // With 5 rows of which 3 are checked, the label reads "Lista: 5/3". An empty list
            // shows "Várakozik..." instead.
            StatusLabel.Content = "Lista: " + listView1.Items.Count + "/" + ListboxChecked;
            // The totals are also kept in listcount and checkedcounter for use outside this
            // method.
            listcount = listView1.Items.Count;
            checkedcounter = ListboxChecked;
            if (listView1.Items.Count == 0)
            {
                StatusLabel.Content = "Várakozik...";
            }
            return ListboxChecked;
        }



        private void convertInfoLabelMenuitem_Click(object sender, RoutedEventArgs e)
        {
            if (convertInfoLabel != null)
            {
                // The copy is skipped while convertInfoLabel is null.
                Clipboard.SetText(convertInfoLabel);
            }
        }

        private void originalcodecsCb_Checked(object sender, RoutedEventArgs e)
        {
            // copyvideocodecs is a static on FFMPEG, so it applies to FFMPEG runs started after
            // the change.
            FFMPEG.copyvideocodecs = true;
        }

        private void originalcodecsCb_Unchecked(object sender, RoutedEventArgs e)
        {
            FFMPEG.copyvideocodecs = false;
        }

        private void YoutubeRibbonClick(object sender, RoutedEventArgs e)
        {
            RibbonMenuItem rbmitm = sender as RibbonMenuItem;
            // Each ribbon menu item carries its URL in Tag.
            string url = rbmitm.Tag.ToString();
            FirstURLADD(url);
        }



        private void FirstURLADD(string url)
        {
            Youtube.IsThumbnail = true;
            Youtube YT = new Youtube();
            // An exact match against a row's SourceFilePath rejects the URL with a 15-unit error
            // message before any form opens.
            for (int i = 0; i < listView1.Items.Count; i++)
            {
                ListviewObject = (ListViewItemsData)listView1.Items[i];

                if (ListviewObject != null)
                {
                    // File already added
                    if (url == ListviewObject.SourceFilePath)
                    {
                        ErrorMessages(url, "A link már hozzá van adva", 15);
                        return;
                    }
                }
            }


            // YTURL is stored before validation because playlist_Click and clip_Click read it
            // after the question dialog.
            YTURL = url;
            if (url != "" && url != "http:// " && url != "https:// ")
            {
                if (url.Length > 9)
                {
                    // A list parameter ("&list=" or "playlist?list=") triggers a modal question.
                    // Its two buttons route to playlist_Click or clip_Click.
                    if (url.Contains("&list=") || url.Contains("playlist?list="))
                    {
                        WPFTaskDialog QuestionDwonload = new WPFTaskDialog("Letöltés", "Link megnyitása", "A link egy lejátszási listát tartalmaz mit szeretnél tenni?", WPFTaskDialog.Icons.URLIcon);
                        QuestionDwonload.CustomButton1.Content = "Lejátszási lista";
                        QuestionDwonload.CustomButton2.Content = "Klip";
                        QuestionDwonload.Owner = Window.GetWindow(this);
                        QuestionDwonload.TitleImage(WPFTaskDialog.TitleIcons.Info);
                        QuestionDwonload.CustomButton1.Visibility = System.Windows.Visibility.Visible;
                        QuestionDwonload.CustomButton1.Click += new RoutedEventHandler(playlist_Click);
                        QuestionDwonload.CustomButton2.Visibility = System.Windows.Visibility.Visible;
                        QuestionDwonload.CustomButton2.Click += new RoutedEventHandler(clip_Click);
                        QuestionDwonload.ShowDialog();
                    }
                    else
                    {
                        // A plain link opens the single-clip form without blocking, with the
                        // current target folder as its download path.
                        VideoDownloadAdd DFrm = new VideoDownloadAdd();
                        DFrm.URL = url;
                        DFrm.DownloadPath = TargetTb.Text;
                        DFrm.Owner = Window.GetWindow(this);
                        // Feliratkozás a szöveghez az esemény figyeléséhez
                        DFrm.TextAvailable += new VideoDownloadAdd.TextAvailableEventHandler(VideoDownloadAdd_TextAvailable);
                        DFrm.Show();
                    }
                }
            }
        }


        // Lejátszási lista kiválasztása
        void playlist_Click(object sender, RoutedEventArgs e)
        {
            DownloadVideoList VList = new DownloadVideoList();
            VList.URL = YTURL;
            VList.Owner = Window.GetWindow(this);
            VList.TextAvailable += new DownloadVideoList.TextAvailableEventHandler(ListForm_TextAvailable);
            VList.formClosing += new DownloadVideoList.ClosingEventHandler(vlist_formClosing);
            // isListDownload is set before the modal list form opens, so rows arriving while it is
            // open are batched instead of each starting a download.
            isListDownload = true;
            VList.ShowDialog();
        }

        // Egy videó hozzáadása kiválasztása
        void clip_Click(object sender, RoutedEventArgs e)
        {
            VideoDownloadAdd DFrm = new VideoDownloadAdd();
            DFrm.URL = YTURL;
            DFrm.DownloadPath = TargetTb.Text;
            DFrm.Owner = Window.GetWindow(this);
            // Feliratkozás a szöveghez az esemény figyeléséhez
            DFrm.TextAvailable += new VideoDownloadAdd.TextAvailableEventHandler(VideoDownloadAdd_TextAvailable);
            // A single clip clears batch mode, so YoutubeURLAdd starts its download at once.
            isListDownload = false;
            DFrm.Show();
        }

        // Lista hozzáadása
        private void ListForm_TextAvailable(string URL, string ID, string name, string time, string Thumb, bool OnlyAudio,
            string UserName, string PassWord, string SelectedExt, string ExtTag, string Resolution, string ASize)
        {
            // Töltse be az adatokat a List-be:
            // Tegye vissza a képet a The QueueFormból, a feldolgozás az értékátadóban van;
            if (ID != "" && name != "")
            {
                // Rows without a format ID or name are dropped. Others are added through the
                // dispatcher, so listView1 is changed on its own thread.
                this.Dispatcher.BeginInvoke(new ThreadStart(() =>

                    YoutubeURLAdd(URL,
                        ID,
                        name,               // Név
                        time,               // Idő
                        Thumb,              // Thumb
                        SelectedExt,        // Kiterjesztés
                        ExtTag,             // Kiterjesztés tag alapján legyen az
                        Resolution,         // Bitráta
                        UserName,           // Felhasználó név
                        PassWord,           // Jelszó
                        OnlyAudio,          // Csak Audio letöltés
                        ASize               // Csak audio file méret

                        )
                    )
                );
            }
        }

        // Listából kiválasztva
        private void vlist_formClosing()
        {
        }


        /// <summary>
        /// A videó letöltése, gomb (ENTER GOMB) és oda kell adnunk a videó letöltő form-nak
        /// 1. URL neve 2. Ownere(ünk) lesz a mostani form 3. Fogadjuk az eseményt amit a WindowsFormTemplate küld 4. Megy az eseményt fogadó függvény
        /// </summary>
        private void YoutubeURLBt_Click(object sender, RoutedEventArgs e)
        {
            // Click is a routed event. Comparing sender with e.Source ignores Click events
            // bubbling up from elements nested inside the button.
            if (sender == e.Source)
            {
                FirstURLADD(YoutubeURLBt.Tag.ToString());
                
            }
        }




        // Youtube URL hozzáadása a programhoz egyenként, paraméterek adásával és ellenőrzésével
        private void YoutubeURLAdd(string URL, string FormatID , string videoName,
            string videoDuration,  string videoThumb,string SelectedExt, string ExtTag, string Resolution, string UserN,
            string PassW, bool OnlyA, string ASize)
        {

            // Placeholder status and thumbnail images are used until a real thumbnail URL is
            // supplied.
            String StatusIcon = "pack://application:,,,/ViennaResources;Component/Images/status_wait.png";
            String videoThumburl = "pack://application:,,,/ViennaResources;Component/Images/URLThumb.png";
            if (videoThumb != "")
            {
                videoThumburl = videoThumb;  
            }
            String DownID = FormatID;
            // An empty format ID is stored as "Eredeti".
            if (FormatID == "")
            {
                DownID = "Eredeti";
            }




            string SoundSize = "";

            // The audio size appears in the output label only for audio-only downloads.
            if (OnlyA)
            {
                SoundSize = ASize;
            }


            // New rows start checked ("True"), so CheckedCounter counts them. For ".mp4", "720p"
            // and no audio size, ListOutFileSizeLbl reads ".mp4  720p  ".
            listView1.Items.Add(new ListViewItemsData
            {
                ItemsName = videoName,
                SourceFilePath = URL,
                ListImage_Thumbnail = videoThumburl,
                ListTimeLbl = videoDuration,//00:06:57
                FullDurationTime = videoDuration,
                ElapsedTime = "00:00:00",
                RemainTime = "00:00:00",
                Percent = "0%",
                IsEncoding = false,
                IsPaused = false,
                listCutButtonVis = "Hidden",
                listStartIcovis = "Hidden",
                listEndIcovis = "Hidden",
                listVidIcovis = "Hidden",
                listAudIcovis = "Hidden",
                VidOutCodInfoIcovis = "Hidden",
                listTimerVis = "Visible",
                listFileIcovis = "Visible",
                listOuttimeIcovis = "Hidden",
                ListOutFileSizeLbl = SelectedExt + "  " + Resolution + "  " + SoundSize, //.mp4
                DownExt = ExtTag,
                ListFileSizeLbl = "Várj!",
                StatusIcon = StatusIcon,
                ListCheck = "True",
                DownID = DownID,
                Username = UserN,
                Password = PassW,
                OnlyAudio = OnlyA,
                AudBitrInfoLbl = ASize,
                preferredvis = "Hidden",
                metaBtvis = "Hidden",
                Arrowvis = "Hidden",
                OutBtvis = "Hidden"
            });

            CheckedCounter();
            ListViewItemsCounter();
            // The URL is recorded in the history file like a local path.
            RecentItemWrite(URL);

            // A single added clip starts downloading immediately, but only when no scheduled
            // download is set and no playlist batch is in progress.
            if (!IsScheduleDown)
            {
                if (isListDownload == false)
                {
                    MediaDownload();
                }
            }
            DownloadBtEnable = true;
            ConvertButton.IsEnabled = true;

            if (isListDownload == true)
            {
                VideoListAddedCount++;

                // Once the count of added items equals the count the list form announced, both
                // counters are cleared and a single download is started, unless a scheduled
                // download is pending. MediaDownload handles only the item at downloadIndex.
                if (DownloadVideoList.addingCount == VideoListAddedCount)
                {
                    VideoListAddedCount = 0;
                    DownloadVideoList.addingCount = 0;
                    if (!IsScheduleDown)
                        MediaDownload();
                    isListDownload = false;
                    VideoListAddedCount = 0;
                }
            }

        }

        private void MediaDownload()
        {
            // These settings are statics on Youtube, so they must be set before YoutubeDownload
            // runs. They apply to every download started afterwards.
            Youtube.IsThumbnail = true;
            Youtube YT = new Youtube();

            Youtube.AudioCover = this.YTAudioCoverCb.IsChecked.Value;
            Youtube.OnlyVideo = this.YTOnlyVidCb.IsChecked.Value;
            if (SettingsPreload.VideoDownloaderFormats == "")
            {
            }
            else
            {
            }

            // Only the item at index downloadIndex is handled, and an out-of-range index throws. An
            // unchecked item gets no download call, but the event handlers are attached anyway.
            ListviewObject = (ListViewItemsData)listView1.Items[downloadIndex];
            if (ListviewObject.ListCheck == "True")
            {
                // The row's stored format ID, extension, audio flag and audio bitrate become the
                // static download settings for this call.
                Youtube.VideoFormat = ListviewObject.DownID; //"18"
                Youtube.VideoExt = ListviewObject.DownExt; // ".mp4
                Youtube.OnlyAudio = ListviewObject.OnlyAudio;
                Youtube.AudioBitrate = ListviewObject.AudBitrInfoLbl;
                // The login variant is used only when both a username and a password are stored on
                // the row.
                if (ListviewObject.Username != "" && ListviewObject.Password != "")
                {
                    YT.UserName = ListviewObject.Username;
                    YT.PassWord = ListviewObject.Password;
                    // Loginnel:
                    YT.YoutubeDownload(ListviewObject.SourceFilePath, TargetTb.Text, true);
                }
                else
                {
                    // Normál módon
                    YT.YoutubeDownload(ListviewObject.SourceFilePath, TargetTb.Text, false);
                }
                // The row's ID is read from the static Youtube.YTDownID right after
                // YoutubeDownload returns.
                ListviewObject.ID = Youtube.YTDownID;
                ListviewObject.ProgressbarMaximumValue = "100";
                ListviewObject.StatusIcon = "pack://application:,,,/ViennaResources;Component/Images/down.png";
                ListviewObject.listCutButtonVis = "Visible";
                ListviewObject.CutButtonIcon = "pack://application:,,,/ViennaResources;Component/Images/stopIcon16.png";
                // The cut button is repurposed as a stop button for the running download.
                ListviewObject.CutButtonText = "Leállítás";  
                
            }

            // The end and data handlers are attached to the same Youtube instance that
            // YoutubeDownload was called on.
            YT.YouTubeEnd += new EventHandler(yt_YouTubeEnd);

            // Items.Refresh rebuilds the row views so the changed icon and button values are
            // displayed.
            listView1.Items.Refresh();

            YT.YouTubeData += new EventHandler(yt_DownCheck);


        }









    }
}
