/*
 * Helper methods of the main control that cover setup, shutdown and job bookkeeping. Settings.ini
 * supplies the output folder, update notice, language and background colour, and ClosingWindow
 * writes the folder and last preset back before stopping the timers and deleting the rensalix temp
 * folder. The history file and language list fill the application menu, and two thumbnail buttons
 * reuse the convert and download handlers. Update, download-progress, encode and tick events are
 * marshalled onto the dispatcher. EncodeEnd finishes one job and then starts the next checked one,
 * starts DVD authoring, or runs the end-of-batch steps.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Ribbon;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shell;
using RensaLix.Forms;
using ViennaConv;

namespace RensaLix
{
    public partial class MainControl : System.Windows.Controls.UserControl
    {
        // Settings the screen restores at start: output folder and update notice.
        private void SettingsLoad()
        {
            TargetTb.Text = ini.IniReadValue("Settings", "TargetFolder");
            // An empty or missing TargetFolder falls back to the desktop path with a trailing
            // backslash.
            if (TargetTb.Text == "" || TargetTb.Text == null)
            {
                TargetTb.Text = desktop + "\\";
            }
            // Only the exact value "0" turns the notice on; a missing key or any other value
            // leaves it off.
            UpdateNotify = ini.IniReadValue("Updates", "UpdateNotify") == "0";
        }

        // Win7 and NormalWindow call this when they close.
        public void ClosingWindow()
        {
            // The regular closing handler runs first with fresh, uncancelled args, and their
            // Cancel value is not read afterwards.
            viennaMain_Closing(this, new CancelEventArgs());
            ini.IniWriteValue("Settings", "TargetFolder", TargetTb.Text);
            SettingsPreload.LastPresetSave(SelectedPresetIcon, presetsText.Content == null ? "" : presetsText.Content.ToString());
            CloseCBViewer();
            CPUTimer.Stop();
            DownScheduleStart.Stop();
            ni.Visible = false;
            // Temp deletion comes last, after every other shutdown step.
            DeleteTemp();
        }

        private void TempFolderCreate()
        {
            // temp is joined without a separator, so it must end with one. CreateDirectory also
            // makes the rensalix parent and does nothing if the folder already exists.
            Directory.CreateDirectory(temp + "rensalix\\DVD");
        }

        private void DeleteTemp()
        {
            // Any failure while deleting is swallowed so that closing still completes.
            try
            {
                if (Directory.Exists(temp + "rensalix"))
                {
                    Directory.Delete(temp + "rensalix", true);
                }
            }
            catch (Exception)
            {
            }
        }

        // The file history as buttons in the application menu; a click adds the file (or link) again.
        private void RecentFilesAdding()
        {
            recentFileItems.Items.Clear();
            if (!File.Exists(RootPath + "\\Configs\\FileHistory.txt"))
                return;
            // Blank lines are skipped and the order is reversed, so the last line written to the
            // history shows first.
            foreach (string recent in File.ReadLines(RootPath + "\\Configs\\FileHistory.txt").Where(l => l != "").Reverse())
            {
                Button item = new Button();
                item.Style = (Style)Application.Current.Resources["RibbonStyleButton"];
                item.Content = Path.GetFileName(recent);
                item.ToolTip = recent;
                item.Tag = recent;
                item.Click += RecentItem_Click;
                recentFileItems.Items.Add(item);
            }
        }

        private void RecentItem_Click(object sender, RoutedEventArgs e)
        {
            string recent = ((Button)sender).Tag.ToString();
            // Links go back through the URL path and existing files are added again. A path that
            // no longer exists on disk is removed from the history instead.
            if (recent.StartsWith("http://") || recent.StartsWith("https://"))
            {
                FirstURLADD(recent);
            }
            else if (File.Exists(recent))
            {
                AddFiles(new string[] { recent });
            }
            else
            {
                RecentItemRemove(recent);
            }
        }

        // A language of the application menu; the choice is kept in Settings.ini.
        private void LanguageAdd(string name, string icon, string culture)
        {
            RibbonApplicationMenuItem language = new RibbonApplicationMenuItem();
            language.Header = name;
            language.Tag = culture;
            // The icon path is appended to RootPath, and a missing icon only leaves the item
            // without an image.
            if (File.Exists(RootPath + icon))
            {
                language.ImageSource = new BitmapImage(new Uri(RootPath + icon));
            }
            // The click only stores the culture; nothing here switches the language of the running
            // screen.
            language.Click += (s, e) => ini.IniWriteValue("Settings", "Language", culture);
            LanguageRibbonMenu.Items.Add(language);
        }

        // Convert and download buttons on the taskbar thumbnail.
        private void TaskbarControl()
        {
            ThumbButtonInfo convert = new ThumbButtonInfo();
            convert.Description = "Konvertálás";
            convert.ImageSource = new BitmapImage(new Uri("pack://application:,,,/ViennaResources;Component/Images/Convert24.png"));
            // Both thumbnail buttons pass null event args, so ConvertButton_Click and
            // DownloadButton_Click must not rely on e.
            convert.Click += (s, e) => ConvertButton_Click(s, null);
            ThumbButtonInfo download = new ThumbButtonInfo();
            download.Description = "Letöltés";
            download.ImageSource = new BitmapImage(new Uri("pack://application:,,,/ViennaResources;Component/Images/media_down.png"));
            download.Click += (s, e) => DownloadButton_Click(s, null);
            TaskBarItems.ThumbButtonInfos.Add(convert);
            TaskBarItems.ThumbButtonInfos.Add(download);
        }

        private void SearchComplette(object s, EventArgs e)
        {
            if (Updates.AvailableNewVersionVienna)
            {
                // The notice is queued on the control's dispatcher rather than shown on the thread
                // that raised the event.
                this.Dispatcher.BeginInvoke(new ThreadStart(() => ErrorMessages("Új verzió érhető el: " + Updates.AvailableVersion, "Frissítés", 20)));
                // The updater opens once, for the check made at start ("0" is the Settings
                // window's "Értesítés").
                if (UpdateNotify && !Updates.UpdateNoCheck)
                {
                    // The flag is cleared before queueing, so a later completion event does not
                    // open the updater again.
                    UpdateNotify = false;
                    this.Dispatcher.BeginInvoke(new ThreadStart(() => Updates.UpdateMessage(Window.GetWindow(this))));
                }
            }
        }

        private void YTDownloadProgress(object s, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(new ThreadStart(() => StatusLabel.Content = Updates.YoutubeDownloadProgressString));
        }

        private void CPUTimer_Tick(object sender, EventArgs e)
        {
            try
            {
                // The reading is truncated, not rounded: 37.8 shows as "CPU: 37%". A failing
                // counter read is swallowed and the timer keeps ticking.
                CPULabel.Content = "CPU: " + (int)cpuCounter.NextValue() + "%";
            }
            catch (Exception)
            {
            }
        }

        private void VolumeMeterTimer_Tick(object sender, EventArgs e)
        {
            if (RecDevice == null)
                return;
            // Peak values are scaled by 100 for the meters. A device reporting a single channel
            // drives both meters from channel 0.
            var peaks = RecDevice.AudioMeterInformation.PeakValues;
            VolumeL.Value = peaks[0] * 100;
            VolumeR.Value = (peaks.Count > 1 ? peaks[1] : peaks[0]) * 100;
        }

        private void warnclose_Tick(object sender, EventArgs e)
        {
            // The timer stops itself, so the error panel hides once per start.
            warnclose.Stop();
            ErrorPanel.Visibility = Visibility.Collapsed;
        }

        private void ListViewItemsCounter()
        {
            // The empty-list border is shown exactly when the list has no items.
            ListBorderVisible(listView1.Items.Count == 0);
            CheckedCounter();
        }

        // 0: default (blue) background, 1: gray.
        private void BackgroundColors(int color)
        {
            // Any value other than 1 selects BlueBg, and the value is stored exactly as passed.
            Background = (Brush)Application.Current.Resources[color == 1 ? "GrayBg" : "BlueBg"];
            ini.IniWriteValue("Settings", "Color", color.ToString());
        }

        // A video bitrate for the source's width, never above the source's own bitrate.
        private string AutoVBitrate(int sourceBitrate, int width)
        {
            // For width 1920 and a source of 6000, Math.Min(6000, 8000) returns "6000k". For width
            // 1000 the 720 tier gives min(source, 2500).
            int bitrate = width >= 3840 ? 16000 : width >= 1920 ? 8000 : width >= 1280 ? 5000 : width >= 720 ? 2500 : 1000;
            return Math.Min(sourceBitrate, bitrate) + "k";
        }

        // value: summed progress of count items (count 0 clears it).
        private void MainProgressbar(double value, int count)
        {
            this.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                // The value is averaged over count and then scaled to the bar's Maximum. For
                // example, 150 over 3 items gives 50, which is 50% when Maximum is 100.
                double progress = count > 0 ? value / count : 0;
                progressBar1.Value = progress;
                ProgressHead(progressBar1.Maximum > 0 ? (int)(progress / progressBar1.Maximum * 100) : 0);
            }));
        }

        private void ProgressbarUpdate(double value)
        {
            // DVD progress is averaged over the number of videos being prepared for the DVD.
            MainProgressbar(value, DVDCreateVideosCount);
        }

        // Tabs carry "IsSelected" in their Tag while they are the main menu.
        private void ClearMainMenu()
        {
            ConvertTab.Tag = "";
            DVDCreateTab.Tag = "";
            DownloadTab.Tag = "";
        }

        private void SelectedMainMenu(RibbonTab tab)
        {
            tab.Tag = "IsSelected";
            tab.IsSelected = true;
        }

        // The radio hides the main window the way the sound recorder does, and brings it back on close.
        private void OnlineRadio()
        {
            var frmRadio = new CalbeRio();
            frmRadio.TextAvailable += ClosedRadioControl;
            frmRadio.Show();
            // The window is minimized and then hidden, and isNormalWindow records that state. The
            // radio's TextAvailable event is hooked to ClosedRadioControl.
            Window.GetWindow(this).WindowState = WindowState.Minimized;
            ni.Visible = true;
            Window.GetWindow(this).Hide();
            isNormalWindow = false;
        }

        // One encode (convert or DVD) ended: s is its job ID.
        private void EncodeFinish(object s, EventArgs e)
        {
            // s is unboxed to int, so a sender that is not a boxed int throws
            // InvalidCastException.
            int id = (int)s;
            this.Dispatcher.BeginInvoke(new ThreadStart(() => EncodeEnd(id)));
        }

        private void EncodeEnd(int id)
        {
            bool encoding = false;
            // The loop finishes the matching job and also ORs every item's IsEncoding, so
            // afterwards encoding says whether any job is still running.
            for (int i = 0; i < listView1.Items.Count; i++)
            {
                ListViewItemsData item = (ListViewItemsData)listView1.Items[i];
                // The IsEncoding test turns a second end event for the same ID into a no-op.
                if (item.ID == id && item.IsEncoding)
                {
                    item.IsEncoding = false;
                    item.ProgressbarValue = "100";
                    item.Percent = "100%";
                    item.StatusIcon = "pack://application:,,,/ViennaResources;Component/Images/status_done.png";
                    item.CutButtonIcon = "pack://application:,,,/ViennaResources;Component/Images/cutMenuIcon.png";
                    item.CutButtonText = "Szerkesztés";
                    // In DVD mode items stay checked, because the checked items later choose the
                    // VOBs. EncodingCount is only adjusted for conversions.
                    if (!isDVD)
                    {
                        item.ListCheck = "false";
                        EncodingCount--;
                        if (FFMPEG.FFMpegCommands.ContainsKey(id))
                            convertInfoLabel = FFMPEG.FFMpegCommands[id];
                    }
                }
                encoding |= item.IsEncoding;
            }
            if (isDVD)
            {
                if (!encoding)
                {
                    // The VOB index is the item's position in the whole list, not among the
                    // checked items: checked items at positions 0 and 2 give video_0.vob and
                    // video_2.vob.
                    string[] vobs = listView1.Items.Cast<ListViewItemsData>()
                        .Select((item, i) => new { item, i })
                        .Where(x => x.item.ListCheck == "True")
                        .Select(x => temp + @"rensalix\DVD\video_" + x.i + ".vob").ToArray();
                    // isDVD is cleared before authoring starts, so later end events take the
                    // conversion path.
                    isDVD = false;
                    StartDVDAuthor(vobs, temp + @"rensalix\DVD\dvds");
                }
                return;
            }
            if (listView1.Items.Cast<ListViewItemsData>().Any(x => x.ListCheck == "True" && !x.IsEncoding) && !UserAbort)
            {
                // Each Converting call makes a new FFMPEG, whose end and progress events are hooked
                // only while StartedEncode is false.
                StartedEncode = false;
                Converting();
            }
            else if (!encoding)
            {
                // This branch runs only when no checked item is waiting, or the user aborted, and
                // no job is still encoding.
                AllFinish = true;
                StartedEncode = false;
                elapsedTime.Stop();
                elapsedTime.Reset();
                ProgressHead(100);
                new NotificationWindow { MoreText = "Konvertálás kész" }.Show();
                // Shut command 6 closes the host window, as the join's end does.
                if (shutcommand == 6)
                {
                    Window.GetWindow(this).Close();
                }
                else if (shutcommand > 0)
                {
                    // Other positive codes go to WindowsEvent.AfterEvents, while zero or negative
                    // codes do nothing.
                    WindowsEvent.AfterEvents(shutcommand);
                }
            }
        }
    }
}
