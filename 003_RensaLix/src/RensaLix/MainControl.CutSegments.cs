/*
 * Builds cut-segment rows for the conversion list, and loads the file-picker and metadata-key
 * settings that feed them. VideoCutText takes parallel per-segment arrays for one source file and
 * opens the source through MediaInfo once per segment. Its queries use the property names held in
 * the MedInfo* fields, which MediaInfoSwitch can override from an INI file. For each segment it
 * derives size, duration and bitrate labels, makes a thumbnail at the segment's end point,
 * estimates the output size, appends a ListViewItemsData row and refreshes the counters. OpenFiles
 * hands the chosen paths to AddFiles.
 */
using System;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Media.Imaging;

namespace RensaLix
{
    public partial class MainControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Every array is indexed by segment number from 0 to count - 1, so each must hold at least
        /// count entries, and entry i of each array describes the same cut. Earlier rows for the
        /// same source are unchecked first. CutSum entries are rewritten in place into display
        /// form, so the caller's array changes.
        /// </summary>
        private void VideoCutText(int count, string[] FileName, string[] StartPoz, string[] EndPoz, string[] CutSum, string OriginalFileName, string[] FadeIn, string[] FadeOut, bool[] FadeAudio, string[] EffectBW, string[] EffectSepia, double[] Brightness, double[] Contrast, double[] Saturation, int[] Rotate, string[] MusicfilePath, string[] VidDelay, string[] SubtitleFilePath, bool[] DisableSub)
        {
            // Rows whose stored path equals OriginalFileName are unchecked. The test is
            // case-sensitive ordinal equality, and new rows store the full path, so a relative
            // OriginalFileName matches none of them.
            for (int s = 0; s < listView1.Items.Count; s++)
            {
                // ListviewObject is a shared field and is left pointing at the last row examined.
                ListviewObject = (ListViewItemsData)(listView1.Items[s]);
                if (OriginalFileName == (ListviewObject.SourceFilePath))
                {
                    ListviewObject.ListCheck = "False";
                }
            }

            for (int i = 0; i < count; i++)
            {
                string[] sizes = { "B", "KB", "MB", "GB" };
                // The kilobyte figure uses integer division of the byte length, so the fraction is
                // dropped before conversion to double: 5,000,000 bytes gives 4882.
                double s = new System.IO.FileInfo(System.IO.Path.GetFullPath(OriginalFileName)).Length; double kilobyte = new System.IO.FileInfo(System.IO.Path.GetFullPath(OriginalFileName)).Length / 1024; int order = 0;
                // The size is scaled by 1024 up to GB at most: 5,000,000 bytes becomes 4882.8,
                // then 4.77, so the label reads "4.77 MB". Because the loop stops at order 3,
                // larger files still show in GB.
                while (s >= 1024 && order + 1 < sizes.Length)
                {
                    order++;
                    s = s / 1024;
                }
                string ListFileSizeLbl = String.Format("{0:0.##} {1}", s, sizes[order]);			// Filesize label
                string ListFileSizeLbl2 = kilobyte.ToString() + " kB";		// Filesize label 2
                string ListNameLbl = System.IO.Path.GetFileName(OriginalFileName);		// Filename only
                string vBitrate = "";
                string ABitrate = "";
                string VCodecs = "";
                string ACodecs = "";
                string FileSizePath = System.IO.Path.GetFullPath(OriginalFileName);					// Source filepath
                // The queries below use property names from the MedInfo* fields, which
                // MediaInfoSwitch may have replaced. The code treats an empty result as an absent
                // stream or property.
                MediaInfoLib.MediaInfo MI2 = new MediaInfoLib.MediaInfo();
                MI2.Open((System.IO.Path.GetFullPath(OriginalFileName)));
                string ListTimeLbl = MI2.Get(MediaInfoLib.StreamKind.General, 0, MedInfoDur);   // Time of the source file
                // An empty duration becomes "N/A", which later forces the placeholder thumbnail
                // and blocks the size estimate.
                if (ListTimeLbl == "")
                {
                    ListTimeLbl = "N/A";
                }
                string VidCodInfoLbl = MI2.Get(MediaInfoLib.StreamKind.Video, 0, MedInfoVCod);   // Video codec info
                string VidSizeInfoLbl = MI2.Get(MediaInfoLib.StreamKind.Video, 0, "Width") + "X" + MI2.Get(MediaInfoLib.StreamKind.Video, 0, "Height"); // Video size info
                // Without a width the label would read just "X", so it is cleared.
                if (MI2.Get(MediaInfoLib.StreamKind.Video, 0, "Width") == "") { VidSizeInfoLbl = ""; }
                string VidBitrInfoLbl = MI2.Get(MediaInfoLib.StreamKind.Video, 0, MedInfoVBitr); // Video birate info
                string AudCodInfoLbl = MI2.Get(MediaInfoLib.StreamKind.Audio, 0, MedInfoACod);       // Audio codec info
                string AudBitrInfoLbl = MI2.Get(MediaInfoLib.StreamKind.Audio, 0, MedInfoABitr);       // Audio codec bitrate info
                // A missing audio bitrate falls back in steps: the "LC SBR" profile gives "128
                // kb/s", any other profile takes the nominal bitrate, and if that is also empty
                // the label becomes "128 kb/s".
                if (AudBitrInfoLbl == "")
                {
                    string AudioFormatProfile = MI2.Get(MediaInfoLib.StreamKind.Audio, 0, MedInfoABitrLC);
                    if (AudioFormatProfile == "LC SBR")
                    { AudBitrInfoLbl = "128 kb/s"; }
                    else
                    { AudBitrInfoLbl = MI2.Get(MediaInfoLib.StreamKind.Audio, 0, MedInfoABitrN); }
                    if (AudBitrInfoLbl == "")
                    {
                        AudBitrInfoLbl = "128 kb/s";
                    }
                }
                // Anything with a video width shows its resolution, so "1920X1080" becomes
                // "1920*1080". Sources without a width show the audio bitrate text instead.
                string resolutionOrABitrate = AudBitrInfoLbl;
                if ((MI2.Get(MediaInfoLib.StreamKind.Video, 0, "Width")) != "")
                {
                    resolutionOrABitrate = VidSizeInfoLbl.Replace('X', '*');
                }
                string AudChInfoLbl = MI2.Get(MediaInfoLib.StreamKind.Audio, 0, MedInfoACh); // Audio channel info
                string ItemModify = new System.IO.FileInfo(System.IO.Path.GetFullPath(OriginalFileName)).LastWriteTime.ToString();
                string listVidIcovis = "Visible";
                string listAudIcovis = "Visible";
                // A stream counts as absent, and its icon is hidden, only when both its bitrate
                // and its codec come back empty.
                if ((MI2.Get(MediaInfoLib.StreamKind.Video, 0, MedInfoVBitr) == "") && (MI2.Get(MediaInfoLib.StreamKind.Video, 0, MedInfoVCod) == ""))
                { listVidIcovis = "Hidden"; }
                if ((MI2.Get(MediaInfoLib.StreamKind.Audio, 0, MedInfoABitr) == "") && (MI2.Get(MediaInfoLib.StreamKind.Audio, 0, MedInfoACod) == ""))
                { listAudIcovis = "Hidden"; }
                string ListImage_Thumbnail = "";                                // Filepath for the thumbnails
                string InterlaceType = "";
                // With video disabled globally, the audio-only checkbox is ticked only once the
                // window has loaded. VideoThumb.Audio is not touched in this branch, so it keeps
                // whatever value it last had.
                if (ViennaConv.FFMPEG.disable_video)
                {
                    if (LoadedWindow)
                    {
                        onlyaudioCb.IsChecked = true;
                        MusicFiles(true);
                    }
                }
                else
                {
                    // A source with audio but no video switches to audio-only handling and stores
                    // the current container in LastVideoContainer. Any other mix, including no
                    // streams at all, is handled as video.
                    if (listVidIcovis == "Hidden" && listAudIcovis == "Visible")
                    {
                        ViennaConv.VideoThumb.Audio = true;
                        LastVideoContainer = SettingsPreload.ContainerName;
                        MusicFiles(true);
                    }
                    else
                    {
                        ViennaConv.VideoThumb.Audio = false;
                        MusicFiles(false);
                        // The scan type is read only when the HWInterlacedDV INI setting is
                        // "auto"; otherwise InterlaceType stays empty.
                        if (ini.IniReadValue("HWAcc", "HWInterlacedDV") == "auto")
                            InterlaceType = MI2.Get(MediaInfoLib.StreamKind.Video, 0, MedInfoVScan);
                    }
                }
                // When the codec query returns this error text, video handling is forced, whatever
                // was chosen above.
                if (VidCodInfoLbl == "Unable to load MediaInfo library")
                {
                    ViennaConv.VideoThumb.Audio = false;
                    MusicFiles(false);
                }
                // Cut must be set before ThumbnailCreate so that the thumbnail belongs to segment
                // i. The frame is taken at the segment's end position, and its path is read back
                // from ThumbPath.
                ViennaConv.VideoThumb.Cut = i;
                ViennaConv.VideoThumb.ThumbnailCreate(FileSizePath, EndPoz[i]);
                ListImage_Thumbnail = ViennaConv.VideoThumb.ThumbPath;
                // The bitmap serves only as a load test: OnLoad forces the file to be read during
                // EndInit, and the image is then discarded. Any failure swaps in the placeholder.
                try
                {
                    BitmapImage bitmapImage = new BitmapImage();
                    bitmapImage.BeginInit();
                    bitmapImage.CacheOption = BitmapCacheOption.OnLoad;
                    bitmapImage.UriSource = new Uri(ListImage_Thumbnail, UriKind.RelativeOrAbsolute);
                    bitmapImage.EndInit();
                }
                catch (Exception) { ListImage_Thumbnail = "pack://application:,,,/ViennaResources;Component/Images/NoAvailableThumbnail.png"; }

                // The checks below run in order, and the last match wins. A missing thumbnail file
                // gives the placeholder, a missing file for an audio-only source gives the audio
                // icon, and an unknown duration gives the placeholder over either of them.
                if (!System.IO.File.Exists(ViennaConv.VideoThumb.ThumbPath))
                {
                    ListImage_Thumbnail = "pack://application:,,,/ViennaResources;Component/Images/NoAvailableThumbnail.png";
                }

                if (!System.IO.File.Exists(ViennaConv.VideoThumb.ThumbPath) && ViennaConv.VideoThumb.Audio == true)
                {
                    ListImage_Thumbnail = "pack://application:,,,/ViennaResources;Component/Images/onlyAudioIcon.png";
                }

                if (ListTimeLbl == "N/A" || ListTimeLbl == "")
                {
                    ListImage_Thumbnail = "pack://application:,,,/ViennaResources;Component/Images/NoAvailableThumbnail.png";
                }
             
                // Because && binds tighter than ||, the Audio == false test applies only to the
                // "Auto" comparison. An empty or null setting enters this branch even for
                // audio-only sources.
                if (SettingsPreload.VBitrateName == "" || SettingsPreload.VBitrateName == null || SettingsPreload.VBitrateName == "Auto" && ViennaConv.VideoThumb.Audio == false)
                {
                    string bitrateString;
                    // Mb/s values are turned into kb/s by multiplying by 1024, e.g. "2.5 Mb/s"
                    // becomes 2560. A decimal comma becomes a point before an invariant-culture
                    // parse.
                    if (VidBitrInfoLbl.Contains(" Mb/s"))
                    {
                        bitrateString = Regex.Replace(VidBitrInfoLbl, " Mb/s", "").Replace(" ", String.Empty).Replace(',', '.');
                        double bitrate = double.Parse(bitrateString, System.Globalization.CultureInfo.InvariantCulture) * 1024;
                        int convbitrate = (int)bitrate;
                        bitrateString = convbitrate.ToString();
                    }
                    else
                    {
                        // Spaces are stripped after the unit is removed, so "4 500 kb/s" becomes
                        // "4500".
                        bitrateString = Regex.Replace(VidBitrInfoLbl, " kb/s", "").Replace(" ", String.Empty);
                    }
                    // vBitrate stays empty when the source reports no video bitrate. Otherwise the
                    // source figure, together with the parsed width, is passed to AutoVBitrate.
                    if (bitrateString != "")
                    {
                        // Convert.ToInt32 rounds to the nearest integer, with halves going to
                        // even, unlike the truncating cast in the Mb/s branch.
                        int currentBitrate = System.Convert.ToInt32(Double.Parse(bitrateString, System.Globalization.CultureInfo.InvariantCulture));
                        vBitrate = AutoVBitrate(currentBitrate, int.Parse(MI2.Get(MediaInfoLib.StreamKind.Video, 0, "Width")));
                    }

                }
                else
                {
                    vBitrate = ViennaConv.FFMPEG.VBitrate;
                }

                // In Auto mode the source audio bitrate is reused in "k" form, so "192 kb/s"
                // becomes "192k" and the fallback "128 kb/s" becomes "128k".
                if (SettingsPreload.AcodecsName == "" || SettingsPreload.AcodecsName == null || SettingsPreload.AcodecsName == "Auto")
                {
                    string Abitratefiltered = Regex.Replace(AudBitrInfoLbl, " kb/s", "").Replace(" ", String.Empty) + "k";
                    ABitrate = Abitratefiltered;
                }
                else
                {
                    ABitrate = ViennaConv.FFMPEG.ABitrate;
                }
                // The output size stays "N/A" unless a duration is known and one of the branches
                // below finds a bitrate.
                string ListOutFileSizeLbl = "N/A";
                string abitInt; double abitFilter; double totalBitrate;
                if (ListTimeLbl != "" && ListTimeLbl != "N/A")
                {
                    if (ViennaConv.FFMPEG.ABitrate != null && ViennaConv.FFMPEG.ABitrate != "")
                    {
                        // The configured audio bitrate is parsed after a trailing "k" is dropped,
                        // so "192k" gives 192. An exact single-digit setting from "0" to "9" is
                        // then replaced by the fixed kb/s figure from this table, so "2" gives
                        // 190.
                        abitInt = ViennaConv.FFMPEG.ABitrate.TrimEnd('k');
                        abitFilter = double.Parse(abitInt, System.Globalization.CultureInfo.InvariantCulture);
                        if (ViennaConv.FFMPEG.ABitrate == "0") { abitFilter = 245; }; if (ViennaConv.FFMPEG.ABitrate == "1") { abitFilter = 225; };
                        if (ViennaConv.FFMPEG.ABitrate == "2") { abitFilter = 190; }; if (ViennaConv.FFMPEG.ABitrate == "3") { abitFilter = 175; };
                        if (ViennaConv.FFMPEG.ABitrate == "4") { abitFilter = 165; }; if (ViennaConv.FFMPEG.ABitrate == "5") { abitFilter = 130; };
                        if (ViennaConv.FFMPEG.ABitrate == "6") { abitFilter = 115; }; if (ViennaConv.FFMPEG.ABitrate == "7") { abitFilter = 100; };
                        if (ViennaConv.FFMPEG.ABitrate == "8") { abitFilter = 85; }; if (ViennaConv.FFMPEG.ABitrate == "9") { abitFilter = 65; };
                        totalBitrate = 0.0;
                        // Duration text that TimeSpan.Parse cannot read throws here.
                        TimeSpan t = TimeSpan.Parse(ListTimeLbl);
                        // Audio-only sources use the audio figure alone and pass true to
                        // CalculateSize. All other sources add a video figure and pass false.
                        if (listVidIcovis == "Hidden" && listAudIcovis == "Visible")
                        {
                            totalBitrate = abitFilter;
                            ListOutFileSizeLbl = CalculateSize(t.TotalSeconds, totalBitrate, true) + "MB";
                        }
                        else
                        {
                            // A configured video bitrate takes precedence: "2000k" plus an audio
                            // figure of 190 gives a total of 2190.
                            if (ViennaConv.FFMPEG.VBitrate != "" && ViennaConv.FFMPEG.ABitrate != "")
                            {
                                totalBitrate = abitFilter + double.Parse(ViennaConv.FFMPEG.VBitrate.TrimEnd('k'));
                                ListOutFileSizeLbl = CalculateSize(t.TotalSeconds, totalBitrate, false) + "MB";
                            }
                            else
                            {
                                // Without a configured video bitrate, the source's own bitrate is
                                // converted with the same Mb/s and kb/s rules as above.
                                string bitrateString;
                                if (VidBitrInfoLbl.Contains(" Mb/s"))
                                {
                                    bitrateString = Regex.Replace(VidBitrInfoLbl, " Mb/s", "").Replace(" ", String.Empty).Replace(',', '.');
                                    double bitrate = double.Parse(bitrateString, System.Globalization.CultureInfo.InvariantCulture) * 1024;
                                    int convbitrate = (int)bitrate;
                                    bitrateString = convbitrate.ToString();
                                }
                                else
                                {
                                    bitrateString = Regex.Replace(VidBitrInfoLbl, " kb/s", "").Replace(" ", String.Empty);
                                }
                                // A source that reports no video bitrate keeps "N/A".
                                if (bitrateString != "")
                                {
                                    totalBitrate = abitFilter + double.Parse(bitrateString);
                                    ListOutFileSizeLbl = CalculateSize(t.TotalSeconds, totalBitrate, false) + "MB";
                                }
                            }
                        }
                        // Disabled video replaces any estimate made above with the audio-only
                        // figure.
                        if (ViennaConv.FFMPEG.disable_video)
                        {
                            totalBitrate = abitFilter;
                            ListOutFileSizeLbl = CalculateSize(t.TotalSeconds, totalBitrate, true) + "MB";
                        }
                    }
                    else
                    {
                        // This branch is reached when the audio setting is null or empty. The
                        // estimate from source bitrates runs only when both settings are empty
                        // strings, so a null audio setting leaves "N/A".
                        if (ViennaConv.FFMPEG.VBitrate == "" && ViennaConv.FFMPEG.ABitrate == "")
                        {
                            totalBitrate = 0.0;
                            TimeSpan t = TimeSpan.Parse(ListTimeLbl);
                            string bitrateString;
                            if (VidBitrInfoLbl.Contains(" Mb/s"))
                            {
                                bitrateString = Regex.Replace(VidBitrInfoLbl, " Mb/s", "").Replace(" ", String.Empty).Replace(',', '.');
                                double bitrate = double.Parse(bitrateString, System.Globalization.CultureInfo.InvariantCulture) * 1024;
                                int convbitrate = (int)bitrate;
                                bitrateString = convbitrate.ToString();
                            }
                            else
                            {
                                bitrateString = Regex.Replace(VidBitrInfoLbl, " kb/s", "").Replace(" ", String.Empty);
                            }
                            // Trailing unit characters are trimmed as a set and then the spaces
                            // are removed, so "128 kb/s" becomes "128".
                            string azBitr = AudBitrInfoLbl.TrimEnd('k', 'b', '/', 's').Replace(" ", "");
                            // When both streams are present, the source audio and video bitrates
                            // are added, for example 128 + 4500 = 4628. An audio-only source uses
                            // the audio figure alone.
                            if (listVidIcovis == "Visible" && listAudIcovis == "Visible" && bitrateString != "")
                            {
                                totalBitrate = double.Parse(azBitr, System.Globalization.CultureInfo.InvariantCulture) + double.Parse(bitrateString, System.Globalization.CultureInfo.InvariantCulture);
                            }
                            else if (listVidIcovis == "Hidden" && listAudIcovis == "Visible")
                            {
                                if (azBitr != "")
                                {
                                    totalBitrate = double.Parse(azBitr, System.Globalization.CultureInfo.InvariantCulture);
                                }

                            }
                            // If neither branch applies, totalBitrate stays 0 and the estimate is computed
                            // for a zero bitrate; a video that reports no bitrate keeps "N/A".
                            if (listVidIcovis == "Hidden" || bitrateString != "")
                                ListOutFileSizeLbl = CalculateSize(t.TotalSeconds, totalBitrate, false) + "MB";
                        }
                    }
                }
                // The raw duration is captured before the display reformat below and is stored as
                // FullDurationTime.
                string ListOutTimeLbl = ListTimeLbl;
                string VidOutCodInfoLbl = SettingsPreload.ContainerName;
                string AudOutCodInfoLbl = ViennaConv.FFMPEG.ACodec;
                string StatusIcon = "pack://application:,,,/ViennaResources;Component/Images/status_wait.png";
                TimeSpan OutTime = new TimeSpan();

                // The duration is shown as [h:]mm:ss, with hours only when there is at least one:
                // "01:05:09.5" becomes "1:05:09" and "00:04:07" becomes "04:07". Fractional
                // seconds are dropped, and hours taken from TotalHours go past 23.
                if (ListTimeLbl != "" && ListTimeLbl != "N/A")
                {
                    TimeSpan ts = TimeSpan.Parse(ListTimeLbl);
                    StringBuilder stringBuilder = new StringBuilder();
                    if ((int)ts.TotalHours > 0)
                    {
                        stringBuilder.Append((int)ts.TotalHours);
                        stringBuilder.Append(":");
                    }
                    stringBuilder.Append(ts.Minutes.ToString("d2"));
                    stringBuilder.Append(":");
                    stringBuilder.Append(ts.Seconds.ToString("d2"));
                    ListTimeLbl = stringBuilder.ToString();
                }
                // OutTime keeps the parsed segment length as a TimeSpan before CutSum[i] is
                // overwritten in the same display form. An empty entry leaves OutTime at zero and
                // the text empty.
                if (CutSum[i] != "")
                {
                    OutTime = TimeSpan.Parse(CutSum[i]);
                    TimeSpan ts = TimeSpan.Parse(CutSum[i]);
                    StringBuilder stringBuilder = new StringBuilder();
                    if ((int)ts.TotalHours > 0)
                    {
                        stringBuilder.Append((int)ts.TotalHours);
                        stringBuilder.Append(":");
                    }
                    stringBuilder.Append(ts.Minutes.ToString("d2"));
                    stringBuilder.Append(":");
                    stringBuilder.Append(ts.Seconds.ToString("d2"));
                    CutSum[i] = stringBuilder.ToString();
                }
                // The codec label is replaced by the file extension, so "clip.mp4" gives "MP4".
                // The codec text read earlier serves only the error check.
                VidCodInfoLbl = System.IO.Path.GetExtension(OriginalFileName).ToUpper().TrimStart('.');
                // Each segment becomes a new checked row with zeroed progress, the wait status
                // icon, and its own cut points and effect values. ACodecs and VCodecs are always
                // empty here, and preferredvis mirrors the video icon state.
                listView1.Items.Add(new ListViewItemsData()
                {
                    ItemsName = FileName[i],
                    SourceFilePath = FileSizePath,
                    ListImage_Thumbnail = ListImage_Thumbnail,
                    ListFileSizeLbl = ListFileSizeLbl,
                    ListFileSizeLbl2 = ListFileSizeLbl2,
                    ListTimeLbl = ListTimeLbl,
                    FullDurationTime = ListOutTimeLbl,
                    VidCodInfoLbl = VidCodInfoLbl,
                    VidSizeInfoLbl = VidSizeInfoLbl,
                    VidBitrInfoLbl = VidBitrInfoLbl,
                    AudCodInfoLbl = AudCodInfoLbl,
                    AudBitrInfoLbl = AudBitrInfoLbl,
                    AudChInfoLbl = AudChInfoLbl,
                    ListStartCutLbl = StartPoz[i],
                    listStartIcovis = "Visible",
                    ListEndCutLbl = EndPoz[i],
                    listEndIcovis = "Visible",
                    ListCheck = "True",
                    listVidIcovis = listVidIcovis,
                    listAudIcovis = listAudIcovis,
                    ItemModify = ItemModify,
                    ListOutFileSizeLbl = ListOutFileSizeLbl,
                    ListOutTimeLbl = CutSum[i],
                    VidOutCodInfoLbl = VidOutCodInfoLbl,
                    AudOutCodInfoLbl = AudOutCodInfoLbl,
                    ElapsedTime = "0:00:00",
                    RemainTime = "0:00:00",
                    Percent = "0%",
                    OutTime = OutTime,
                    IsEncoding = false,
                    IsPaused = false,
                    StatusIcon = StatusIcon,
                    CutButtonIcon = "pack://application:,,,/ViennaResources;Component/Images/cutMenuIcon.png",
                    CutButtonText = "Szerkesztés",
                    subtitleTb = SubtitleFilePath[i],
                    InterlaceType = InterlaceType,
                    RotateValue = Rotate[i],
                    EffectFadeInValue = FadeIn[i],
                    EffectFadeOutValue = FadeOut[i],
                    EffectBWValue = EffectBW[i],
                    EffectSepiaValue = EffectSepia[i],
                    MusicFilePath = MusicfilePath[i],
                    EffectFadeAudio = FadeAudio[i],
                    Brightness_value = Brightness[i],
                    Contrast_value = Contrast[i],
                    Saturation_value = Saturation[i],
                    VieoDelay = VidDelay[i],
                    SubtitleDisable = DisableSub[i],
                    VBitrate = vBitrate,
                    ABitrate = ABitrate,
                    ACodecs = ACodecs,
                    VCodecs = VCodecs,
                    preferredvis = listVidIcovis,
                    resolutionOrABitrate = resolutionOrABitrate
                });
                // The recent list and the counters are refreshed once per segment. CodecsLabels
                // runs once, after all rows are added.
                RecentItemWrite(FileSizePath);
                CheckedCounter();
                ListViewItemsCounter();
            }
            CodecsLabels();
        }

        /// <summary>
        /// Lets the user pick several media files at once and passes every chosen path to AddFiles;
        /// cancelling adds nothing.
        /// </summary>
        private void OpenFiles()
        {
            Microsoft.Win32.OpenFileDialog fileopen = new Microsoft.Win32.OpenFileDialog();
            fileopen.Filter = "Videó és hangfájlok|*.avi;*.mkv;*.mp4;*.mpg;*.3g2;*.3gp;*.mov;*.vob;*.flv;*.mpeg;*.mjpeg;*.wmv;*.dav;*.ts;*.mp3;*.m4a;*.wma;*.wav;*.ogg;*.ac3;*.mp2|Videófájlok|*.avi;*.mkv;*.mp4;*.mpg;*.3g2;*.3gp;*.mov;*.vob;*.flv;*.mpeg;*.mjpeg;*.wmv;*.dav;*.ts|Hangfájlok|*.mp3;*.m4a;*.wma;*.wav;*.ogg;*.ac3;*.mp2|Minden fájl (*.*)|*.*";
            // FilterIndex is 1-based, so the first of the four entries, which covers both video
            // and audio extensions, is preselected. The other three entries are video only, audio
            // only and all files.
            fileopen.FilterIndex = 1;
            fileopen.RestoreDirectory = true;
            fileopen.Multiselect = true;
            if (fileopen.ShowDialog() == true)
            {
                AddFiles(fileopen.FileNames);
            }
        }

        /// <summary>
        /// Overrides the MediaInfo property names used by VideoCutText with values from the INI
        /// file at Path, in the Video, Audio or General section. A key that reads empty leaves the
        /// current name unchanged, so only the listed keys can be replaced.
        /// </summary>
        private void MediaInfoSwitch(string Path)
        {
            Ini.IniFile MediaInfo = new Ini.IniFile(Path);
            if (MediaInfo.IniReadValue("Video", "Codec") != "")
                MedInfoVCod = MediaInfo.IniReadValue("Video", "Codec");
            if (MediaInfo.IniReadValue("Video", "Bitrate") != "")
                MedInfoVBitr = MediaInfo.IniReadValue("Video", "Bitrate");
            if (MediaInfo.IniReadValue("Video", "ScanType") != "")
                MedInfoVScan = MediaInfo.IniReadValue("Video", "ScanType");
            if (MediaInfo.IniReadValue("Video", "BitrateNominal") != "")
                MedInfoVBitrN = MediaInfo.IniReadValue("Video", "BitrateNominal");
            if (MediaInfo.IniReadValue("Audio", "Codec") != "")
                MedInfoACod = MediaInfo.IniReadValue("Audio", "Codec");
            if (MediaInfo.IniReadValue("Audio", "Bitrate") != "")
                MedInfoABitr = MediaInfo.IniReadValue("Audio", "Bitrate");
            if (MediaInfo.IniReadValue("Audio", "Channel") != "")
                MedInfoACh = MediaInfo.IniReadValue("Audio", "Channel");
            if (MediaInfo.IniReadValue("Audio", "BitrateNominal") != "")
                MedInfoABitrN = MediaInfo.IniReadValue("Audio", "BitrateNominal");
            if (MediaInfo.IniReadValue("General", "Duration") != "")
                MedInfoDur = MediaInfo.IniReadValue("General", "Duration");
        }
    }
}
