/*
 * Applies a named preset from the presets XML file to the shared FFMPEG conversion settings,
 * copies hardware-acceleration choices from the ini file into FFMPEG, and closes out a finished
 * join run. It also drives audio and screen recording. The start handlers pass the user's choices
 * to FFMPEG and launch the recording, while a 200 ms timer copies the recording's length and size
 * into the UI. The stop handlers and the end event put the buttons and level meters back to idle.
 * Download-list callbacks are passed on to the UI thread.
 */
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
using PelmeLix;
using System.Windows.Media.Animation;
using System.Windows.Controls.Ribbon;
using ViennaConv;
using System.Windows.Interop;
using MediaInfoLib;
using System.ComponentModel.Design;
using RensaLix.Control;
using NAudio.CoreAudioApi;
using WinForm = System.Windows.Forms;

namespace RensaLix
{
    public partial class MainControl : UserControl
    {
        #region "Presets"

        /// <summary>
        /// Finds the preset whose PresetType equals category and whose PresetName equals the
        /// label's text, then copies its settings into SettingsPreload and FFMPEG; the ext
        /// parameter is not read. Each codec-style element stores a display name as its text and
        /// the FFMPEG value in its first attribute, so Vcodecs text goes to
        /// SettingsPreload.VcodecsName and its attribute to FFMPEG.VCodec.
        /// </summary>
        private void presetsAdd(string ext, string category)
        {
            // Returning when LoadedWindow is false is what lets the method switch it off below, so
            // any call that leads back here while CodecsLabels runs does nothing.
            if (LoadedWindow)
            {
                if (presetsText.Content != null)
                {
                    // The file is loaded again on every call, so changes made to presets.xml since
                    // the last selection are picked up.
                    string fName = RootPath + "\\Configs\\presets.xml";
                    xdoc = XDocument.Load(fName);
                    string presetSelect = presetsText.Content.ToString();

                    // The flag stays true while the preset is applied and is cleared at the end,
                    // so other code can tell a preset change from a manual one.
                    presetButtonChanged = true;

                    if (presetSelect != null)
                    {
                        // Descendants matches PresetList elements at any depth, and each one must
                        // contain a PresetType child, because its Value is read with no null
                        // check.
                        IEnumerable<XElement> presetList =
                            from preElement in xdoc.Root.Descendants("PresetList")
                            where preElement.Element("PresetType").Value == category
                            select preElement;
                         
                        foreach (XElement presetXML in presetList)
                         {
                            if (presetXML.Element("PresetName").Value == presetSelect)
                            {
                                if (presetXML.Element("PresetIcon") != null)
                                { 
                                     var url = new BitmapImage(); 
                                     url.BeginInit(); 
                                     // The stored icon path is appended to RootPath exactly as
                                     // written, while the Tag below keeps the unprefixed value.
                                     url.UriSource = new Uri(RootPath + presetXML.Element("PresetIcon").Value); 
                                     url.EndInit(); 
                                     SelectedPresetIcon.Source = url; 
                                     SelectedPresetIcon.Tag = presetXML.Element("PresetIcon").Value; 
                                }
                                if (presetXML.Element("Vcodecs") != null)
                                {
                                    SettingsPreload.VcodecsName = presetXML.Element("Vcodecs").Value;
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
                                // OnlyAudio, DisableAudio and AscpetRatio are read with no null
                                // check, so a matching preset must contain all of them. Any value
                                // other than "true" turns video copy off.
                                if (presetXML.Element("CopyVCodecs").Value == "true")
                                {
                                    FFMPEG.copyvideocodecs = true;
                                }
                                else
                                    FFMPEG.copyvideocodecs = false;

                                // Only the exact strings "true" and "false" change the audio copy
                                // flag; any other value leaves the previous preset's setting in
                                // place.
                                if (presetXML.Element("CopyACodecs").Value == "true")
                                {
                                    FFMPEG.copyaudiocodecs = true;
                                }
                                else if (presetXML.Element("CopyACodecs").Value == "false")
                                {
                                    FFMPEG.copyaudiocodecs = false;
                                }
                                // As with audio copy, OnlyAudio accepts only "true" or "false",
                                // and any other value keeps the current disable_video state.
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

                                // The two aspect toggles are set on their own. "16:9" checks only
                                // aspectwBt, "4:3" checks only aspectsBt, and any other value
                                // clears both.
                                if (presetXML.Element("AscpetRatio").Value == "16:9")
                                {
                                    aspectwBt.IsChecked = true;
                                }
                                else
                                {
                                    aspectwBt.IsChecked = false;
                                }
                                if (presetXML.Element("AscpetRatio").Value == "4:3")
                                {
                                    aspectsBt.IsChecked = true;
                                }
                                else
                                {
                                    aspectsBt.IsChecked = false;
                                }
                            }
                            // LoadedWindow is switched off around CodecsLabels so that the labels
                            // can be refreshed without re-entering this method through its guard.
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
        /// Ini values count only when they equal the exact string "true". These branches only ever
        /// set the flags to true, so a "false" in the ini leaves any earlier true value in FFMPEG
        /// unchanged.
        /// </summary>
        private void HWAccel()
        {
            if (ini.IniReadValue("HWAcc", "HWInterlacedDV") == "true")
            {
                FFMPEG.HWInterlacedDV = true;

                // Interlace type "2" also reads the scan order and method. Int32.Parse throws a
                // FormatException if either entry is missing or not an integer.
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

            // These five flags are copied every time from SettingsPreload, so unlike the ini-based
            // flags above they can also be turned off.
            FFMPEG.HWDxVa2 = SettingsPreload.dxva2Set;
            FFMPEG.HWIntelQSync = SettingsPreload.qsvSet;
            FFMPEG.HWCuda = SettingsPreload.cudaSet;
            FFMPEG.HWNvenc = SettingsPreload.nvencSet;
            FFMPEG.HWAMDvce = SettingsPreload.amdvceSet;
        }
        #endregion
        #region "Felvételek"
        #endregion
        #region "Video és zene lista megjelenités és indítása"
        #endregion
        #region "Video egyesítése és vágása"

        /// <summary>
        /// Runs once a join or conversion pass is done. It stops the join timer, resets the
        /// progress bar and runs the chosen after-completion action. It then reports the elapsed
        /// time and resets the timing and abort state for the next run.
        /// </summary>
        private void JoinAllFinish()
        {

            // The timer is stopped first so that no further tick can report progress after the
            // progress bar is reset.
            JoinTimer.Stop();
            JoinTimer.IsEnabled = false;

            MainProgressbar(0, 0);

            // Shut command 6 closes the host window directly, and every other value is handed to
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

            // Hours and minutes are shown only when they are non-zero, while seconds are always
            // shown. For 1 h 0 min 5 s the text reads "1 óra 5 másodperc alatt." TimeSpan.Hours is
            // only the 0–23 hour part, so any whole days are left out.
            if (alltimes.Hours > 0)
            {
                hoursL = alltimes.Hours + " óra ";
            }
            if (alltimes.Minutes > 0)
            {
                minutesL = alltimes.Minutes + " perc ";
            }

            // The completion dialog is shown only when the join button started the run and the
            // host window was not closed above (shut command 6), and the flag is cleared so that
            // other conversions that reuse this path stay silent.
            if (VideoJoinButton && shutcommand != 6)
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

            // The elapsed-time counter is reset so the next run's time starts from zero.
            elapsedTime.Reset();
            elapsedTime.Stop();

            // The abort flag is cleared so the next run does not start out marked as aborted.
            UserAbort = false;
        }
        #endregion
        #region "Hang listára analizálás"
        #endregion
        #region "Checkbox ellenőrzése stb."
        #endregion 

        #region "Rögzítés"

        /// <summary>
        /// Runs at the 200 ms interval set by the start handlers and copies the length and size
        /// text that FFMPEG keeps up to date during a recording.
        /// </summary>
        private void RecordingTimer_Tick(object sender, EventArgs e)
        {
            RecordingLenghtText.Text = FFMPEG.AudioRecordLength;
            RecordingSizeText.Text = FFMPEG.AudioRecordFileSize;
        }

        /// <summary>
        /// The bitrate and codec are stored in FFMPEG before the save dialog opens, so they are set
        /// even if the user cancels.
        /// </summary>
        private void recStart_Click(object sender, RoutedEventArgs e)
        {
           
            FFMPEG ffmpeg = new FFMPEG();
            FFMPEG.AudioRecBitrate = ARecBitrateSel.SelectedValue.ToString();
            FFMPEG.AudioRecCodecs = ARecCodecSel.SelectedValue.ToString();

            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Filter  = "MPEG audio layer 3 (*.mp3)|*.mp3|Alac (M4A) (*.m4a)|*.m4a|AC-3 (*.ac3)|*.ac3|Microsoft WMA (*.wma)|*.wma";

            // FilterIndex is 1-based and follows the order of the filter string. For example,
            // "ac3" selects the third entry, "*.ac3". A codec value not listed here leaves the
            // dialog's default index.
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
                // Recording begins only after a file name is confirmed, and it uses the selected
                // device name as the input.
                ffmpeg.AudioRecord (saveFileDialog1.FileName, ARecSel.SelectedValue.ToString());


                recStart.IsEnabled = false;
                recStop.IsEnabled = true;

                VolumeMeter.Start();
                // The end event is handled by RecordingEnd, which restores the idle UI state just
                // as the stop button does.
                ffmpeg.AudioRecEnd += new EventHandler(RecordingEnd);
                RecordingTimer.Tick += new EventHandler(RecordingTimer_Tick);
                RecordingTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
                RecordingTimer.Start();
                RecordingStateText.Text = "Hangfelvétel!";

            }

            // This lookup runs whether or not the dialog was confirmed. It enumerates active
            // render and capture endpoints alike, and the last endpoint that matches becomes
            // RecDevice.
            MMDeviceCollection devDevice = devEnum.EnumerateAudioEndPoints(DataFlow.All, DeviceState.Active);

            for (int i = 0; i < devDevice.Count; i++)
            {
                string devicename = devDevice[i].FriendlyName;
                // Friendly names are cut to the length of the selected name, which makes the test
                // a prefix match. With "Mikrofon" (8 characters) selected, "Mikrofon (USB Audio)"
                // is cut to "Mikrofon" and matches. A shorter name is kept whole, so it can only
                // match if it is equal.
                if (devicename.Length >= ARecSel.SelectedValue.ToString().Length)
                {
                    devicename = devicename.Substring(0, ARecSel.SelectedValue.ToString().Length);
                }
                // If the selected name is empty, every name is cut to "", so nothing is assigned.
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
        /// Stops the audio recording through FFMPEG and returns the buttons, status text and level
        /// bars to the idle state.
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

            // The level bars are set back to zero because the stopped meter no longer updates
            // them.
            VolumeL.Value = 0;
            VolumeR.Value = 0;

        }



        /// <summary>
        /// Starts a screen recording with optional audio. The codec, bitrate and file choice come
        /// from the video selectors, and the audio input comes from the same device selector used
        /// for audio recording.
        /// </summary>
        private void recCapStart_Click(object sender, RoutedEventArgs e)
        {
            FFMPEG ffmpeg = new FFMPEG();
            FFMPEG.VideoRecBitrate = VRecBitrateSel.SelectedValue.ToString();
            FFMPEG.VideoRecCodecs = VRecCodecSel.SelectedValue.ToString();

            // An empty audio selection turns off audio in the screen recording. This handler never
            // sets the flag back to false.
            if (ARecSel.SelectedValue == "")
            {
                FFMPEG.VideoRecAudioDisable = true;
            }

            SaveFileDialog saveFileDialog1 = new SaveFileDialog();
            saveFileDialog1.Filter = "H.264 Avi videó (*.avi)|*.avi|H.265 Avi videó (*.avi)|*.avi|Mpeg 4 (*.mp4)|*.mp4|Matroska file format (*.mkv)|*.mkv|Divix videó (*.mp4)|*.mp4";

            // Each codec value maps to its 1-based filter entry. "libx264" selects the fourth
            // entry, *.mkv, and the DivX codec string selects the fifth, *.mp4.
            if (VRecCodecSel.SelectedValue.ToString() == "h264")
            {
                saveFileDialog1.FilterIndex = 1;
            }
            if (VRecCodecSel.SelectedValue.ToString() == "hevc")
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
            if (VRecCodecSel.SelectedValue.ToString() == "mpeg4 -vtag DIVX")
            {
                saveFileDialog1.FilterIndex = 5;
            }

            if (saveFileDialog1.ShowDialog() == true)
            {
                // Unlike the audio path, only active capture endpoints are searched here, and only
                // after the user confirms a file, with the same prefix match on the selected name.
                MMDeviceCollection devDevice = devEnum.EnumerateAudioEndPoints(DataFlow.Capture, DeviceState.Active);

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

                // Every start and stop button except the screen-capture stop is disabled, so only
                // that button can end this recording.
                recStart.IsEnabled = false;
                recStop.IsEnabled = false;
                recCapStart.IsEnabled = false;
                recCapStop.IsEnabled = true;

                VolumeMeter.Start();
                ffmpeg.VideoRecEnd += new EventHandler(RecordingEnd);
                RecordingTimer.Tick += new EventHandler(RecordingTimer_Tick);
                RecordingTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
                RecordingTimer.Start();
                RecordingStateText.Text = "Képernyőrögzítés!";
            }
        }

        /// <summary>
        /// Handles the end event from either recording type. The event may be raised off the UI
        /// thread, so the control updates are queued through the Dispatcher and restore the same
        /// idle state as the stop buttons.
        /// </summary>
        private void RecordingEnd(object sender, EventArgs e)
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


        /// <summary>
        /// Stops the screen recording and re-enables both start buttons. Audio stop stays disabled
        /// because no audio-only recording is running.
        /// </summary>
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
        #endregion
        #region "Youtube"

        /// <summary>
        /// Receives a parsed download entry and adds it to the list on the UI thread. Entries with
        /// an empty ID or name are dropped.
        /// </summary>
        private void VideoDownloadAdd_TextAvailable(string ID, string name,
                                          string time, string Thumb, bool OnlyAudio, string UserName,
                                          string PassWord, string SelectedExt, string ExtTag, string Resolution, string ASize)
        {

            if (ID != "" && name != "")
            {
                // BeginInvoke queues the add without blocking the caller. The arguments are
                // reordered for YoutubeURLAdd, which also takes the YTURL field first.
                this.Dispatcher.BeginInvoke(new ThreadStart(delegate
                {
                    YoutubeURLAdd(YTURL, ID, name, time, Thumb, SelectedExt, ExtTag, Resolution, UserName, PassWord, OnlyAudio, ASize);
                }));
            }

        }

        #endregion
    }
}
