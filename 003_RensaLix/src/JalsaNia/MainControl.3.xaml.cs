using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using JalsaNia.Enums;
using JalsaNia.Control;
using JalsaNia.Forms;
using Hardcodet.Wpf.TaskbarNotification;
using JalsaNia.ListCheckboxes;
using RensaLixYoutube;
using Microsoft.Win32;
using System.Windows.Controls.Ribbon;
using JalsaNia.Download;
using ViennaConv;

namespace JalsaNia
{
    public partial class MainControl : System.Windows.Controls.UserControl
    {
        #region ---- YouTube download process ----
        void yt_DownCheck(object s, System.EventArgs e)
        {
            double value = 0;
            // The sender carries the download ID as its string form, so it is parsed back to an
            // int to match a row's ID.
            int id = Int32.Parse(s.ToString());
            for (int i = 0; i < listView1.Items.Count; i++)
            {
                ListviewObject = (ListViewItemsData)listView1.Items[i];
                // Sums the percent of every row, including rows that are not downloads, so the
                // total passed on covers the whole list rather than only the changed row.
                value += double.Parse(ListviewObject.Percent.TrimEnd('%'));
                if (id == ListviewObject.ID)
                {
                    // Every Youtube dictionary is indexed by the row ID, so a row whose ID was
                    // never registered there throws KeyNotFoundException here.
                    ListviewObject.ListFileSizeLbl = Youtube.YoutubeConvertMSG[ListviewObject.ID];
                    int data = Convert.ToInt32(Youtube.YTProgress[ListviewObject.ID]);
                    ListviewObject.ProgressbarValue = data.ToString();
                    ListviewObject.RemainTime = Youtube.YoutubeRemain[ListviewObject.ID];
                    ListviewObject.ListOutTimeLbl = Youtube.YoutubeDownSpeed[ListviewObject.ID];
                    ListviewObject.Percent = data.ToString() + "%";
                    ListviewObject.ListOutFileSizeLbl = Youtube.YoutubeFilesize[ListviewObject.ID];

                    // While a download is still running, the bar is indeterminate only when the
                    // downloader reports no data yet; a finished download always gets a
                    // determinate bar.
                    if (!Youtube.DownloadEnd[ListviewObject.ID])
                    {
                        ListviewObject.ProgressbarIndeterminate = Youtube.YTIsNoData[ListviewObject.ID];
                    }
                    if (Youtube.DownloadEnd[ListviewObject.ID])
                    {
                        ListviewObject.ProgressbarIndeterminate = false;
                        ListviewObject.ListCheck = "false";
                        ListviewObject.StatusIcon = "pack://application:,,,/ViennaResources;Component/Images/status_done.png";
                    }
                }
            }
            // YDstartCheck is the divisor for the overall bar, so it must equal the number of
            // downloads started, and it is reset to zero only when all of them end.
            MainProgressbar(value, YDstartCheck);
        }

        void yt_YouTubeEnd(object s, System.EventArgs e)
        {
            // The end event can arrive off the UI thread, so the list and dialog work is
            // marshalled to the dispatcher.
            this.Dispatcher.BeginInvoke(
            (ThreadStart)delegate
            {
                YTEnd(Int32.Parse(s.ToString()));
            });
        }

        private void YTEnd(int ID)
        {
            bool end = true;
            // The finish dialog is shown only once no download in the dictionary still reports
            // false, that is, when the last one ends.
            if (Youtube.DownloadEnd.Values.Contains(false))
            {
                end = false;
            }
            int tempid = 0;
            ListViewItemsData tempListViewItemsData;
            for (int i = 0; i < listView1.Items.Count; i++)
            {
                tempListViewItemsData = (ListViewItemsData)listView1.Items[i];
                // Rows with ID 0 or below have no entry in the Youtube dictionaries and are
                // skipped to avoid a lookup failure.
                if (tempListViewItemsData.ID > 0)
                {
                    tempListViewItemsData.ListFileSizeLbl = Youtube.YoutubeConvertMSG[tempListViewItemsData.ID];
                    if (tempListViewItemsData.ID == ID)
                    {
                        tempid = i;
                    }
                }
            }
            // If no row matches ID, tempid stays 0 and the first row is updated instead, which
            // throws on an empty list.
            var MyListviewobject = (ListViewItemsData)listView1.Items[tempid];
            if (Youtube.DownloadEnd[MyListviewobject.ID])
            {
                MyListviewobject.ProgressbarIndeterminate = false;
                MyListviewobject.ListCheck = "false";
                MyListviewobject.StatusIcon = "pack://application:,,,/ViennaResources;Component/Images/status_done.png";
                MyListviewobject.ListFileSizeLbl = Youtube.YoutubeConvertMSG[MyListviewobject.ID];
                MyListviewobject.ProgressbarValue = "100";
                MyListviewobject.Percent = "100%";
                MyListviewobject.listCutButtonVis = "Hidden";
                MyListviewobject.CutButtonIcon = "pack://application:,,,/ViennaResources;Component/Images/cutMenuIcon.png";
                MyListviewobject.CutButtonText = "Szerkesztés";
            }

            if (end)
            {
                double value = 0;
                for (int i = 0; i < listView1.Items.Count; i++)
                {
                    ListviewObject = (ListViewItemsData)listView1.Items[i];
                    if (ListviewObject.ListCheck == "true")
                    {
                        ListviewObject.StatusIcon = "pack://application:,,,/ViennaResources;Component/Images/status_done.png";
                    }
                    ListviewObject.ProgressbarIndeterminate = false;
                    ListviewObject.ListCheck = "false";
                    ListviewObject.CutButtonIcon = "pack://application:,,,/ViennaResources;Component/Images/cutMenuIcon.png";
                    ListviewObject.CutButtonText = "Szerkesztés";

                    // Rows that never received progress keep a null value and are left out of the
                    // sum rather than failing Double.Parse.
                    if (ListviewObject.ProgressbarValue != null)
                    {
                        value = value + Double.Parse(ListviewObject.ProgressbarValue);
                    }
                }

                MainProgressbar(value, YDstartCheck);
                WPFTaskDialog Exitmsg = new WPFTaskDialog("Információ", "Letöltve!", "A letöltés és a konvertálás befejeződött.", WPFTaskDialog.Icons.SecuritySuccess);
                Exitmsg.cancelButton.Content = "OK";
                Exitmsg.Owner = Window.GetWindow(this);
                Exitmsg.TitleImage(WPFTaskDialog.TitleIcons.Info);
                Exitmsg.ShowDialog();
                listView1.Items.Refresh();
                // Cleared after the dialog so the next batch of downloads counts its progress from
                // zero.
                YDstartCheck = 0;
            }
        }
        #endregion

        /// <summary>
        /// Shows the error panel and starts a timer that hides it after CloseTime seconds; an empty
        /// Message hides the panel at once and stops that timer.
        /// </summary>
        void ErrorMessages(string Message, string Title, int CloseTime)
        {
            WarnDetails.Text = Message;
            ErrorPanel.Visibility = System.Windows.Visibility.Visible;
            WarningMainInfo.Text = Title;
            // A new timer is made on each call and the earlier one is not stopped here, so several
            // close timers can be running at the same time.
            warnclose = new DispatcherTimer();
            warnclose.Interval = new TimeSpan(0, 0, CloseTime);
            warnclose.Tick += new EventHandler(warnclose_Tick);
            warnclose.Start();
            if (Message == "")
            {
                WarnDetails.Text = "";
                ErrorPanel.Visibility = System.Windows.Visibility.Hidden;
                warnclose.Stop();
            }
            if (Title == "")
            {
                // An empty Title falls back to a default heading instead of leaving the panel
                // heading blank.
                WarningMainInfo.Text = "Hibát találtam";
            }
        }

        private void Ribbon_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BitmapImage bitmap = new BitmapImage();
            BitmapImage bitmap2 = new BitmapImage();
            // The download tab turns the main button into a download starter and disables presets;
            // every other tab, the DVD tab included, first takes the convert branch.
            if (DownloadTab.IsSelected)
            {
                ConvertButton.IsEnabled = true;
                ConvertBtText.Text = "Letöltés indítása";
                bitmap.BeginInit();
                bitmap.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/media_down.png", UriKind.Absolute);
                bitmap.EndInit();
                bitmap2.BeginInit();
                bitmap2.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/url_icon48.png", UriKind.Absolute);
                bitmap2.EndInit();
                ConvertBtImage.Source = bitmap;
                presetStpanel.IsEnabled = false;
                InitCBViewer();
                startText.Text = "Videó vagy zeneletöltéséhez az URL cím beillesztése gombbal adj hozzá érvényes webcímet. \r\nMegj.: Ha szürke az URL cím beillesztése gomb, akkor nem jó a webcím vagy nem támogatott!";
                startImage.Source = bitmap2;
                listView1.Cursor = null;
                if (!(listView1.Items.Count > 0))
                {
                    ListBorderVisible(true);
                }
            }
            else
            {
                ConvertButton.IsEnabled = true;
                bitmap.BeginInit();
                bitmap.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/Convert24.png", UriKind.Absolute);
                bitmap.EndInit();
                bitmap2.BeginInit();
                bitmap2.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/video_music.png", UriKind.Absolute);
                bitmap2.EndInit();
                ConvertBtText.Text = "Konvertálás";
                startText.Text = "Kattints vagy húzzd ide a videó, zenefájlokat.";
                startImage.Source = bitmap2;
                ConvertBtImage.Source = bitmap;
                presetStpanel.IsEnabled = true;
                CloseCBViewer();
                listView1.Cursor = Cursors.Hand;
                if (!(listView1.Items.Count > 0))
                {
                    ListBorderVisible(true);
                }
            }

            // Runs after the convert branch, so on the DVD tab the main button stays disabled and
            // the size estimate is redone from the current slider value.
            if (DVDTab.IsSelected)
            {
                ConvertButton.IsEnabled = false;
                DVDSizeCalculate(DVDSizeSlide.Value.ToString());
            }
        }
        private void amdAMF_bt_Checked(object sender, RoutedEventArgs e)
        {
            SettingsPreload.amdvceSet = amdAMF_bt.IsChecked.Value;
            amfbtImage.IsEnabled = amdAMF_bt.IsChecked.Value;
        }

        private void amdAMF_bt_Unchecked(object sender, RoutedEventArgs e)
        {
            SettingsPreload.amdvceSet = amdAMF_bt.IsChecked.Value;
            amfbtImage.IsEnabled = amdAMF_bt.IsChecked.Value;
        }

        /// <summary>
        /// value is the video bitrate in kbit/s as slider text; null or empty falls back to 5000,
        /// and any other non-numeric text throws.
        /// </summary>
        private void DVDSizeCalculate(string value)
        {
            double OutSize = 0;
            double userBitrate = 5000;
            if (value != null)
            {
                if (value != "")
                {
                    userBitrate = double.Parse(value);
                }
            }

            // Skipped until the window has loaded, since the list and progress controls may not be
            // ready during startup events.
            if (LoadedWindow)
            {
                for (int i = 0; i < listView1.Items.Count; i++)
                {
                    var listItem = (ListViewItemsData)listView1.Items[i];
                    var timeDuration = listItem.ListOutTimeLbl;
                    TimeSpan totalTime = new TimeSpan();
                    // A duration of "N/A" counts as zero seconds, so that row adds 0 MB to the
                    // total.
                    if (timeDuration != "N/A")
                    {
                        // Splits on spaces, commas and colons: "1:02:03" gives hour 1, minute 2,
                        // second 3, and "4:05" gives minute 4, second 5.
                        string[] timelength = System.Text.RegularExpressions.Regex.Split(timeDuration, @"[\s,:]+");
                        int h = 0;
                        int min = 0;
                        int sec = 0;
                        if (timelength.Length == 3)
                        {
                            h = Int32.Parse(timelength[0]);
                            min = Int32.Parse(timelength[1]);
                            sec = Int32.Parse(timelength[2]);
                        }
                        else
                        {
                            // Anything other than three parts is read as minutes and seconds; a
                            // single part makes the second index throw.
                            min = Int32.Parse(timelength[0]);
                            sec = Int32.Parse(timelength[1]);
                        }
                        totalTime += TimeSpan.FromHours(h);
                        totalTime += TimeSpan.FromMinutes(min);
                        totalTime += TimeSpan.FromSeconds(sec);
                    }
                    var FsizeData = CalculateSize(totalTime.TotalSeconds, userBitrate, false);
                    listItem.ListOutFileSizeLbl = FsizeData + "MB";
                    // CalculateSize returns a string formatted in the current culture, and parsing
                    // it back in that culture keeps the decimal separator consistent.
                    OutSize += double.Parse(FsizeData);
                }
                // The progress bar maximum stands for the disc capacity in MB; going over it turns
                // the bar red.
                if (OutSize > DVDCaclProgress.Maximum)
                {
                    DVDCaclProgress.Foreground = System.Windows.Media.Brushes.Red;
                }
                else
                {
                    BrushConverter brushConverter = new BrushConverter();
                    Brush brush = (Brush)brushConverter.ConvertFromString("#FF01D328");
                    DVDCaclProgress.Foreground = brush;
                }

                if (OutSize > 0)
                {
                    DVDCaclProgress.Value = OutSize;
                    // For example 4230 MB on a bar with a maximum of 4700 shows "90% (4230MB)",
                    // because the cast truncates 90.0 rather than rounding it.
                    double Calpercent = OutSize / DVDCaclProgress.Maximum * 100;
                    DVDCalcSizeLb.Content = (int)Calpercent + "% (" + OutSize.ToString() + "MB)";
                }
                else
                {
                    DVDCaclProgress.Value = OutSize;
                    DVDCalcSizeLb.Content = "0 MB";
                }
            }
        }

        private void ISOSelectBt_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.FileName = "";
            dlg.Filter = "ISO Fájl (*.iso)|*.iso|Minden fájl (*.*)|*.*";

            if (dlg.ShowDialog() == true)
            {
                DVDPath.Content = dlg.FileName;
                DVDPath.ToolTip = dlg.FileName;
                DVDPathDelButton();
                // Picking an ISO file turns off burning to disc; the two output targets share the
                // single path label.
                DVDWrite.IsEnabled = false;
                StartDVDCreate.IsEnabled = true;
            }
        }

        /// <summary>
        /// The path panel holds two fixed children, and a third slot is the clear button; any
        /// earlier one is removed first so that there is only ever one.
        /// </summary>
        private void DVDPathDelButton()
        {
            System.Windows.Controls.Ribbon.RibbonButton ClearButton = new System.Windows.Controls.Ribbon.RibbonButton();
            if (DVDPathStackPanel.Children.Count > 2)
            {
                DVDPathStackPanel.Children.RemoveAt(DVDPathStackPanel.Children.Count - 1);
            }
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/remove.png", UriKind.Absolute);
            ClearButton.SmallImageSource = bitmap;
            bitmap.EndInit();
            ClearButton.Click += new RoutedEventHandler(DVDFileRemove_Click);
            ClearButton.Width = 20;
            ClearButton.Height = 16;
            DVDPathStackPanel.Children.Add(ClearButton);
            // This leaves the start button disabled, so both callers enable it again after this
            // call returns.
            StartDVDCreate.IsEnabled = false;
        }
        private void DVDFileRemove_Click(object sender, RoutedEventArgs e)
        {
            DVDPath.Content = "";
            // Index 2 is the clear button that DVDPathDelButton added, and it is the only thing
            // that can raise this handler.
            DVDPathStackPanel.Children.RemoveAt(2);
            DVDWrite.IsEnabled = false;
            DVDCreate.BurnDVD = false;
            DVDCreate.DvdDrive = "";
            StartDVDCreate.IsEnabled = false;
        }

        private void CDSelectClick2(object sender, RoutedEventArgs e)
        {
            RibbonMenuItem ribbonMenuItem = (sender as RibbonMenuItem);
            if (DVDPathStackPanel.Children.Count > 2)
            {
                DVDPath.Content = "";
                DVDPathStackPanel.Children.RemoveAt(2);
            }
            DVDPath.Content = ribbonMenuItem.Header;
            DVDPath.ToolTip = ribbonMenuItem.Header;
            DVDPathDelButton();
            DVDWrite.IsEnabled = true;
            // Setting the command and then clearing it straight away leaves no command bound to
            // the burn category.
            DVDWriteCat.Command = ApplicationCommands.Print;
            DVDWriteCat.Command = null;
            DVDCreate.BurnDVD = true;
            // The burner drive is taken from the menu header text, so that header must be the
            // drive identifier that burning expects.
            DVDCreate.DvdDrive = DVDPath.Content.ToString();
            StartDVDCreate.IsEnabled = true;
        }

        private void StartDVD()
        {
            // Leftover authoring output and VOB files from an earlier run are removed; files that
            // cannot be deleted are skipped.
            if (Directory.Exists(temp + "\\rensalix\\DVD\\dvds"))
            {
                var di = new DirectoryInfo(temp + "\\rensalix\\DVD");
                Directory.Delete(temp + "\\rensalix\\DVD\\dvds", true);
                foreach (FileInfo file in di.GetFiles())
                {
                    try
                    {
                        file.Delete();
                    }
                    catch (System.Exception) { }
                }
            }
            DVDCreate dvdCreate = new DVDCreate();
            string infile = "";
            string startIn = "";
            string outFile = "";
            DVDCreateVideosCount = 0;
            UserAbort = false;
            AllFinish = false;
            isDVD = true;
            listcount = listView1.Items.Count;
            for (int i = 0; i < listView1.Items.Count; i++)
            {
                ListviewObjectDVD = (ListViewItemsData)listView1.Items[i];
                // Here the check flag is compared with "True", while download code writes
                // "false"/"true"; the comparison is case-sensitive.
                if (ListviewObjectDVD.ListCheck == "True")
                {
                    DVDCreateVideosCount += 1;
                    infile = ListviewObjectDVD.SourceFilePath;
                    startIn = ListviewObjectDVD.ListTimeLbl;
                    outFile = "video_" + i.ToString() + ".vob";
                    // The output path joins temp with no separator, whereas the cleanup above adds
                    // one, so temp needs to end in a backslash for both to reach the same folder.
                    dvdCreate.DVDEncoding(infile, temp + @"rensalix\DVD\" + outFile, startIn, "", "");
                    // A short pause before reading ConvertID, which DVDEncoding sets as a static
                    // field for the job it started.
                    Thread.Sleep(60);
                    ListviewObjectDVD.ID = DVDCreate.ConvertID;
                    ListviewObjectDVD.ProgressbarMaximumValue = "100";
                    if (DVDCreate.DVDConverting[ListviewObjectDVD.ID])
                    {
                        dvdCreate.ConvertingEnd += new System.EventHandler(EncodeFinish);
                        ListviewObjectDVD.IsEncoding = true;
                        ListviewObjectDVD.CutButtonIcon = "pack://application:,,,/ViennaResources;Component/Images/Pause-Normal.png";
                        ListviewObjectDVD.CutButtonText = "Szünet";
                    }
                }
                // This is attached once per list row, not once per checked item, so DVD_Check may
                // run several times for each progress event.
                dvdCreate.ConvertingData += new System.EventHandler(DVD_Check);
            }
        }

        private void StartDVDCreate_Click(object sender, RoutedEventArgs e)
        {
            StartDVD();
        }

        private void DVD_Check(object s, System.EventArgs e)
        {
            double value = 0;
            int id = Int32.Parse(s.ToString());
            for (int i = 0; i < listView1.Items.Count; i++)
            {
                ListviewObjectDVD = (ListViewItemsData)listView1.Items[i];
                if (ListviewObjectDVD.ListCheck == "True")
                {
                    // This parse uses the invariant culture, unlike the download parse above, and
                    // Percent is written as a whole number.
                    value += double.Parse(ListviewObjectDVD.Percent.TrimEnd('%'), CultureInfo.InvariantCulture);
                    if (id == ListviewObjectDVD.ID)
                    {
                        int data = (int)DVDCreate.DVDProgress[ListviewObjectDVD.ID];
                        ListviewObjectDVD.ProgressbarValue = data.ToString();
                        ListviewObjectDVD.Percent = data.ToString() + "%";
                        ListviewObjectDVD.ListOutFileSizeLbl = DVDCreate.DVDFilesize[ListviewObjectDVD.ID];
                    }
                }
            }
            // The summed percent is divided by the number of checked videos, so the overall bar
            // reaches 100 when each of them reaches 100%.
            MainProgressbar(value, DVDCreateVideosCount);
        }

        /// <summary>
        /// Bitrate is in kbit/s and duration in seconds, and the result is MB as text with two
        /// decimals; for video, 5000 × 60 / 8 / 1024 / 1.048 gives 34.95.
        /// </summary>
        private string CalculateSize(double fullduration, double bitrate, bool IsAudio)
        {
            double outValue = 0;
            if (!IsAudio)
            {
                outValue = bitrate * fullduration / 8 / 1024 / 1.048;
                CalcFileSize = Math.Round(outValue, 2).ToString();
                return CalcFileSize;
            }
            else if (IsAudio)
            {
                // The audio branch divides by 1024 and 8 with no extra factor, so 128 kbit/s for
                // 60 s gives 0.94.
                outValue = ((bitrate * fullduration) / 1024) / 8;
                CalcFileSize = Math.Round(outValue, 2).ToString();
                return CalcFileSize;
            }
            else return CalcFileSize;
        }
        private void StartDVDAuthor(string[] inputFile, string DVDOutput)
        {
            DVDCreate createDVD = new DVDCreate();
            DVDCreate.DVDAuthorPath = RootPath + @"\Codecs\DVDAuthor\dvdauthor.exe";
            DVDCreate.mkisoPath = RootPath + @"\Codecs\ISOBurn\mkisofs.exe";
            createDVD.DVDCreateing(inputFile, DVDOutput);
            createDVD.DVDEncodeData += new System.EventHandler(DVD_AuthorData);
            createDVD.DVDEncodeEnd += new System.EventHandler(DVD_AuthorEnd);
            createDVD.DVDBurnData += new System.EventHandler(DVD_BurnData);
            createDVD.BurningEnd += new System.EventHandler(DVD_BurnEnd);
            // An existing ISO at the chosen path is deleted before the new ISO path is set.
            if (File.Exists(DVDPath.Content.ToString()))
            {
                File.Delete(DVDPath.Content.ToString());
            }
            DVDCreate.DvdISOPath = DVDPath.Content.ToString();
        }
        private void DVD_AuthorData(object s, System.EventArgs e)
        {
            var DVDDoing = new Thread(delegate ()
            {
                progressBar1.IsIndeterminate = true;
            });
        }
        private void DVD_AuthorEnd(object s, System.EventArgs e)
        {
            var DVDDoing = new Thread(delegate ()
            {
                progressBar1.IsIndeterminate = false;
                progressBar1.Maximum = 100;
            });
        }
        private void DVD_BurnData(object s, System.EventArgs e)
        {
            try
            {
                // The percent text comes in with padding and a "%" sign, such as " 42.5%"; text
                // that does not parse is ignored so the burn is not stopped.
                string temp = DVDCreate.DvdISOPercent;
                string Percent = temp.TrimEnd('%').TrimStart(' ');
                MainProgressbar(double.Parse(Percent, CultureInfo.InvariantCulture), 1);
            }
            catch (System.Exception) { }
        }
        private void DVD_BurnEnd(object s, System.EventArgs e)
        {
            try
            {
                MainProgressbar(100, 1);
                if (Directory.Exists(temp + "\\rensalix\\DVD\\dvds"))
                {
                    Directory.Delete(temp + "\\rensalix\\DVD\\dvds", true);
                }
                // The finish dialog must be shown on the UI thread, because burn events are raised
                // elsewhere.
                this.Dispatcher.BeginInvoke(
                (ThreadStart)delegate { DVDFinish(); });
                AllFinish = true;
            }
            catch (System.Exception) { }
        }

        private void DVDFinish()
        {
            WPFTaskDialog Exitmsg = new WPFTaskDialog("Információ", "DVD Videó Kész!", "A Dvd videó ISO vagy Lemezírás elkészült. " + DVDCreate.DvdISOEndSize, WPFTaskDialog.Icons.SecuritySuccess);
            Exitmsg.cancelButton.Content = "OK";
            Exitmsg.Owner = Window.GetWindow(this);
            Exitmsg.TitleImage(WPFTaskDialog.TitleIcons.Info);
            Exitmsg.ShowDialog();
        }

        private void DVDSizeSlide_DragCompleted(object sender, DragCompletedEventArgs e)
        {
            // The encoder takes the bitrate with a "k" suffix, such as "5000k", while the estimate
            // uses the plain number.
            DVDCreate.VideoBitrate = DVDSizeSlide.Value.ToString() + "k"; 
            DVDSizeCalculate(DVDSizeSlide.Value.ToString());
        }

        private void preferredBt_Click(object sender, RoutedEventArgs e)
        {
            DependencyObject dep = (DependencyObject)e.OriginalSource;
            // The click comes from a control inside a row template, so the code walks up the
            // visual tree to find the row it belongs to.
            while ((dep != null) && !(dep is ListViewItem))
            {
                dep = VisualTreeHelper.GetParent(dep);
            }
            if (dep == null)
                return;

            int row = listView1.ItemContainerGenerator.IndexFromContainer(dep);
            ListviewObject = (ListViewItemsData)listView1.Items[row];
            if (URLList != null)
            {
                for (int i = 0; i < URLList.Count; i++)
                {
                    // Rows whose source is one of the web URLs are downloads and get no bitrate
                    // dialog.
                    if (ListviewObject.SourceFilePath.StartsWith(URLList[i]))
                    {
                        return;
                    }
                }
            }
            MyCompress BitrateCalc = new MyCompress();
            if (ListviewObject != null && !ListviewObject.IsEncoding)
            {
                BitrateCalc.FileNameText = ListviewObject.SourceFilePath;
                BitrateCalc.ID = row;
                string VBitrateData;
                if (ListviewObject.VidBitrInfoLbl.Contains(" Mb/s"))
                {
                    // "1.5 Mb/s" becomes "1,5", which is parsed in the current culture and
                    // multiplied by 1024, giving 1536 kbit/s; this works only where the comma is
                    // the decimal separator.
                    VBitrateData = System.Text.RegularExpressions.Regex.Replace(ListviewObject.VidBitrInfoLbl, " Mb/s", "").Replace(" ", string.Empty).Replace('.', ',');
                    double VBR = (double.Parse(VBitrateData) * 1024);
                    VBitrateData = ((int)VBR).ToString();
                }
                else
                {
                    VBitrateData = System.Text.RegularExpressions.Regex.Replace(ListviewObject.VidBitrInfoLbl, " kb/s", "").Replace(" ", string.Empty);
                }
                string ABitrateData = System.Text.RegularExpressions.Regex.Replace(ListviewObject.AudBitrInfoLbl, " kb/s", "").Replace(" ", string.Empty);
                BitrateCalc.VBitrateText = VBitrateData;
                BitrateCalc.ABitrateText = ABitrateData;
                BitrateCalc.FSizeText = ListviewObject.ListOutFileSizeLbl;
                BitrateCalc.DurationText = ListviewObject.FullDurationTime;
                BitrateCalc.Owner = Window.GetWindow(this);
                BitrateCalc.PreferredAvailable += Preferred_TextAvailable;
                BitrateCalc.ShowDialog();
            }
        }

        /// <summary>
        /// ID is the row index that was handed to the dialog, so the list must not be reordered
        /// while the dialog is open.
        /// </summary>
        void Preferred_TextAvailable(string VBitrateData, string ABitrateData,
            string resolution, string Fsize, int ID)
        {
            ListviewObject = (ListViewItemsData)listView1.Items[ID];
            ListviewObject.VBitrate = VBitrateData;
            ListviewObject.ABitrate = ABitrateData;
            ListviewObject.ListOutFileSizeLbl = Fsize;
            ListviewObject.Resolution = resolution;
            listView1.Items.Refresh();
        }
    }
}
