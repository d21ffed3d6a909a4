using System;
using System.Linq;
using System.Xml.Linq;
using System.Threading;
using System.ComponentModel;
using System.IO;
using System.Drawing;
using System.Collections;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Microsoft.Win32;
using MessageBox = System.Windows.MessageBox;
using Image = System.Windows.Controls.Image;
using Binding = System.Windows.Data.Binding;
using ComboBox = System.Windows.Controls.ComboBox;
using UserControl = System.Windows.Controls.UserControl;
using Control = System.Windows.Controls.Control;
using Label = System.Windows.Controls.Label;
using TextBox = System.Windows.Controls.TextBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;
using MouseButtonEventArgs = System.Windows.Input.MouseButtonEventArgs;
using Path = System.IO.Path;
using RensaLixYoutube;
using System.Windows.Media.Animation;
using System.Windows.Controls.Ribbon;
using ViennaConv;
using System.Windows.Interop;
using MediaInfoLib;
using ViennaDown;
using System.ComponentModel.Design;
using JalsaNia.Control;
using NAudio.CoreAudioApi;
using WinForm = System.Windows.Forms;

namespace JalsaNia
{
    public partial class MainControl : UserControl
    {
        #region "Presets"

        /// <summary>
        /// Loads the preset named by presetsText from Configs\presets.xml, restricted to the given
        /// category, and pushes its values into both SettingsPreload (display names) and the static
        /// FFMPEG settings (the attribute values that go to the encoder). Nothing happens until
        /// LoadedWindow is true and a preset is shown. The file is reloaded from disk on every
        /// call, so edits to it apply without a restart.
        /// </summary>
        private void presetsAdd(string ext, string category)
        {
            if (LoadedWindow)
            {
                if (presetsText.Content != null)
                {
                    string fName = RootPath + "\\Configs\\presets.xml";
                    xdoc = XDocument.Load(fName);
                    string presetSelect = presetsText.Content.ToString();

                    // presetButtonChanged stays true for the whole apply and is cleared once the
                    // loop ends, so handlers fired by the UI changes below can tell that a preset
                    // load caused them rather than the user.
                    presetButtonChanged = true;

                    if (presetSelect != null)
                    {
                        // Only PresetList entries whose PresetType equals the category are
                        // considered. An entry with no PresetType element throws here.
                        IEnumerable<XElement> presetList =
                            from preElement in xdoc.Root.Descendants("PresetList")
                            where (string)preElement.Element("PresetType").Value == category
                            select preElement;
                         
                        foreach (XElement presetXML in presetList)
                         {
                            // A matching name applies that preset. If several presets in the
                            // category share a name, each one is applied in turn and the last one
                            // wins.
                            if (presetXML.Element("PresetName").Value == presetSelect)
                            {
                                if (presetXML.Element("PresetIcon") != null)
                                { 
                                     var url = new BitmapImage(); 
                                     url.BeginInit(); 
                                     // The icon path stored in the preset is relative, so RootPath
                                     // is prefixed to it. Tag keeps the unprefixed value for later
                                     // use.
                                     url.UriSource = new Uri(RootPath + presetXML.Element("PresetIcon").Value); 
                                     url.EndInit(); 
                                     SelectedPresetIcon.Source = url; 
                                     SelectedPresetIcon.Tag = presetXML.Element("PresetIcon").Value; 
                                }
                                if (presetXML.Element("Vcodecs") != null)
                                {
                                    SettingsPreload.VcodecsName = presetXML.Element("Vcodecs").Value;
                                    // Each optional element carries two values: the element text
                                    // is the label shown to the user, and its first attribute is
                                    // the value FFMPEG receives. An element that is present but
                                    // has no attribute throws. A missing element leaves the
                                    // previous FFMPEG value in place.
                                    FFMPEG.VCodec = presetXML.Element("Vcodecs").FirstAttribute.Value;
                                }
                                if (presetXML.Element("Acodecs") != null)
                                {
                                    SettingsPreload.AcodecsName = presetXML.Element("Acodecs").Value;
                                    FFMPEG.ACodec = presetXML.Element("Acodecs").FirstAttribute.Value;
                                }
                                if (presetXML.Element("Container") != null)
                                {
                                    SettingsPreload.ContainerName = presetXML.Element("Container").Value;
                                    FFMPEG.Extension = presetXML.Element("Container").FirstAttribute.Value;
                                }
                                if (presetXML.Element("Resolution") != null)
                                {
                                    SettingsPreload.ResolutionName = presetXML.Element("Resolution").Value;
                                    FFMPEG.Resolution = presetXML.Element("Resolution").FirstAttribute.Value;
                                }
                                if (presetXML.Element("VBitrate") != null)
                                {
                                    RibbonGalleryItem vBit = new RibbonGalleryItem();
                                    vBit.Content = presetXML.Element("VBitrate").Value;
                                    vBit.Tag = presetXML.Element("VBitrate").FirstAttribute.Value;
                                    SettingsPreload.VBitrateName = presetXML.Element("VBitrate").Value;
                                    FFMPEG.VBitrate = presetXML.Element("VBitrate").FirstAttribute.Value;
                                }
                                if (presetXML.Element("ABitrate") != null)
                                {
                                    SettingsPreload.ABitrateName = presetXML.Element("ABitrate").Value;
                                    FFMPEG.ABitrate = presetXML.Element("ABitrate").FirstAttribute.Value;
                                }
                                if (presetXML.Element("ASample") != null)
                                {
                                    SettingsPreload.ASampleName = presetXML.Element("ASample").Value;
                                    FFMPEG.Asample = presetXML.Element("ASample").FirstAttribute.Value;
                                }
                                if (presetXML.Element("AChannel") != null)
                                {
                                    SettingsPreload.AChannelName = presetXML.Element("AChannel").Value;
                                    FFMPEG.AChannels = presetXML.Element("AChannel").FirstAttribute.Value;
                                }
                                // Unlike the optional elements above, CopyVCodecs, CopyACodecs,
                                // OnlyAudio, DisableAudio and AscpetRatio must exist in every
                                // matched preset; if one is absent, .Value throws.
                                if (presetXML.Element("CopyVCodecs").Value == "true")
                                {
                                    FFMPEG.copyvideocodecs = true;
                                }
                                else
                                    FFMPEG.copyvideocodecs = false;

                                // Only the exact texts "true" and "false" change copyaudiocodecs.
                                // Any other text keeps the current value, whereas copyvideocodecs
                                // falls back to false.
                                if (presetXML.Element("CopyACodecs").Value == "true")
                                {
                                    FFMPEG.copyaudiocodecs = true;
                                }
                                else if (presetXML.Element("CopyACodecs").Value == "false")
                                {
                                    FFMPEG.copyaudiocodecs = false;
                                }
                                if (presetXML.Element("OnlyAudio").Value == "true")
                                {
                                    FFMPEG.disable_video = true;
                                }
                                else if (presetXML.Element("OnlyAudio").Value == "false")
                                {
                                    FFMPEG.disable_video = false;
                                }
                                if (presetXML.Element("DisableAudio").Value == "true")
                                {
                                    FFMPEG.disable_audio = true;
                                }
                                else
                                    FFMPEG.disable_audio = false;

                                // The two aspect buttons are set independently. Any ratio other
                                // than "16:9" or "4:3" clears both.
                                if (presetXML.Element("AscpetRatio").Value == "16:9")
                                {
                                    asceptwBt.IsChecked = true;
                                }
                                else
                                {
                                    asceptwBt.IsChecked = false;
                                }
                                if (presetXML.Element("AscpetRatio").Value == "4:3")
                                {
                                    asceptsBt.IsChecked = true;
                                }
                                else
                                {
                                    asceptsBt.IsChecked = false;
                                }
                            }
                            // CodecsLabels runs once for every preset in the category, not only
                            // for the match. LoadedWindow is dropped around the call so that
                            // selection handlers it triggers do not re-enter presetsAdd, and it
                            // must be restored afterwards or later preset changes are ignored.
                            LoadedWindow = false;
                            CodecsLabels();
                            LoadedWindow = true;
                        } 
                    }
                    presetButtonChanged = false;

                }
            }
        }
        #endregion

        #region "Hardveres gyorsítás"

        /// <summary>
        /// Copies hardware acceleration settings into FFMPEG. The ini flags can only switch the
        /// OpenCL and interlace options on; a value other than "true" leaves whatever was already
        /// set.
        /// </summary>
        private void HWAccel()
        {
            if (ini.IniReadValue("HWAcc", "HWInterlacedDV") == "true")
            {
                FFMPEG.HWInterlacedDV = true;

                // Scan order and method are read only for interlace type "2". A missing or
                // non-numeric entry makes Int32.Parse throw.
                if (ini.IniReadValue("HWAcc", "InterlaceType") == "2")
                {
                    FFMPEG.InterlacedScanOrder = Int32.Parse(ini.IniReadValue("HWAcc", "InterlaceOrder"));
                    FFMPEG.InterlacedScanMethod = Int32.Parse(ini.IniReadValue("HWAcc", "InterlaceMethod"));
                }
            }
            if (ini.IniReadValue("HWAcc", "Openclx264") == "true")
            {
                FFMPEG.HWOpenCLX264 = true;
            }
            if (ini.IniReadValue("HWAcc", "Openclx265") == "true")
            {
                FFMPEG.HWOpenCLX265 = true;
            }

            // These come from SettingsPreload rather than the ini, so they are overwritten on
            // every call, whether true or false.
            FFMPEG.HWDxVa2 = SettingsPreload.dxva2Set;
            FFMPEG.HWIntelQSync = SettingsPreload.qsvSet;
            FFMPEG.HWCuda = SettingsPreload.cudaSet;
            FFMPEG.HWNvenc = SettingsPreload.nvencSet;
            FFMPEG.HWAMDvce = SettingsPreload.amdvceSet;
        }
        #endregion

        #region "Felvételek"

        private void ARecCodecSel_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        private void ARecBitrateSel_SelectionChanged(object sender, RoutedPropertyChangedEventArgs<object> e)
        {
        }

        #endregion

        #region "Video és zene lista megjelenités és indítása"

        /// <summary>
        /// Opens the player for the list row under the click. The row is found by walking up the
        /// visual tree from the clicked element; a click outside any ListViewItem is ignored.
        /// </summary>
        private void ListImageThumbnail_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            DependencyObject itemSource = (DependencyObject)e.OriginalSource;
            while (itemSource != null && !(itemSource is ListViewItem))
            {
                itemSource = VisualTreeHelper.GetParent(itemSource);
            }
            if (itemSource == null)
            {
                return;
            }

            int itemIndex = listView1.ItemContainerGenerator.IndexFromContainer(itemSource);
            ListviewObject = (ListViewItemsData)listView1.Items[itemIndex];
            VideoPlayer player = new VideoPlayer();

            if (ListviewObject != null)
            {
                player.FileNameText = ListviewObject.SourceFilePath;
                // Cut points are passed to the player only if either a start or an end cut label
                // is set, so an uncut file plays in full.
                if (ListviewObject.ListEndCutLbl != "" || ListviewObject.ListStartCutLbl != "")
                {
                    player.ExistCutTotal = ListviewObject.FullDurationTime;
                    player.ExistCutStart = ListviewObject.ListStartCutLbl;
                    player.ExistCutEnd = ListviewObject.ListEndCutLbl;
                }
                player.Show();
            }
        }
        #endregion

        #region "Video egyesítése és vágása"

        /// <summary>
        /// Joins every list item, checked or not, in list order into one file through FFMPEG.
        /// </summary>
        private void VideoJoinBt_Click(object sender, RoutedEventArgs e)
        {
            if (listView1.Items.Count > 0)
            {
                FFMPEG.MediaJoinList = new List<string>(listView1.Items.Count);
                String[] firstItemFile = new String[listView1.Items.Count];
                String ext = "";
                MediaInfo medInfo = new MediaInfo();
                Boolean AmvCheck = false;

                for (int i = 0; i < listView1.Items.Count; i++)
                {
                    ListviewObject = (ListViewItemsData)listView1.Items[i];
                    FFMPEG.MediaJoinList.Add(ListviewObject.SourceFilePath.ToString());

                    firstItemFile[i] = ListviewObject.SourceFilePath;

                    // The save filter uses the extension of the last item in the list. For
                    // example, if the last item is "b.mkv", the filter reads "MKV Fájl|*.mkv".
                    ext = Path.GetExtension(ListviewObject.SourceFilePath);

                    medInfo.Open(Path.GetFullPath(ListviewObject.SourceFilePath));
                    String mediaInfolist = medInfo.Get(StreamKind.General, 0, MedInfoDur);

                    // If any single file reports no video bitrate and no video codec, the whole
                    // join is run in AMV mode.
                    if (medInfo.Get(StreamKind.Video, 0, MedInfoVBitr) == "" && medInfo.Get(StreamKind.Video, 0, MedInfoVCod) == "")
                    {
                        AmvCheck = true;
                    }
                }

                SaveFileDialog saveFileDialog1 = new SaveFileDialog();
                saveFileDialog1.FileName = "";
                saveFileDialog1.Filter = ext.TrimStart('.').ToUpper() + " Fájl|*" + ext + "|Minden fájl (*.*)|*.*";

                if (saveFileDialog1.ShowDialog() == true)
                {
                    FFMPEG.ffmpegPath = RootPath + "\\Codecs\\FFMpeg\\ffmpeg.exe";
                    FFMPEG ffmpeg = new FFMPEG();
                    ffmpeg.MediaJoin(saveFileDialog1.FileName, AmvCheck);
                    // ConvertingEnd is subscribed after MediaJoin returns. This ordering is only
                    // sound if MediaJoin starts the work asynchronously; otherwise the end event
                    // could fire before the handler exists.
                    ffmpeg.ConvertingEnd += new EventHandler(JoinFinish);

                    VideoJoinButton = true;

                    // The progress maximum is read for the ConvertID current right after
                    // MediaJoin, so it must already have been set by that call.
                    progressBar1.Maximum = FFMPEG.FFProgressMax[FFMPEG.ConvertID];
                    // IsEnabled doubles as a guard: the Tick handler is attached only when the
                    // timer is not running, which stops the same handler from being added twice
                    // during one join. Each later join after a stop does add it again.
                    if (JoinTimer.IsEnabled == false)
                    {
                        JoinTimer.IsEnabled = true;
                        JoinTimer.Tick += new EventHandler(JoinTimer_Tick);
                        JoinTimer.Interval = new TimeSpan(0, 0, 0, 0, 100);
                        JoinTimer.Start();
                    }

                    if (!elapsedTime.IsRunning)
                    {
                        elapsedTime.Start();
                    }
                }
            }

        }

        /// <summary>
        /// ConvertingEnd may be raised off the UI thread, so the UI work is marshalled to the
        /// dispatcher.
        /// </summary>
        private void JoinFinish(object s, EventArgs e)
        {

            this.Dispatcher.BeginInvoke((ThreadStart)(() => JoinAllFinish()));
        }

        private void JoinAllFinish()
        {

            JoinTimer.Stop();
            JoinTimer.IsEnabled = false;

            MainProgressbar(0, 0);

            // Shut command 6 closes the host window. Any other value is handed to
            // WindowsEvent.AfterEvents.
            if (shutcommand == 6)
            {
                Window window = Window.GetWindow(this);
                window.Close();
            }
            else
            {
                WindowsEvent.AfterEvents(shutcommand);
            }

            String hoursL = "";
            String minutesL = "";

            // Hours and minutes appear only when they are non-zero; seconds always appear. For
            // example, 1:05:09 reads "1 óra 5 perc 9 másodperc".
            if (alltimes.Hours > 0)
            {
                hoursL = alltimes.Hours + " óra ";
            }
            if (alltimes.Minutes > 0)
            {
                minutesL = alltimes.Minutes + " perc ";
            }

            // The completion dialog is shown only when the join button started the run, and the
            // flag is cleared so that other conversions that reuse this path stay silent.
            if (VideoJoinButton)
            {
                WPFTaskDialog Joindialog = new WPFTaskDialog("Információ", "Egyesítés Kész!",
                             "Az egyesítés befejeződött " + hoursL + minutesL + alltimes.Seconds + " másodperc alatt.",
                             WPFTaskDialog.Icons.SecuritySuccess);

                Joindialog.cancelButton.Content = "OK";
                Joindialog.Owner = Window.GetWindow(this);
                Joindialog.TitleImage(WPFTaskDialog.TitleIcons.Info);
                Joindialog.ShowDialog();

                VideoJoinButton = false;
            }

            // Reset already stops the stopwatch and zeroes it, so the next run starts counting
            // from zero.
            elapsedTime.Reset();
            elapsedTime.Stop();

            UserAbort = false;
        }

        private void JoinTimer_Tick(object sender, EventArgs e)
        {
            // Progress is updated only after FFMPEG has posted an entry for the current ConvertID,
            // which avoids a KeyNotFoundException on early ticks.
            if (FFMPEG.FFProgress.ContainsKey(FFMPEG.ConvertID))
            {
                MainProgressbar(FFMPEG.FFProgress[FFMPEG.ConvertID], 1);
            }
            alltimes = elapsedTime.Elapsed;
            TimerLabel.Content = alltimes.ToString(@"hh\:mm\:ss");
        }
        #endregion

        #region "Hang listára analizálás"

        private void MusicFiles(Boolean IsMusic)
        {
            if (IsMusic)
            {
                onlyaudioCb.IsChecked = true;
                FFMPEG.disable_video = true;
            }
            else
            {
                onlyaudioCb.IsChecked = false;
                FFMPEG.disable_video = false;
            }
        }
        #endregion

        #region "Checkbox ellenőrzése stb."

        void ListCheckName_Checked(object sender, RoutedEventArgs e)
        {
            CheckedCounter();
        }

        void ListCheckName_Unchecked(object sender, RoutedEventArgs e)
        {
            CheckedCounter();
        }

        /// <summary>
        /// Counts rows whose ListCheck is the string "True", shows "total/checked" in the status
        /// bar, and caches both counts in listcount and checkedcounter. An empty list shows the
        /// waiting text instead.
        /// </summary>
        int CheckedCounter()
        {
            int checkCounter = 0;
            for (int i = 0; i < listView1.Items.Count; i++)
            {
                ListviewObject = (ListViewItemsData)listView1.Items[i];
                if (ListviewObject.ListCheck == "True")
                {
                    checkCounter++;
                }
            }

            StatusLabel.Content = "Lista: " + listView1.Items.Count + "/" + checkCounter;
            listcount = listView1.Items.Count;
            checkedcounter = checkCounter;
            if (listView1.Items.Count == 0)
            {
                StatusLabel.Content = "Várakozik...";
            }
            return checkCounter;
        }
        #endregion 

        #region "Rögzítés"

        private void RecordingTimer_Tick(object sender, EventArgs e)
        {
            RecordingLenghtText.Text = FFMPEG.AudioRecordLenght;
            RecordingSizeText.Text = FFMPEG.AudioRecordFileSize;
        }

        /// <summary>
        /// Starts audio recording to the chosen file. The codec selection also decides which filter
        /// is preselected in the save dialog; a codec outside the four known ones leaves the
        /// default filter.
        /// </summary>
        private void recStart_Click(object sender, RoutedEventArgs e)
        {
           
            FFMPEG ffmpeg = new FFMPEG(); ;
            FFMPEG.AudioRecBitrate = ARecBitrateSel.SelectedValue.ToString();
            FFMPEG.AudioRecCodecs = ARecCodecSel.SelectedValue.ToString();

            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Filter  = "MPEG audio layer 3 (*.mp3)|*.mp3|Alac (M4A) (*.m4a)|*.m4a|AC-3 (*.ac3)|*.ac3|Microsoft WMA (*.wma)|*.wma";

            if (ARecCodecSel.SelectedValue.ToString() == "mp3")
            {
                saveFileDialog1.FilterIndex = 1;
            }
            if (ARecCodecSel.SelectedValue.ToString() == "alac")
            {
                saveFileDialog1.FilterIndex = 2;
            }
            if (ARecCodecSel.SelectedValue.ToString() == "ac3")
            {
                saveFileDialog1.FilterIndex = 3;
            }
            if (ARecCodecSel.SelectedValue.ToString() == "wmav2")
            {
                saveFileDialog1.FilterIndex = 4;
            }

            if (saveFileDialog1.ShowDialog() == true)
            {
                ffmpeg.AudioRecord (saveFileDialog1.FileName, ARecSel.SelectedValue.ToString());


                recStart.IsEnabled = false;
                recStop.IsEnabled = true;

                VolumeMeter.Start();
                // AudioRecEnd is attached to this new FFMPEG instance each time, so each start
                // adds its own handler.
                ffmpeg.AudioRecEnd += new EventHandler(recCapEnd);
                // Tick is attached again on every start, so after several recordings the handler
                // runs several times per tick.
                RecordingTimer.Tick += new EventHandler(RecordingTimer_Tick);
                RecordingTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
                RecordingTimer.Start();
                RecordingStateText.Text = "Hangfelvétel!";

            }

            // The recording device is looked up whether or not the dialog was confirmed. Device
            // names are cut to the length of the selected name, so a selection matches any device
            // whose name starts with it; if several match, the last one wins.
            MMDeviceCollection devDevice = devEnum.EnumerateAudioEndPoints(DataFlow.All, DeviceState.Active);

            for (int i = 0; i < devDevice.Count; i++)
            {
                string devicename = devDevice[i].FriendlyName;
                if (devicename.Length >= ARecSel.SelectedValue.ToString().Length)
                {
                    devicename = devicename.Substring(0, ARecSel.SelectedValue.ToString().Length);
                }
                if (devicename != "")
                {
                    if (devicename == ARecSel.SelectedValue.ToString())
                    {
                        RecDevice = devDevice[i];
                    }
                }
            }
        }

        /// <summary>
        /// Stopping goes through a fresh FFMPEG instance, so AudioRecStop must act on shared state
        /// rather than on the instance that started the recording.
        /// </summary>
        private void recStop_Click(object sender, RoutedEventArgs e)
        {
            FFMPEG ffmpeg = new FFMPEG();
            ffmpeg.AudioRecStop();

            recStart.IsEnabled = true;
            recStop.IsEnabled = false;

            VolumeMeter.Stop();
            RecordingTimer.Stop();
            RecordingStateText.Text = "Leállítva";

            VolumeL.Value = 0;
            VolumeR.Value = 0;

        }

        private void convertInfoLabelMenuitem_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Clipboard.SetText(convertInfoLabel.Text);
        }



        /// <summary>
        /// Starts screen capture. An empty audio selection disables audio capture for the
        /// recording.
        /// </summary>
        private void recCapStart_Click(object sender, RoutedEventArgs e)
        {
            FFMPEG ffmpeg = new FFMPEG();
            FFMPEG.VideoRecBitrate = VRecBitrateSel.SelectedValue.ToString();
            FFMPEG.VideoRecCodecs = VRecCodecSel.SelectedValue.ToString();

            if (ARecSel.SelectedValue == "")
            {
                FFMPEG.VideoRecAudioDisable = true;
            }

            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Filter = "H.264 Avi videó (*.avi)|*.avi|H.265 Avi videó (*.avi)|*.avi|Mpeg 4 (*.mp4)|*.mp4|Matroska file format (*.mkv)|*.mkv|Divix videó (*.mp4)|*.mp4";

            if (VRecCodecSel.SelectedValue.ToString() == "h264")
            {
                saveFileDialog1.FilterIndex = 1;
            }
            if (VRecCodecSel.SelectedValue.ToString() == "h265")
            {
                saveFileDialog1.FilterIndex = 2;
            }
            if (VRecCodecSel.SelectedValue.ToString() == "mpeg4")
            {
                saveFileDialog1.FilterIndex = 3;
            }
            if (VRecCodecSel.SelectedValue.ToString() == "libx264")
            {
                saveFileDialog1.FilterIndex = 4;
            }
            // The codec value can hold extra ffmpeg arguments, such as "mpeg4 -vtag DIVX", and is
            // matched as a whole string.
            if (VRecCodecSel.SelectedValue.ToString() == "mpeg4 -vtag DIVX")
            {
                saveFileDialog1.FilterIndex = 5;
            }

            if (saveFileDialog1.ShowDialog() == true)
            {
                MMDeviceCollection devDevice = devEnum.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active);

                // Only capture endpoints are searched here. Matching works by name prefix, as in
                // recStart_Click, and the last match wins.
                for (int i = 0; i < devDevice.Count; i++)
                {
                    string devicename = devDevice[i].FriendlyName;
                    if (devicename.Length >= ARecSel.SelectedValue.ToString().Length)
                    {
                        devicename = devicename.Substring(0, ARecSel.SelectedValue.ToString().Length);
                    }
                    if (devicename == ARecSel.SelectedValue.ToString())
                    {
                        RecDevice = devDevice[i];
                    }
                }
                ffmpeg.ScreenRecord(saveFileDialog1.FileName, VRecInputSel.SelectedValue.ToString(), ARecSel.SelectedValue.ToString(), VRecFpsSel.SelectedValue.ToString());

                recStart.IsEnabled = false;
                // Both audio record buttons are disabled while the screen is recording, so only
                // one recording can run at a time.
                recStop.IsEnabled = false;
                recCapStart.IsEnabled = false;
                recCapStop.IsEnabled = true;

                VolumeMeter.Start();
                ffmpeg.VideoRecEnd += new EventHandler(recCapEnd);
                RecordingTimer.Tick += new EventHandler(RecordingTimer_Tick);
                RecordingTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
                RecordingTimer.Start();
                RecordingStateText.Text = "Képernyőrögzítés!";
            }
        }

        /// <summary>
        /// Called by either recording's end event, possibly off the UI thread, so the controls are
        /// reset through the dispatcher.
        /// </summary>
        private void recCapEnd(object sender, EventArgs e)
        {

            this.Dispatcher.BeginInvoke((ThreadStart)(() =>
            {
                recStart.IsEnabled = true;
                recStop.IsEnabled = false;
                recCapStart.IsEnabled = true;
                recCapStop.IsEnabled = false;
                VolumeMeter.Stop();
                RecordingTimer.Stop();
                RecordingStateText.Text = "Leállítva";

                VolumeL.Value = 0;
                VolumeR.Value = 0;

            }));
        }


        private void recCapStop_Click(object sender, RoutedEventArgs e)
        {
            FFMPEG ffmpeg = new FFMPEG();
            ffmpeg.VideoRecStop();

            recStart.IsEnabled = true;
            recStop.IsEnabled = false;
            recCapStart.IsEnabled = true;
            recCapStop.IsEnabled = false;

            VolumeMeter.Stop();
            RecordingTimer.Stop();
            RecordingStateText.Text = "Leállítva";

            VolumeL.Value = 0;
            VolumeR.Value = 0;
        }
        #endregion
        #region "Átviteli beállítások"

        private void originalcodecsCb_Checked(object sender, RoutedEventArgs e)
        {
            FFMPEG.copyvideocodecs = true;
        }

        private void originalcodecsCb_Unchecked(object sender, RoutedEventArgs e)
        {
            FFMPEG.copyvideocodecs = false;
        }
        #endregion

        #region "Youtube"

        private void YoutubeRibbonClick(object sender, RoutedEventArgs e)
        {
            string ytURL = ((sender as RibbonMenuItem).Tag.ToString());
            FirstURLADD(ytURL);
        }

        /// <summary>
        /// Adds a download link. Any URL that is already in the list is rejected. Empty or
        /// bare-scheme inputs, and anything of 9 characters or fewer, are silently ignored.
        /// </summary>
        private void FirstURLADD(String url)
        {
            Youtube.IsThumbnail = true;
            Youtube yt = new Youtube();
            
            //Ellenőrzés hogy volt e már link hozzáadva
            for (int i = 0; i < listView1.Items.Count; i++)
            {
                ListviewObject = (ListViewItemsData)listView1.Items[i];
                if (ListviewObject != null)
                {
                    if (url == ListviewObject.SourceFilePath)
                    {
                        ErrorMessages(url, "A link már hozzá van adva", MessageType.MessageBox);
                        return;
                    }
                }
            }
            // YTURL is stored before the add form opens. The form's callback reads it later, so
            // opening a second form before the first one finishes makes both use the newer URL.
            YTURL = url;
            if (url != "" && url != "http:// " && url != "https:// ")
            {
                if (url.Length > 9)
                {
                    Forms.VideoDownloadAdd yt_Add = new Forms.VideoDownloadAdd();
                    yt_Add.URL = url;
                    yt_Add.Owner = Window.GetWindow(this);
                    yt_Add.TextAvailable += new Forms.VideoDownloadAdd.TextAvailableEventHandler(ResForm_TextAvailable);
                    yt_Add.Show();
                }
            }

        }

        private void ResForm_TextAvailable(string ID, string name,
                                          string time, string Thumb, bool OnlyAudio, string UserName,
                                          string PassWord, string SelectedExt, string ExtTag, string Resolution, string ASize)
        {

            // The callback is dropped when the format ID or the name is empty. Adding the row is
            // marshalled to the UI thread.
            if (ID != "" && name != "")
            {
                this.Dispatcher.BeginInvoke(new ThreadStart(delegate
                {
                    YoutubeURLAdd(YTURL, ID, name, time, Thumb, SelectedExt, ExtTag, Resolution, UserName, PassWord, OnlyAudio, ASize);
                }));
            }

        }

        private void YoutubeURLBt_Click(object sender, RoutedEventArgs e)
        {
            // Only clicks raised by the button itself act; events bubbling from child elements are
            // ignored.
            if (sender == e.Source)
            {

                FirstURLADD(YoutubeURLBt.Tag.ToString());

            }
        }


        private void YoutubeURLAdd(string URL, string FormatID, string videoName, string videoDuration, string videoThumb,
                                   string SelectedExt, string ExtTag, string Resolution, string UserN, string PassW, 
                                   Boolean OnlyA, string ASize)
        {
            String status_image = "pack://application:,,,/ViennaResources;Component/Images/status_wait.png";
            String URLThumb = "pack://application:,,,/ViennaResources;Component/Images/URLThumb.png";
            if (videoThumb != "")
            {
                URLThumb = videoThumb;
            }

            string DownID = FormatID;

            // An empty format ID is stored as "Eredeti", which is also the value MediaDownload
            // passes on as VideoFormat.
            if (FormatID == "")
            {
                DownID = "Eredeti";
            }

            String onlyAudioInfo = "";
            if (OnlyA)
            {
                onlyAudioInfo = ASize;
            }

            listView1.Items.Add(new ListViewItemsData()
            {
                ItemsName = videoName,
                SourceFilePath = URL,
                ListImage_Thumbnail = URLThumb,
                ListTimeLbl = videoDuration,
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
                listFileIcovis = "Visible",
                listOuttimeIcovis = "Hidden",
                ListOutFileSizeLbl = SelectedExt + "  " + Resolution + "  " + onlyAudioInfo,
                DownExt = ExtTag,
                ListFileSizeLbl = "Várj!",
                StatusIcon = status_image,
                ListCheck = "True",
                DownID = DownID,
                Username = UserN,
                Password = PassW,
                OnlyAudio = OnlyA,
                AudBitrInfoLbl = ASize
            });

            CheckedCounter();
            ListViewItemsCounter();
        }

        /// <summary>
        /// Queues a download for every checked row. The static Youtube settings are overwritten for
        /// each row just before that row's YoutubeDownload call, so they must be read before the
        /// next iteration.
        /// </summary>
        private void MediaDownload()
        {
            YDstartCheck = 0;
            Youtube.IsThumbnail = true;
            Youtube yt = new Youtube();
            Youtube.AudioCover = (bool)YTAudioCoverCb.IsChecked;
            Youtube.OnlyVideo = (bool)YTOnlyVidCb.IsChecked;

            for (int i = 0; i < listView1.Items.Count; i++)
            {

                ListviewObject = (ListViewItemsData)listView1.Items[i];
                if (ListviewObject.ListCheck == "True")
                {
                    Youtube.VideoFormat = ListviewObject.DownID;
                    Youtube.VideoExt = ListviewObject.DownExt;
                    Youtube.OnlyAudio = ListviewObject.OnlyAudio;
                    Youtube.AudioBitrate = ListviewObject.AudBitrInfoLbl;

                    // Credentials are used only when both the user name and the password are
                    // non-empty.
                    if (ListviewObject.Username != "" && ListviewObject.Password != "")
                    {
                        yt.UserName = (ListviewObject.Username);
                        yt.PassWord = (ListviewObject.Password);

                        yt.YoutubeDownload(ListviewObject.SourceFilePath, TargetTb.Text, true);
                    }
                    else
                    {
                        yt.YoutubeDownload(ListviewObject.SourceFilePath, TargetTb.Text, false);
                    }
                    // The row takes the YTDownID set by the last YoutubeDownload call, which ties
                    // it to progress reported under that ID.
                    ListviewObject.ID = Youtube.YTDownID;

                    ListviewObject.ProgressbarMaximumValue = "100";

                    ListviewObject.StatusIcon = "pack://application:,,,/ViennaResources;Component/Images/down.png";

                    ListviewObject.listCutButtonVis = "Visible";
                    ListviewObject.CutButtonIcon = "pack://application:,,,/ViennaResources;Component/Images/stopIcon16.png";
                    ListviewObject.CutButtonText = "Leállítás";

                    YDstartCheck++;

                }
            }

            // The end and data handlers are attached only after every download has started, and
            // they are added again on each call.
            yt.YouTubeEnd += new EventHandler(yt_YouTubeEnd);
            listView1.Items.Refresh();
            yt.YouTubeData += new EventHandler(yt_DownCheck);

        }

        #endregion
    }
}
