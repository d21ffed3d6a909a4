/*
 * Keeps the list rows, the progress circle and the taskbar in step with YouTube downloads and DVD
 * work, and runs the smaller tools around them: the timed error panel, per-row bitrate and preset
 * windows, screen and audio capture, scheduled downloads and the radio. Download and encoder
 * classes raise events carrying an item ID as their sender, and the handlers here find the row
 * with that ID and copy values from static dictionaries keyed by it. YouTube downloads run one at
 * a time: YTEnd moves the shared downloadIndex on and calls MediaDownload for the next row. A DVD
 * job encodes each checked row to a VOB with DVDCreate, sums their progress through DVD_Check, and
 * ends in the burn handlers and DVDFinish. The fields ListviewObject and ListviewObjectDVD are
 * shared, so each handler reassigns them before use.
 */
using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using ViennaConv;
using RensaLix.Control;
using RensaLix.Forms;
using NAudio.CoreAudioApi;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Shell;
using System.Text.RegularExpressions;
using System.Windows.Media.Imaging;
using PelmeLix;
using Microsoft.Win32;
using System.Windows.Input;


namespace RensaLix
{
    public partial class MainControl
    {
                 #region New Video Download Stuffs

        /// <summary>
        /// Download-progress handler; the sender's string form is the item ID, so an ID of 7 is
        /// raised as a sender whose ToString gives "7".
        /// </summary>
        private void yt_DownCheck(object s, EventArgs e)
        {
            int id = int.Parse(s.ToString());

            for (int i = 0; i < listView1.Items.Count; i++)
            {
                // While no list download runs, each pass queues a ProgressHead update from the
                // row's Percent with the '%' removed ("45%" gives 45). The lambda reads the shared
                // ListviewObject field when the dispatcher runs it, not when it is queued.
                ListviewObject = (ListViewItemsData)listView1.Items[i];

                //Progressbar adatok referenciája
                if (!isListDownload)
                    this.Dispatcher.BeginInvoke(
                        new ThreadStart(() => ProgressHead(int.Parse(ListviewObject.Percent.TrimEnd('%')))));              
               

                if (id == ListviewObject.ID)
                {
                    // ID 0 marks a row with no download attached, so it is skipped even if the
                    // event carries 0.
                    if (ListviewObject.ID != 0)
                    {
                        // Every value is looked up by the row's ID in the Youtube dictionaries. A
                        // missing key or a bad number throws and is swallowed, so that row keeps
                        // its old values for this event.
                        try
                        {
                            ListviewObject.ListFileSizeLbl = Youtube.YoutubeConvertMSG[ListviewObject.ID];

                            // A progress of 42 sets ProgressbarValue to "42" and Percent to "42%".
                            int prog = Convert.ToInt32(Youtube.YTProgress[ListviewObject.ID]);

                            ListviewObject.ProgressbarValue = prog.ToString();
                            ListviewObject.RemainTime = Youtube.YoutubeRemain[ListviewObject.ID];

                            ListviewObject.ListOutTimeLbl = Youtube.YoutubeDownSpeed[ListviewObject.ID];
                            ListviewObject.Percent = prog.ToString() + "%";
                            ListviewObject.ListOutFileSizeLbl = Youtube.YoutubeFilesize[ListviewObject.ID];

                            // While the download runs, the bar is indeterminate exactly when
                            // YTIsNoData is set for this ID.
                            if (!Youtube.DownloadEnd[ListviewObject.ID])
                            {
                                //Progressbar határozatlan/folyamatos (feltöltött/elmentett)
                                ListviewObject.ProgressbarIndeterminate = Youtube.YTIsNoData[ListviewObject.ID];
                            }

                            // A finished item is unchecked with the "false" string, gets the done
                            // icon and a full bar. YTEnd later counts rows by this "false" value.
                            if (Youtube.DownloadEnd[ListviewObject.ID])
                            {
                                ListviewObject.ProgressbarIndeterminate = false;
                                ListviewObject.ListCheck = "false";
                                ListviewObject.StatusIcon =
                                    "pack://application:,,,/ViennaResources;Component/Images/status_done.png";
                                ListviewObject.Percent = "100%";
                                ListviewObject.ProgressbarMaximumValue = "100";
                                ListviewObject.ProgressbarValue = "100";
                            }
                        }
                        catch (Exception)
                        {
                        }
                    }
                }
            }
        }


        /// <summary>
        /// Download-end handler; it moves to the UI thread because YTEnd touches controls and
        /// starts the next download.
        /// </summary>
        private void yt_YouTubeEnd(object s, EventArgs e)
        {
            Dispatcher.BeginInvoke(new ThreadStart(() => YTEnd(int.Parse(s.ToString()))));

        }

        //Youtube letöltési blokk vége
        private void YTEnd(int ID)
        {
            // Stays true unless some download in Youtube.DownloadEnd is still unfinished.
            bool YoutubeFinished = true;
            // The finished item is taken from the current index downloadIndex, not from the ID
            // passed in, so the two must stay in step.
            ListViewItemsData item = (ListViewItemsData)listView1.Items[downloadIndex];

            string finishedFile = "";
            item.ProgressbarIndeterminate = false;
            item.ListCheck = "false";
            item.StatusIcon = "pack://application:,,,/ViennaResources;Component/Images/status_done.png";
            item.ListFileSizeLbl = Youtube.YoutubeConvertMSG[item.ID];
            item.ProgressbarValue = "100";
            item.Percent = "100%";
            item.listCutButtonVis = "Hidden";
            ListviewObject.CutButtonIcon = "pack://application:,,,/ViennaResources;Component/Images/cutMenuIcon.png";
            ListviewObject.CutButtonText = "Szerkesztés";

            // downloadIndex is the index of the item being downloaded; while items remain it moves
            // to the next one and starts it, so downloads run one after another.
            if (downloadIndex < listView1.Items.Count - 1)
            {

                downloadIndex += 1;
                int newprogr = 100 / listView1.Items.Count;
                newprogr = newprogr * downloadIndex;
                ProgressHead(newprogr);
                MediaDownload();
            }
            else
            {
                ProgressHead(100);
                finishedFile = item.ItemsName;
                // The notification and after-actions run only when every ID in DownloadEnd is
                // true, not just the last row.
                if (Youtube.DownloadEnd.Values.Contains(false))
                { YoutubeFinished = false; }
                if (YoutubeFinished)
                {
                    // Only the last row's name is shown, since item still holds the final row
                    // here.
                    new NotificationWindow {MoreText = finishedFile}.Show();
                    // Shut command 6 closes the host window, as the join's end does.
                    if (shutcommand == 6)
                    {
                        Window.GetWindow(this).Close();
                    }
                    else if (shutcommand > 0)
                    {
                        // Any other positive code goes to WindowsEvent.AfterEvents; 0 or below
                        // means no after-action.
                        WindowsEvent.AfterEvents(shutcommand);
                    }

                    listView1.Items.Refresh();
                    downloadIndex = 0;

                    // Resets downloadIndex to the number of items already unchecked (done), so the
                    // next run begins after the finished ones, provided finished items sit at the
                    // front of the list.
                    for (int i = 0; i < listView1.Items.Count; i++)
                    {
                        item = (ListViewItemsData)listView1.Items[i];

                        if (item.ListCheck == "false")
                        {
                            downloadIndex++;
                        }
                    }
                    // Both buttons are turned off once the whole run is done.
                    DownloadBtEnable = false;
                    ConvertButton.IsEnabled = false;
                }
            }
        }

        #endregion

        #region WarningMessages

        //Hibaüzenetek kezelése
        private void ErrorMessages(string Message, string Title, int CloseTime)
        {
            WarnDetails.Text = Message;
            WarnDetails.Cursor = null;
            // A hand cursor tells the user a message with an http or https address can be clicked;
            // WarnDetails_MouseLeftButtonDown then opens it.
            if (Message.Contains("https://"))
            {
                WarnDetails.Cursor = Cursors.Hand;
            }
            if (Message.Contains("http://"))
            {
                WarnDetails.Cursor = Cursors.Hand;
            }

            ErrorPanel.Visibility = Visibility.Visible;
            WarningMainInfo.Text = Title;
            // A new timer is made on every call, so each message gets its own CloseTime.
            warnclose = new System.Windows.Threading.DispatcherTimer();
            warnclose.Interval = new TimeSpan(0, 0, CloseTime);
            warnclose.Tick += warnclose_Tick;
            warnclose.Start();

            if (Message == "")
            {
                WarnDetails.Text = "";
                ErrorPanel.Visibility = Visibility.Collapsed;
                warnclose.Stop();
            }
            if (Title == "")
            {
                WarningMainInfo.Text = "Hibát találtam";
            }
        }

        //Hiba link újranyitása
        private void WarnDetails_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // The whole text block, not just the address inside it, is passed to Process.Start,
            // which only works when the message is the address itself. Launch failures are
            // swallowed.
            if ((sender as TextBlock).Text.Contains("https://"))
            {
                try
                {
                    Process.Start((sender as TextBlock).Text);
                }
                catch (Exception)
                {
                }
            }
            if ((sender as TextBlock).Text.Contains("http://"))
            {
                try
                {
                    Process.Start((sender as TextBlock).Text);
                }
                catch (Exception)
                {
                }
            }
        }

        #endregion

        #region VideoConvert - Write DVD Related Code

        //AMD fix click esemény
        private void amdAMF_bt_Checked(object sender, RoutedEventArgs e)
        {
            // Checked and Unchecked share this body: the button state goes straight into
            // FFMPEG.HWAccels and enables or dims its image.
            FFMPEG.HWAccels = amdAMF_bt.IsChecked.Value;
            amfbtImage.IsEnabled = amdAMF_bt.IsChecked.Value;
        }


        //AMD fix click esemény
        private void amdAMF_bt_Unchecked(object sender, RoutedEventArgs e)
        {
            FFMPEG.HWAccels = amdAMF_bt.IsChecked.Value;
            amfbtImage.IsEnabled = amdAMF_bt.IsChecked.Value;
        }

        //DVD iso, írható DVD méretének számítása
        private void DVDSizeCalculate(string value)
        {
            double totalSize = 0;

            double bitrate = 5000;
            double DVDSize = 4370;

            if (value != null)
            {
                if (value != "")
                {
                    bitrate = Double.Parse(value);
                }
            }

            if (LoadedWindow)
            {
                for (int i = 0; i < listView1.Items.Count; i++)
                {
                    ListViewItemsData item = (ListViewItemsData)listView1.Items[i];
                    string ItemTime = item.ListOutTimeLbl;
                    TimeSpan o = new TimeSpan(0);

                    if (ItemTime != "N/A")
                    {
                        // The time label is split on spaces, commas and colons: "1:02:03" gives 1
                        // h 2 min 3 s = 3723 s, and "4:05" gives 245 s. An "N/A" label counts as
                        // zero seconds.
                        string[] words = Regex.Split(ItemTime, @"[\s,:]+");

                        int hour = 0;
                        int min = 0;
                        int sec = 0;

                        if (words.Length == 3)
                        {
                            hour = int.Parse(words[0]);
                            min = int.Parse(words[1]);
                            sec = int.Parse(words[2]);
                        }
                        else
                        {
                            min = int.Parse(words[0]);
                            sec = int.Parse(words[1]);
                        }
                        o += TimeSpan.FromHours(hour);
                        o += TimeSpan.FromMinutes(min);
                        o += TimeSpan.FromSeconds(sec);
                    }

                    // At 5000 kbit/s and 245 s: 5000*245/8/1024/1.048 ≈ 142.69, so the row shows
                    // "142.69MB" and 142.69 is added to the total.
                    string outSize = CalculateSize(o.TotalSeconds, bitrate, false);

                    item.ListOutFileSizeLbl = outSize + "MB";
                    // outSize comes from CalculateSize's ToString in the current culture, so
                    // double.Parse here reads it back in the same culture.
                    totalSize = totalSize + double.Parse(outSize);
                }

                #region DVDDiskImage

                double percent;

                if (totalSize > 0)
                {
                    // The cast binds to percent only, so the angle moves in 3.6° steps. A total of
                    // 2185 MB is 50% and 180°.
                    percent = totalSize/DVDSize*100;
                    ProgressCircle.EndAngle = (int) percent*3.6;

                    DVDCalcSizeLb.Content = totalSize + "MB";
                    ProgressPercentLb.Content = (int) percent + @"%";
                }
                else
                {
                    percent = totalSize/DVDSize*100;
                    ProgressCircle.EndAngle = (int) percent*3.6;

                    DVDCalcSizeLb.Content = "0 MB";
                    ProgressPercentLb.Content = "0%";
                }

                // Above 4370 MB the circle turns tomato red and is drawn full, even though the
                // label still shows the real percentage.
                if (totalSize > DVDSize)
                {
                    ProgressCircle.Fill = Brushes.Tomato;
                    ProgressCircle.EndAngle = 360;
                    ProgressPercentLb.Foreground = Brushes.Tomato;
                }
                else
                {
                    ProgressCircle.Fill = (LinearGradientBrush) Application.Current.Resources["Purple_TextColorNew"];
                    ProgressPercentLb.Foreground = (LinearGradientBrush) Application.Current.Resources["Purple_TextColorNew"];
                }

                #endregion
            }
        }


        //DVD indítása
        private void StartDVD()
        {
            if (Directory.Exists(temp + @"\rensalix\DVD\dvds"))
            {
                var di = new DirectoryInfo(temp + @"\rensalix\DVD");
                Directory.Delete(temp + @"\rensalix\DVD\dvds", true);
                FileInfo[] rgFiles = di.GetFiles();
                foreach (FileInfo fi in rgFiles)
                {
                    try
                    {
                        fi.Delete();
                    }
                    catch (Exception)
                    {
                    }
                }
            }

            var dvd = new DVDCreate();
            dvd.ConvertingEnd += EncodeFinish;
            string input = "";
            string timersec = "";
            string outfile = "";
            // These counters and flags are reset here so EncodeFinish and the burn handlers start
            // from a clean job.
            DVDCreateVideosCount = 0;
            UserAbort = false;
            AllFinish = false;
            isDVD = true;
            listcount = listView1.Items.Count;

            for (int i = 0; i < listView1.Items.Count; i++)
            {
                ListviewObjectDVD = (ListViewItemsData)listView1.Items[i];

                // Checked rows use the string "True"; rows marked done elsewhere hold "false".
                if (ListviewObjectDVD.ListCheck == "True")
                {
                    try
                    {
                        // The count goes up before encoding starts, so a row whose start throws is
                        // still counted.
                        DVDCreateVideosCount++;
                        //DVD Writer folyamata
                        input = ListviewObjectDVD.SourceFilePath;
                        timersec = ListviewObjectDVD.ListTimeLbl;

                        // The file name uses the row's list index, so with rows 0 and 2 checked
                        // the files are video_0.vob and video_2.vob.
                        outfile = "video_" + i + ".vob";

                        dvd.DVDEncoding(input, temp + @"rensalix\DVD\" + outfile, timersec, "", "");
                        Thread.Sleep(60);
                        // The row's ID is read from the static DVDCreate.ConvertID after a 60 ms
                        // pause, so the value must have been set by DVDEncoding by then. DVD_Check
                        // matches rows by this ID.
                        ListviewObjectDVD.ID = DVDCreate.ConvertID;
                        ListviewObjectDVD.ProgressbarMaximumValue = "100";

                        if (DVDCreate.DVDConverting[ListviewObjectDVD.ID])
                        {
                            // A running encode turns the row's cut button into a pause button.
                            ListviewObjectDVD.IsEncoding = true;
                            ListviewObjectDVD.CutButtonIcon = "pack://application:,,,/ViennaResources;Component/Images/Pause-Normal.png";
                            ListviewObjectDVD.CutButtonText = "Szünet";
                        }
                    }
                    catch (Exception)
                    {
                    }
                }
                if (DVDPath.Content == null)
                {
                    // With no ISO path chosen, the target folder text gets a
                    // year-month-day-hour-minute stamp and ".iso".
                    DVDPath.Content = TargetTb.Text + DateTime.Now.ToString("yyyy-M-dd-HH-mm") + ".iso";
                }
                dvd.ConvertingData += DVD_Check;
            }
        }


        //DVD indítása szal
        private void StartDVDCreate_Click(object sender, RoutedEventArgs e)
        {
            // FFMPEG.RT is started after the encodes; DVD_Check shows its value as the remaining
            // time, and DVDFinish stops and resets it.
            StartDVD();
            FFMPEG.RT.Start();
        }

        //DVD konvertálás során adatok frissítése
        private void DVD_Check(object s, EventArgs e)
        {
            double MainProg = 0;
            try
            {
                int id = int.Parse(s.ToString());

                for (int i = 0; i < listView1.Items.Count; i++)
                {
                    ListviewObjectDVD = (ListViewItemsData)listView1.Items[i];
                    if (ListviewObjectDVD.ListCheck == "True")
                    {
                        MainProg += DVDCreate.DVDProgress.ContainsKey(ListviewObjectDVD.ID) ? DVDCreate.DVDProgress[ListviewObjectDVD.ID] : 0;
                        if (id == ListviewObjectDVD.ID)
                        {
                            var prog = (int) DVDCreate.DVDProgress[ListviewObjectDVD.ID];

                            ListviewObjectDVD.ProgressbarValue = prog.ToString();
                            ListviewObjectDVD.Percent = prog+"%";
                            ListviewObjectDVD.ListOutFileSizeLbl = DVDCreate.DVDFilesize[ListviewObjectDVD.ID];
                            ListviewObjectDVD.RemainTime = FFMPEG.RT.ToString();
                        }

                    }
                }

                Dispatcher.BeginInvoke(new ThreadStart(() => ProgressbarUpdate(MainProg)));
            }
            catch (Exception)
            {
            }
        }

        //Megadott bitrate alapján konvertált fájlméret számítása
        // outsize + outtimelbl
        private string CalculateSize(double fullduration, double bitrate, bool IsAudio)
        {
            double size = 0;

            if (IsAudio == false)
            {
                size = (bitrate * fullduration)/8/1024/1.048;
                CalcFileSize = Math.Round(size, 2).ToString();
                return CalcFileSize;
            }
            else if (IsAudio)
            {
                size = (bitrate*fullduration)/1024/8;
                CalcFileSize = Math.Round(size, 2).ToString();
                return CalcFileSize;
            }

            return CalcFileSize;
        }

        //DVD Hitelesítő
        private void StartDVDAuthor(string[] inputFile, string DVDOutput)
        {
            // The tool paths are static on DVDCreate and point into RootPath\Codecs.
            // DVDPath.Content must be set (StartDVD gives a default), because an ISO already at
            // that path is deleted before the path is stored.
            var author = new DVDCreate();
            DVDCreate.DVDAuthorPath = RootPath + "\\Codecs\\DVDAuthor\\dvdauthor.exe";
            DVDCreate.mkisoPath = RootPath + "\\Codecs\\ISOBurn\\mkisofs.exe";
            DVDCreate.growisoPath = RootPath + "\\Codecs\\ISOBurn\\growisofs.exe";
            author.DVDCreating(inputFile, DVDOutput);
            author.DVDEncodeData += DVD_AuthorData;
            author.DVDEncodeEnd += DVD_AuthorEnd;
            author.DVDBurnData += DVD_BurnData;
            author.BurningEnd += DVD_BurnEnd;
            if (File.Exists(DVDPath.Content.ToString()))
            {
                File.Delete(DVDPath.Content.ToString());
            }
            DVDCreate.DvdISOPath = DVDPath.Content.ToString();
        }


        //DVD Hitelesítő progress
        private void DVD_AuthorData(object s, EventArgs e)
        {
            var setProgress = new Thread(() => { progressBar1.IsIndeterminate = true; });
        }

        //DVD Hitelesítő progress kész
        private void DVD_AuthorEnd(object s, EventArgs e)
        {
            var setProgress = new Thread(() =>
            {
                progressBar1.IsIndeterminate = false;
                progressBar1.Maximum = 100;
            });
        }

        //Írási Iso alapján bizonyos részeit figyeljük
        private void DVD_BurnData(object s, EventArgs e)
        {
            // Handles burn-progress events from DVDCreate while the disc or ISO is written.
            string cutValue;


                try
                {
        
                    // A percent like " 45.3%" is trimmed to "45.3" and parsed with the invariant
                    // culture so the dot always means a decimal point. Parse errors skip this
                    // update.
                    cutValue = DVDCreate.DvdISOPercent.TrimEnd('%').TrimStart(' ');
              
                    MainProgressbar(Double.Parse(cutValue, CultureInfo.InvariantCulture), 1);
                }
            catch (Exception)
                {
                }

                    // Each known burner message sets DVDWriteError, so DVD_BurnEnd skips the
                    // success steps for this burn.
                    if (DVDCreate.DVDBurningMessage.Contains("media is not formatted or unsupported."))
                    {
                        DVDWriteError = true;
                        Dispatcher.BeginInvoke(new ThreadStart(() => ErrorMessages("DVD írás",
                            "A lemez nincs formázva vagy nem támogatott!", 20)));
                    }

                     if (DVDCreate.DVDBurningMessage.Contains("media is not recognized as recordable"))
                    {
                        DVDWriteError = true;
                        Dispatcher.BeginInvoke(new ThreadStart(() =>
                        {
                            ErrorMessages("DVD írás", "Nincs lemez a meghajtóban vagy nem üres a lemez!", 20);

                            // The modal warning offers a retry button; RetryBurn_Click writes the
                            // already-built dvds folder again.
                            var dialog = new WPFTaskDialog("Figyelmeztetés", "Dvd írás!", "Nincs lemez a meghajtóban vagy nem üres a lemez!",
                               WPFTaskDialog.Icons.SecurityWarning);
                            dialog.cancelButton.Content = "Leállítás";
                            dialog.CustomButton1.Visibility = Visibility.Visible;
                            dialog.CustomButton1.Content = "Újrapróbálás";
                            dialog.CustomButton1.Click += RetryBurn_Click;
               
                            dialog.Owner = Window.GetWindow(this);
                            dialog.ShowDialog();
                        }));
                    }

        }

        private void RetryBurn_Click(object sender,RoutedEventArgs e)
        {
            // Fresh DVDCreate with the same burn handlers, burning the temp dvds folder to the
            // drive held in DVDCreate.DvdDrive.
            var check = new DVDCreate();
            check.DVDBurnData += DVD_BurnData;
            check.BurningEnd += DVD_BurnEnd;
            check.BurningDVD(temp + @"rensalix\DVD\dvds", DVDCreate.DvdDrive);
        }

        //DVD készen van
        private void DVD_BurnEnd(object s, EventArgs e)
        {
            // Success only when no burn message flagged an error. The dvds folder is removed, the
            // finish dialog is queued on the UI thread, and AllFinish is set.
            if (!DVDWriteError)
            {
                try
                {
                    MainProgressbar(100, 1);

                    if (Directory.Exists(temp + @"\rensalix\DVD\dvds"))
                    {
                        Directory.Delete(temp + @"\rensalix\DVD\dvds", true);
                    }
                    Dispatcher.BeginInvoke(new ThreadStart(() => DVDFinish()));
                    AllFinish = true;
                }
                catch (Exception)
                {
                }
            }
            // Cleared after every burn end, so a later burn such as a retry starts without the old
            // error.
            DVDWriteError = false;
        }

        //DVD készen info

        private void DVDFinish()
        {
            // Stops the elapsed timer and shows the finish dialog, with the size text from
            // DVDCreate.DvdISOEndSize appended.
            FFMPEG.RT.StopAndReset();
            TimerLabel.Content = "0:00:00";

            var dialog = new WPFTaskDialog("Információ", "DVD Videó Kész!", "A Dvd videó ISO vagy Lemezírás elkészült. " + DVDCreate.DvdISOEndSize,
                WPFTaskDialog.Icons.SecuritySuccess);
            dialog.cancelButton.Content = "OK";
            dialog.Owner = Window.GetWindow(this);
            dialog.TitleImage(WPFTaskDialog.TitleIcons.Info);
            dialog.ShowDialog();
        }
        #endregion

        #region VideoConv Control
        //DVD méret beállítása DVD barát lemezméret beállítása...
        private void DVDSizeSlide_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // A slider value of 5000 becomes the encoder bitrate "5000k", and the size estimate is
            // redone at that rate.
            DVDCreate.VideoBitrate = DVDSizeSlide.Value + "k";
            DVDSizeCalculate(DVDSizeSlide.Value.ToString());
        }

        //Bitráta beállítás ablakkal
        private void preferredBt_Click(object sender, RoutedEventArgs e)
        {
            // Walks up the visual tree from the clicked element to its ListViewItem to find the
            // row. A click outside any row returns.
            DependencyObject obj = (DependencyObject) e.OriginalSource;

            while (obj != null && !(obj is ListViewItem))
                obj = VisualTreeHelper.GetParent(obj);

            if (obj == null) return;

            var ListViewIndex = listView1.ItemContainerGenerator.IndexFromContainer(obj);
            ListviewObject = (ListViewItemsData)listView1.Items[ListViewIndex];

            if (URLList != null)
            {
                for (int i = 0; i < URLList.Count; i++)
                {
                    // Rows whose source starts with a URL from URLList do not get the bitrate
                    // window.
                    if (ListviewObject.SourceFilePath.StartsWith(URLList[i]))
                    {
                        return;
                    }
                }
            }
            
            var frmBit = new MyCompress();

            if (ListviewObject != null)
            {
                // The window is offered only while the row is not encoding.
                if (!(ListviewObject.IsEncoding))
                {
                    frmBit.FileNameText = ListviewObject.SourceFilePath;
                    // The list index is passed as ID, and Preferred_TextAvailable uses it to find
                    // the row again. The window is modal, so the list stays the same meanwhile.
                    frmBit.ID = ListViewIndex;

                    //átkalibráljuk decimális számra...
                    string vval;

                    if (ListviewObject.VidBitrInfoLbl.Contains(" Mb/s"))
                    {
                        // Mb/s values are turned into kb/s: "2.5 Mb/s" (or "2,5 Mb/s") becomes
                        // "2.5", parsed as 2.5 in any culture, times 1024 = 2560.
                        var Cutunit = Regex.Replace(ListviewObject.VidBitrInfoLbl, " Mb/s", "").Replace(" ", string.Empty).Replace(',','.');
                        double kb = Double.Parse(Cutunit, CultureInfo.InvariantCulture)*1024;
                        vval = ((int) kb).ToString();
                    }
                    else
                    {
                        // kb/s labels only lose the unit and spaces: "1 500 kb/s" becomes "1500".
                        vval = (Regex.Replace(ListviewObject.VidBitrInfoLbl, " kb/s", "")).Replace(" ", string.Empty);
                        
                    }
                    
                    string aval = (Regex.Replace(ListviewObject.AudBitrInfoLbl, " kb/s", "")).Replace(" ", string.Empty);

                    frmBit.VBitrateText = vval;
                    frmBit.ABitrateText = aval;
                    frmBit.FSizeText = ListviewObject.ListOutFileSizeLbl;
                    frmBit.DurationText = ListviewObject.FullDurationTime;
                    frmBit.Owner = Window.GetWindow(this);
                    frmBit.PreferredAvailable += Preferred_TextAvailable;
                    frmBit.ShowDialog();
                }
            }
        }

        //A beállított bitráta érkezik....
        private void Preferred_TextAvailable(string VBitrateData, string ABitrateData, string resolution, string Fsize,
            int ID)
        {
            // The values from the bitrate window are stored on the row at index ID, and Refresh
            // redraws the list so the labels update.
            ListviewObject = (ListViewItemsData) listView1.Items[ID];
            ListviewObject.VBitrate = VBitrateData;
            ListviewObject.ABitrate = ABitrateData;
            ListviewObject.ListOutFileSizeLbl = Fsize;
            ListviewObject.Resolution = resolution;

            listView1.Items.Refresh();
        }

        #endregion

        #region Progress Head

        //Progressbar
        public void ProgressHead(int value)
        {
            // Sets the label, and sets the circle to value*3.6 degrees (50 gives 180°) when the
            // download, convert or DVD tab is tagged "IsSelected". All three tabs need a non-null
            // Tag. The taskbar gets value/100, and 0 hides its progress bar.
            ProgressPercentLb.Content = value + "%";
            if (DownloadTab.Tag.ToString() == "IsSelected")
            {
                ProgressCircle.EndAngle = value*3.6;
            }

            if (ConvertTab.Tag.ToString() == "IsSelected")
            {
                ProgressCircle.EndAngle = value*3.6;
            }

            if (DVDCreateTab.Tag.ToString() == "IsSelected")
            {
                ProgressCircle.EndAngle = value*3.6;
            }

            TaskBarItems.ProgressState = TaskbarItemProgressState.Normal;
            TaskBarItems.ProgressValue = value/100.00;
            if (value == 0)
            {
                TaskBarItems.ProgressState = TaskbarItemProgressState.None;
            }
        }

        #endregion

        #region Available Outfiles list

        //Kódolandó kimeneti fájltípusok megnyitása és kiválasztása
        private void OutList(object sender, RoutedEventArgs e)
        {
         // Finds the clicked row the same way as preferredBt_Click and keeps it in ListviewObject
         // for FrmPreset_TextAvailable.
         DependencyObject obj = (DependencyObject) e.OriginalSource;

        while (obj != null && !(obj is ListViewItem))
                obj = VisualTreeHelper.GetParent(obj);

            if (obj == null) return;

            var ListViewIndex = listView1.ItemContainerGenerator.IndexFromContainer(obj);
            ListviewObject = (ListViewItemsData) listView1.Items[ListViewIndex];

            FrameworkElement element = (FrameworkElement) e.OriginalSource;


           
                presetButtonChanged = true;

                // Position of the clicked element inside the host window, used to place the
                // presets window.
                var relativePoint =element.TransformToAncestor(Window.GetWindow(this)).Transform(new Point(0, 0));


                var frmOut = new PresetsWindow(Window.GetWindow(this),true);

                double presetWidth = frmOut.Width;
                double presetHeight = frmOut.Height;

                // The window opens below the element, one presetsButton height lower. Its left
                // edge is the element's X minus its own width plus 200: window left 100, X 600 and
                // width 400 give 500.
                frmOut.Top = Window.GetWindow(this).Top + relativePoint.Y + presetsButton.Height;
                frmOut.Left = Window.GetWindow(this).Left + relativePoint.X - presetWidth + 200;

                frmOut.TextAvailable += FrmPreset_TextAvailable;
                frmOut.Show();
 }

        #endregion

        #region Capture A  Screen Media

        //Képernyővideó Rögzítő
        private void StartCapBt_Click(object sender, RoutedEventArgs e)
        {
            // The main window is minimized, hidden and replaced by the tray icon ni until
            // ClosedCaptureControl runs. The target folder goes through the static RecPath, and
            // the capture tool may change it.
            var capture = new CaptureSelectionControl();
            capture.TextAvailable += ClosedCaptureControl;
            CaptureSelectionControl.RecPath = TargetTb.Text;
            capture.Show();

            Window.GetWindow(this).WindowState = WindowState.Minimized;
            ni.Visible = true;
            Window.GetWindow(this).Hide();
            isNormalWindow = false;
        }

        //Képernyővideó rögzítő  bezárása,hogy visszaálljon
        private void ClosedCaptureControl()
        {
            // Only restores when the window was hidden by a recorder. It copies RecPath back into
            // the target box.
            if (!isNormalWindow)
            {
                Window.GetWindow(this).Show();
                ni.Visible= false;
                Window.GetWindow(this).WindowState = WindowState.Normal;
                TargetTb.Text = CaptureSelectionControl.RecPath;
                isNormalWindow = true;
            }
        }

        #endregion

        #region Capture Audio

        //Hangrögzítő
        private void StartAudioBt_Click(object sender, RoutedEventArgs e)
        {
            // The audio recorder uses the same static RecPath and the same restore callback as
            // screen capture.
            var frmAudio = new SoundRecWindow();
            frmAudio.EventAvailable += ClosedCaptureControl;
            CaptureSelectionControl.RecPath = TargetTb.Text;
            frmAudio.Show();

            Window.GetWindow(this).WindowState = WindowState.Minimized;
            ni.Visible = true;
            Window.GetWindow(this).Hide();
            isNormalWindow = false;
        }

        private void viennaMain_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Marks the window as normal while closing, so a recorder or radio closing later will
            // not show it again.
            isNormalWindow = true;
        }

        #endregion

        #region Downloader Schedule

        //Schedule Timer
        private void DownSchedule_Tick(object sender, EventArgs e)
        {
            DateTime now = DateTime.Now;

            // Fires once the scheduled time is reached or passed. The timer is stopped and the
            // toggle cleared before MediaDownload starts the queue.
            if (ScheduledTime.Subtract(now).TotalSeconds <= 0)
            {
                DownScheduleStart.Stop();
                scheduleDownBt.IsChecked = false;
                IsScheduleDown = false;
                MediaDownload();
            }
        }

        private void schedule_SendTime(DateTime time)
        {
            // Called by the schedule dialog with the chosen time. Only here does the toggle become
            // checked and the timer start.
            scheduleDownBt.IsChecked = true;
            ScheduledTime = time;
            IsScheduleDown = true;
            DownScheduleStart.Start();
        }

        private void scheduleDownBt_Checked(object sender, RoutedEventArgs e)
        {
        }

        private void scheduleDownBt_Unchecked(object sender, RoutedEventArgs e)
        {
            // Unchecking cancels any pending schedule.
            IsScheduleDown = false;
            DownScheduleStart.Stop();
        }

        private void scheduleDownBt_Click(object sender, RoutedEventArgs e)
        {
            // Turning the toggle on unchecks it at once, which cancels any old schedule through
            // the Unchecked handler. The modal dialog then checks it again only if it sends a
            // time. Clicking while checked simply unchecks it and cancels.
            if ((sender as ToggleButton).IsChecked == true)
            {
                scheduleDownBt.IsChecked = false;

                var frmschedule = new DownSchedule();
                frmschedule.SendTime += schedule_SendTime;
                frmschedule.Owner = Window.GetWindow(this);
                frmschedule.ShowDialog();
            }
            else
            {
            }
        }

        #endregion

        #region Online Radio

        //Online Rádió bezárása
        private void ClosedRadioControl()
        {
            // Same restore as ClosedCaptureControl, but leaves the target folder alone.
            if (!isNormalWindow)
            {
                Window.GetWindow(this).Show();
                ni.Visible = false;
                Window.GetWindow(this).WindowState = WindowState.Normal;
                isNormalWindow = true;
            }
        }

        //Online rádió megnyitása
        private void OnlineRadioBt_Click(object sender, RoutedEventArgs e)
        {
            // Saves menu 5 as the selected menu in the INI settings before the radio opens.
            ini.IniWriteValue("Settings", "SelectedMenu", "5");
            OnlineRadio();
        }

        #endregion
    }
}
