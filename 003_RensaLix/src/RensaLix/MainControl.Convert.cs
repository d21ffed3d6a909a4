/*
 * Builds the conversion list and drives encoding of its checked rows. AddFiles probes each file
 * with MediaInfo, using ffprobe when no duration is found, and derives display strings, a
 * thumbnail, column visibility, requested bitrates and an estimated output size before it appends
 * a ListViewItemsData row. ConvertButton_Click reads ini limits, resets finished rows and calls
 * Converting. Converting copies each checked, idle row's settings into static FFMPEG fields and
 * starts its encode, up to EncodingMaxCount at a time. Progress comes back through FFMPEG events
 * and its per-ID dictionaries, which Encode_Check and ItemChange copy onto the row with the
 * matching ID.
 */
using System;
using System.IO;
using System.Diagnostics;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Threading;
using System.Windows.Threading;
using NAudio.Wave;
using ViennaConv;
using Microsoft.Win32;
using PelmeLix;
using System.ComponentModel;
using Ini;
using System.Text;
using System.Text.RegularExpressions;
using System.Globalization;
using System.Xml.Linq;
using MediaInfoLib;
using System.Dynamic;
using SharpCompress.Readers;
using SharpCompress.Common;

namespace RensaLix
{
    public partial class MainControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// When neither the convert tab nor the DVD tab is selected, it switches to the convert tab
        /// and calls itself again with the same files. Each file gets one row. A MediaInfo field
        /// that comes back empty is replaced by a fallback before the row is built, so later steps
        /// can rely on those values.
        /// </summary>
        void AddFiles(string[] OpenFilename)
        {            
            if (ConvertTab.Tag.ToString() == "IsSelected" || DVDCreateTab.Tag.ToString() == "IsSelected") {
                //convert és DVD fülön
                foreach (var filename in OpenFilename) {
                    // The suffix index picked below selects from this array, so files of a
                    // terabyte or more still show in GB.
                    string[] sizes = { "B", "KB", "MB", "GB" };
                    double len = new System.IO.FileInfo(System.IO.Path.GetFullPath(filename)).Length;
                    // Length is a long, so the division by 1024 is done on integers before the
                    // result becomes a double. For example, 1536 bytes gives kb = 1 and the text
                    // "1 kB".
                    double kb = new System.IO.FileInfo(System.IO.Path.GetFullPath(filename)).Length / 1024;
                    // sizing
                    int order = 0;
                    // Worked example: 5,368,709 bytes becomes 5242.88 and then about 5.12, so
                    // order is 2 and the text is "5.12 MB". The order + 1 < sizes.Length test
                    // stops at GB, so 2 TB shows as "2048 GB".
                    while (len >= 1024 && order + 1 < sizes.Length) {
                        order++;
                        len = len / 1024;
                    }
                    // File méret kiírása
                    string filesizeFull = String.Format("{0:0.##} {1}", len, sizes[order]);
                    //File méret kb-ban
                    string fileSizekb = kb.ToString() + " kB";

                    string filename2 = System.IO.Path.GetFileName(filename); //kiterjesztéssel
                    string nameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(filename);//kiterjesztés nélkül
                    string filepath = System.IO.Path.GetFullPath(filename);   //filenak további infói
                    string VBitrateInfolbl = "";
                    string ABitrateInfolbl = "";
                    string VidLengthFull = "";
                    string VidCodInfol = "";
                    string AudCodInfol = "";
                    string AudACh = "";
                    MediaInfo MI = new MediaInfo();
                    MI.Open(System.IO.Path.GetFullPath(filename));
                    // This duration string is later passed to TimeSpan.Parse in several places, so
                    // any value other than "" or "N/A" must be in a form TimeSpan accepts.
                    VidLengthFull = MI.Get(StreamKind.General, 0, MedInfoDur);  //General fültől végigolvassa a file adatát
                    if (VidLengthFull == "") {
                        VidLengthFull = "N/A";
                    }
                    // The check above has already turned an empty result into "N/A", so this fallback runs
                    // whenever MediaInfo gives no duration.
                    if (VidLengthFull == "" || VidLengthFull == "N/A") {
                        // FFMPEG.InfoKnow and FFMPEG.InfoLength are static fields that are read
                        // after a fixed 200 ms wait. If InfoKnow is false when they are read, the
                        // duration stays "N/A".
                        FFMPEG ffprobe = new FFMPEG();
                        ffprobe.ffprobeInfo(Path.GetFullPath(filename));
                        // give ffprobe a moment to report the duration
                        Thread.Sleep(200);
                        if (FFMPEG.InfoKnow == false) {
                            VidLengthFull = "N/A"; // maradjon a default érték
                        }
                        else {
                            // replace with exact value
                            VidLengthFull = FFMPEG.InfoLength;
                        }
                    }

                    // cover art (als külön channel, akkor igen)
                    string Cover = MI.Get(StreamKind.General, 0, MedInfoCover);
                    // The flag is set in both branches for every file, so a previous file's cover
                    // setting never carries over to the next one.
                    if (Cover == "Yes") {
                        VideoThumb.Cover = true;
                    } else {
                        VideoThumb.Cover = false;
                    }


                    // Vid Codec
                    VidCodInfol = MI.Get(StreamKind.Video, 0, MedInfoVCod);

                    // Aud Codec
                    AudCodInfol = MI.Get(StreamKind.Audio, 0, MedInfoACod);

                    // Aud Bitrate
                    string AudBitrInfol = MI.Get(StreamKind.Audio, 0, MedInfoABitr);

                    // VidSize & Res
                    string VideoSize = MI.Get(StreamKind.Video, 0, "Width") + "X" + MI.Get(StreamKind.Video, 0, "Height");
                    // Without a width, VideoSize would hold just "X", so it is blanked instead.
                    if (MI.Get(StreamKind.Video, 0, "Width") == "") {
                        VideoSize = "";
                    }
                    // Vid Bitrate
                    string vbitrate = MI.Get(StreamKind.Video, 0, MedInfoVBitr);

                    // First fallback for the video bitrate: when the video stream reports a
                    // numeric ID, the file's overall bitrate from the General stream is used;
                    // otherwise another video bitrate field is tried. Either result may still be
                    // empty.
                    if (vbitrate == "") {
                        int parsedValue;
                        if (Int32.TryParse(MI.Get(StreamKind.Video, 0, "ID"), out parsedValue))
                        {
                            vbitrate = MI.Get(StreamKind.General, 0, MedInfoFullBitrate);
                        }
                        else
                        {
                            vbitrate = MI.Get(StreamKind.Video, 0, MedInfoVBitrN);
                        }
                    }

                    if (AudBitrInfol == "")
                    {
                        string AudBitrInfolLc = MI.Get(StreamKind.Audio, 0, MedInfoABitrLC);
                        // For this profile value no bitrate is read from the file, and 128 kb/s is
                        // filled in.
                        if (AudBitrInfolLc == "LC SBR")
                        {
                            // (LC = Low Complexity, SBR = Spectral Band Replication)
                            AudBitrInfol = "128 kb/s";
                        }
                        else {
                            AudBitrInfol = MI.Get(StreamKind.Audio, 0, MedInfoABitrN);
                        }
                        // no value in result from mediainfo? then at least produce some info
                        if (AudBitrInfol == "")
                        {
                            // After this block AudBitrInfol is never empty. The Auto audio bitrate
                            // and the size estimate below depend on that.
                            AudBitrInfol = "128 kb/s";
                        }
                    }

                    // The combined column shows the audio bitrate for files without video, or the
                    // frame size with '*' for video files, for example "1920*1080".
                    string resolutionOrABitrate = AudBitrInfol;

                    if (MI.Get(StreamKind.Video, 0, "Width") != "") {
                        resolutionOrABitrate = VideoSize.Replace('X', '*');
                    }

                    // Aud ch
                    AudACh = MI.Get(StreamKind.Audio, 0, MedInfoACh);

                    // File Modified
                    string ItemModify = new System.IO.FileInfo(System.IO.Path.GetFullPath(filename)).LastWriteTime.ToString();

                    // Visible Col

                    string colVis = "Visible"; // both empty, decides column visibility
                    string audVis = "Visible";
                    // The video column is hidden only when MediaInfo reports neither a bitrate nor
                    // a codec, and the bitrate fallback above also found nothing.
                    if (MI.Get(StreamKind.Video, 0, MedInfoVBitr) == "" && MI.Get(StreamKind.Video, 0, MedInfoVCod) == "") {
                        // we may still have calculated a value?
                        if (vbitrate == "") {
                            colVis = "Hidden";
                        }
                    }
                    // Audio visibility is judged on the raw MediaInfo values, not on AudBitrInfol.
                    // The "128 kb/s" default therefore does not keep the audio column visible for
                    // a file that has no audio stream.
                    if (MI.Get(StreamKind.Audio, 0, MedInfoABitr) == "" && MI.Get(StreamKind.Audio, 0, MedInfoACod) == "") {
                        audVis = "Hidden";
                    }

                    // Képnáztato
                    string ListImage_Thumbnail = ""; //default

                    // Interlaced scanorder detection
                    string InterlaceType = "";
                    // With video disabled, the only-audio checkbox and MusicFiles(true) are set
                    // only after the window has loaded, and InterlaceType stays empty.
                    if (FFMPEG.disable_video) {
                        // we set audio extraction mode
                        if (LoadedWindow) {
                            onlyaudioCb.IsChecked = true;
                            MusicFiles(true);
                        }
                    }
                    else {
                        // A file counts as audio only when its video column is hidden while audio
                        // is present. LastVideoContainer stores the current container name before
                        // MusicFiles(true) is called.
                        if (colVis == "Hidden" && audVis == "Visible") {
                            VideoThumb.Audio = true;
                            LastVideoContainer = SettingsPreload.ContainerName; // last audio visual container name
                            MusicFiles(true);
                        }
                        else {
                            VideoThumb.Audio = false;
                            MusicFiles(false);
                            // Scan type is read only when the ini asks for automatic interlace
                            // handling. An empty InterlaceType means Converting() leaves the interlace
                            // settings untouched for this item.
                            if (ini.IniReadValue("HWAcc", "HWInterlacedDV") == "auto") {
                                InterlaceType = MI.Get(StreamKind.Video, 0, MedInfoVScan);
                            }
                        }
                    }
                    // This check runs after the branch above, so when MediaInfo reports that its
                    // library could not load, the file is treated as video whatever that branch
                    // decided.
                    if (VidCodInfol == "Unable to load MediaInfo library")
                    {
                        VideoThumb.Audio = false;
                        MusicFiles(false);
                    }

                    // ThumbPath is read after ThumbnailCreate. The checks that follow override the
                    // path in order, and the last one that matches wins. A missing thumbnail gives
                    // the no-thumbnail image, or the audio icon for an audio file. An unknown
                    // duration gives the no-thumbnail image in every case.
                    VideoThumb.ThumbnailCreate(filepath, VidLengthFull);
                    ListImage_Thumbnail = VideoThumb.ThumbPath;

                    BitmapImage thumbnailImage = new BitmapImage();
                    try {
                        thumbnailImage.BeginInit();
                        // With OnLoad the image is read completely at EndInit. A bad path or an
                        // unreadable file therefore throws here, inside the try block, and is not
                        // left for later.
                        thumbnailImage.CacheOption = BitmapCacheOption.OnLoad; //FONTOS, különben nem fog tudni mindet kijelölni             
                        thumbnailImage.UriSource = new Uri(ListImage_Thumbnail, UriKind.RelativeOrAbsolute);
                        thumbnailImage.EndInit();
                    }
                    catch (Exception) {
                        // Only the path string goes into the row, so a failed load just switches
                        // the path to the packaged placeholder.
                        ListImage_Thumbnail = "pack://application:,,,/ViennaResources;Component/Images/NoAvailableThumbnail.png";
                    }
                    // No Thumbnail Found Generate Thumbnail catch
                    if (!File.Exists(VideoThumb.ThumbPath)) {
                        ListImage_Thumbnail = "pack://application:,,,/ViennaResources;Component/Images/NoAvailableThumbnail.png";
                    }
                    // No thumb but only music
                    if (!File.Exists(VideoThumb.ThumbPath) && VideoThumb.Audio) {
                        // No Thumbnail No source
                        ListImage_Thumbnail = "pack://application:,,,/ViennaResources;Component/Images/onlyAudioIcon.png";
                    }
                    // No Duration info in container? then cannot be encoded
                    if (VidLengthFull == "N/A" || VidLengthFull == "") {
                        ListImage_Thumbnail = "pack://application:,,,/ViennaResources;Component/Images/NoAvailableThumbnail.png";
                    }

                    // Video bitrate calculation, overriden if specific bitrate has been selected

                    if (SettingsPreload.VBitrateName == "" || SettingsPreload.VBitrateName == null || SettingsPreload.VBitrateName == "Auto") {
                        // Auto
                        if (!VideoThumb.Audio && vbitrate != "") {
                            // simple calc, only possible if video exists

                            string vbitratevalue;
                            // Auto mode turns the source video bitrate into whole kb/s and passes
                            // it, together with the frame width, to AutoVBitrate. It is skipped
                            // for audio files and when no bitrate was found, which leaves
                            // VBitrateInfolbl empty.
                            if (vbitrate.Contains(" Mb/s"))
                            {
                                // mbps
                                vbitratevalue = Regex.Replace(vbitrate, " Mb/s", "").Replace(" ", string.Empty).Replace(',', '.');
                                // Changing ',' to '.' and parsing with InvariantCulture reads both
                                // "4,5 Mb/s" and "4.5 Mb/s" as 4.5. Multiplying by 1024 gives
                                // 4608, the value used as kb/s.
                                double doublevbitrate = double.Parse(vbitratevalue, CultureInfo.InvariantCulture) * 1024; //megabit to kilobit
                                int intvbitrate = (int)doublevbitrate;
                                vbitratevalue = intvbitrate.ToString();
                            }
                            else {
                                // kbps
                                vbitratevalue = Regex.Replace(vbitrate, " kb/s", "").Replace(" ", string.Empty);
                            }
                            // For the kb/s case, "5 000 kb/s" loses its unit and its spaces and
                            // becomes 5000. The width passed on the next line is parsed with
                            // int.Parse, and this branch is reached only for non-audio files that
                            // have a bitrate.
                            int VidBR = System.Convert.ToInt32(Double.Parse(vbitratevalue, CultureInfo.InvariantCulture));
                            VBitrateInfolbl = AutoVBitrate(VidBR, int.Parse(MI.Get(StreamKind.Video, 0, "Width")));
                        }
                    }
                    else {
                        // Specific VBitrate requested
                        VBitrateInfolbl = FFMPEG.VBitrate;
                    }

                    // Audio bitrate calculation, overriden if specific bitrate has been selected
                    if (SettingsPreload.AcodecsName == "" || SettingsPreload.AcodecsName == null || SettingsPreload.AcodecsName == "Auto") {
                        // Keeps the source audio bitrate in the encoder's "k" form, so "192 kb/s"
                        // becomes "192k".
                        string AudBR = Regex.Replace(AudBitrInfol, " kb/s", "").Replace(" ", string.Empty) + "k";
                        ABitrateInfolbl = AudBR;
                    }
                    else {
                        // Specific ABitrate requested
                        ABitrateInfolbl = FFMPEG.ABitrate;
                    }

                    // Visible Size label
                    string SizeLbl = "N/A";
                    // The size label is estimated only when the duration is known. If
                    // FFMPEG.ABitrate already holds a requested audio bitrate, that value is used;
                    // otherwise the source bitrates are used.
                    if (VidLengthFull != "" && VidLengthFull != "N/A") {
                        // Sizecalculate...
                        if (FFMPEG.ABitrate != null && FFMPEG.ABitrate != "") {
                            String AudioBitrate = FFMPEG.ABitrate;

                            // The trailing 'k' is removed before parsing, so "192k" gives 192.
                            string sanb = AudioBitrate.TrimEnd('k');
                            double AudioBitrateInt = Double.Parse(sanb, CultureInfo.InvariantCulture);

                            // A single-digit ABitrate from "0" to "9" is replaced by a fixed kb/s
                            // figure from this table before the size is estimated. Any other value
                            // keeps its parsed number.
                            if (FFMPEG.ABitrate == "0") { AudioBitrateInt = 245; }
                            if (FFMPEG.ABitrate == "1") { AudioBitrateInt = 225; }
                            if (FFMPEG.ABitrate == "2") { AudioBitrateInt = 190; }
                            if (FFMPEG.ABitrate == "3") { AudioBitrateInt = 175; }
                            if (FFMPEG.ABitrate == "4") { AudioBitrateInt = 165; }
                            if (FFMPEG.ABitrate == "5") { AudioBitrateInt = 130; }
                            if (FFMPEG.ABitrate == "6") { AudioBitrateInt = 115; }
                            if (FFMPEG.ABitrate == "7") { AudioBitrateInt = 100; }
                            if (FFMPEG.ABitrate == "8") { AudioBitrateInt = 85; }
                            if (FFMPEG.ABitrate == "9") { AudioBitrateInt = 65; }

                            double VB = 0;
                            TimeSpan LabelMaxSize = TimeSpan.Parse(VidLengthFull);
                            // For a file without video only the audio rate counts, and
                            // CalculateSize receives true in that case.
                            if (colVis == "Hidden" && audVis == "Visible") {
                                VB = AudioBitrateInt;
                                SizeLbl = CalculateSize(LabelMaxSize.TotalSeconds, VB, true) + "MB";
                            }
                            else {
                                // FFMPEG.ABitrate is known to be non-empty here, so this test
                                // really checks only for a requested video bitrate. For example,
                                // "2000k" plus 192 gives VB = 2192.
                                if (FFMPEG.VBitrate != "" && FFMPEG.ABitrate != "") {
                                    VB = AudioBitrateInt + Double.Parse(FFMPEG.VBitrate.TrimEnd('k'));
                                    SizeLbl = CalculateSize(LabelMaxSize.TotalSeconds, VB, false) + "MB";
                                }
                                else {
                                    // előttünk lévő fileok bitrate értéke
                                    if (vbitrate.Contains(" Mb/s"))
                                    {
                                        // When no video bitrate was requested, the source video
                                        // bitrate is converted the same way as in the Auto step,
                                        // for example 4.5 Mb/s becomes 4608, and then added to the
                                        // audio rate.
                                        string Vvbitrate = Regex.Replace(vbitrate, " Mb/s", "").Replace(" ", string.Empty).Replace(',', '.');
                                        double NotOpenVBmb = double.Parse(Vvbitrate, CultureInfo.InvariantCulture) * 1024; //megabit to kilobit
                                        int NotOpenVBk = (int)NotOpenVBmb;
                                        Vvbitrate = NotOpenVBk.ToString();
                                        VB = AudioBitrateInt + Double.Parse(Vvbitrate);
                                        SizeLbl = CalculateSize(LabelMaxSize.TotalSeconds, VB, false) + "MB";
                                    }
                                    // A source that reports no video bitrate keeps "N/A".
                                    else if (vbitrate != "") {
                                        // The kb/s source bitrate has its unit and spaces removed,
                                        // and is then added to the audio figure.
                                        string Vvbitrate = Regex.Replace(vbitrate, " kb/s", "").Replace(" ", string.Empty);

                                        VB = AudioBitrateInt + Double.Parse(Vvbitrate);
                                        SizeLbl = CalculateSize(LabelMaxSize.TotalSeconds, VB, false) + "MB";
                                    }
                                }
                            }
                            // When video is disabled, this overrides any estimate made above and
                            // uses only the audio rate.
                            if (FFMPEG.disable_video) {
                                VB = AudioBitrateInt;
                                SizeLbl = CalculateSize(LabelMaxSize.TotalSeconds, VB, true) + "MB";
                            }
                        }
                        else {
                            // Only when neither bitrate was requested is the estimate based on the
                            // source bitrates. If just one of them is set, SizeLbl stays "N/A".
                            if (FFMPEG.VBitrate == "" && FFMPEG.ABitrate == "") {
                                double VB = 0;

                                TimeSpan TotalTime = new TimeSpan(0);
                                if (VidLengthFull != "N/A") {
                                    TotalTime = TimeSpan.Parse(VidLengthFull);
                                }

                                string cubitrate;
                                // The video bitrate is converted to kb/s text as in the Auto step.
                                // An empty vbitrate gives an empty cubitrate.
                                if (vbitrate.Contains(" Mb/s"))
                                {
                                    // mbps
                                    cubitrate = Regex.Replace(vbitrate, " Mb/s", "").Replace(" ", string.Empty).Replace(',', '.');
                                    double ReCalcMb = double.Parse(cubitrate, CultureInfo.InvariantCulture) * 1024; //megabit to kilobit
                                    int ReCalcKb = (int)ReCalcMb;
                                    cubitrate = ReCalcKb.ToString();
                                }
                                else {
                                    // kbps
                                    cubitrate = Regex.Replace(vbitrate, " kb/s", "").Replace(" ", string.Empty);
                                }


                                // TrimEnd removes trailing 'k', 'b', '/' and 's' characters and
                                // stops at the space, so "128 kb/s" becomes "128 ", and the
                                // Replace then gives "128".
                                string CCalcAudBitrate = AudBitrInfol.TrimEnd(new char[] { 'k', 'b', '/', 's' }).Replace(" ", "");

                                // A file with both video and audio sums the two rates, for example
                                // 4608 + 128 = 4736. A file with audio only uses the audio rate.
                                // Any other combination leaves VB at 0.
                                if (colVis == "Visible" && audVis == "Visible" && cubitrate != "") {
                                    VB = double.Parse(CCalcAudBitrate, CultureInfo.InvariantCulture) + double.Parse(cubitrate, CultureInfo.InvariantCulture);
                                }
                                else if (colVis == "Hidden" && audVis == "Visible") {
                                    if (CCalcAudBitrate != "") {
                                        VB = double.Parse(CCalcAudBitrate, CultureInfo.InvariantCulture);
                                    }
                                }
                                // A video that reports no bitrate keeps "N/A".
                                if (colVis == "Hidden" || cubitrate != "")
                                    SizeLbl = CalculateSize(TotalTime.TotalSeconds, VB, false) + "MB";
                            }
                        }
                    }

                    // Output Container
                    String VidOutCont = SettingsPreload.ContainerName;

                    // Output Format Code
                    String VidOutFormCod = FFMPEG.ACodec;

                    // Empty list status icon
                    string StatusIcon = "pack://application:,,,/ViennaResources;Component/Images/status_wait.png";

                    // Time
                    String LengthTextBoxLabel = VidLengthFull;
                    // OutTime stays zero when the duration is unknown.
                    TimeSpan OutTime = new TimeSpan(0);
                    if (VidLengthFull != "N/A" && VidLengthFull != "") {
                        OutTime = TimeSpan.Parse(VidLengthFull);
                    }
                    // Hours are shown only when there is at least one full hour. For example,
                    // 1:05:09 stays "1:05:09" and 0:04:07 becomes "04:07". Using TotalHours means
                    // a 26-hour file shows 26 in the hour part rather than splitting off a day.
                    if (VidLengthFull != "N/A" && VidLengthFull != "") {
                        TimeSpan ts = TimeSpan.Parse(VidLengthFull);
                        StringBuilder Labelvidtime = new StringBuilder();
                        if (((int)ts.TotalHours) > 0) {
                            Labelvidtime.Append((int)ts.TotalHours);
                            Labelvidtime.Append(":");
                        }
                        Labelvidtime.Append(ts.Minutes.ToString("d2"));
                        Labelvidtime.Append(":");
                        Labelvidtime.Append(ts.Seconds.ToString("d2"));
                        LengthTextBoxLabel = Labelvidtime.ToString();
                    }
                    //Model the data to be used in the Listview
                    string VidCodInfoLblFinal = Path.GetExtension(filename).ToUpper().TrimStart(new char[] { '.' });
                    // Every new row starts checked and idle, with no cut points and zeroed
                    // progress. VidCodInfoLbl holds the file extension in upper case, without its
                    // dot, for example "MP4", rather than the codec name.
                    listView1.Items.Add(new ListViewItemsData() {
                        ItemsName = nameWithoutExtension,                                      		//ListName_col
                        SourceFilePath = filepath,                                    //Source File
                        ListImage_Thumbnail = ListImage_Thumbnail,                     //ListImage_col
                        ListFileSizeLbl = filesizeFull,                                   //list file size col
                        ListFileSizeLbl2 = fileSizekb,
                        ListTimeLbl = LengthTextBoxLabel,                                   //VidLengthCol
                        FullDurationTime = VidLengthFull,
                        VidCodInfoLbl = VidCodInfoLblFinal,                                  //VidCodInfoCol
                        VidSizeInfoLbl = VideoSize,                                    //VidSizeInfoCol
                        VidBitrInfoLbl = vbitrate,                                   //VidBitrInfgoCol
                        AudCodInfoLbl = AudCodInfol,                                 //AudCodInfoCol
                        AudBitrInfoLbl = AudBitrInfol,                                 //AudBitrInfoCol
                        AudChInfoLbl = AudACh,                                     //AudChInfoCol
                        ListStartCutLbl = "",               //StartCutCol
                        listStartIcovis = "Hidden",               //StartCutIconCol
                        ListEndCutLbl = "",                 //EndCutCol
                        listEndIcovis = "Hidden",                 //EndCutIconCol
                        ListCheck = "True",     //Jelölőnéző (bool true)
                        listVidIcovis = colVis, //VidInfoIconCol
                        listAudIcovis = audVis, //AudInfoIconCol
                        ItemModify = ItemModify,                                     //ItemModifyCol >tooltip col name
                        ListOutFileSizeLbl = SizeLbl,                   //MaxSizeCol
                        ListOutTimeLbl = LengthTextBoxLabel,                                    //OutFileLengthCol
                        VidOutCodInfoLbl = VidOutCont,                        //OutVidCodCol
                        AudOutCodInfoLbl = VidOutFormCod,                     //OutAudCodCol
                        ElapsedTime = "0:00:00",                        //ConvElapsCol
                        RemainTime = "0:00:00",                          //ConvRemainCol
                        Percent = "0%",                              //ConvPercentCol
                        OutTime = OutTime,
                        IsEncoding = false,
                        IsPaused = false,
                        StatusIcon = StatusIcon,
                        CutButtonIcon = "pack://application:,,,/ViennaResources;Component/Images/cutMenuIcon.png",
                        CutButtonText = "Szerkesztés",
                        subtitleTb = "",
                        InterlaceType = InterlaceType,
                        VBitrate = VBitrateInfolbl,
                        ABitrate = ABitrateInfolbl,
                        ACodecs = "",
                        VCodecs = "",
                        preferredvis = colVis,
                        resolutionOrABitrate = resolutionOrABitrate
                    });
                    // The recent list and the checked counter are updated once per added file,
                    // while the counters after the loop run once per call.
                    RecentItemWrite(filepath);
                    CheckedCounter();
                }
                // On the DVD tab the disc size is recalculated with "5000" once all files have
                // been added.
                ListViewItemsCounter();
                if (DVDCreateTab.Tag.ToString() == "IsSelected") {
                    DVDSizeCalculate("5000");
                }
                CodecsLabels();
            }
            else {
                // The recursive call enters the first branch only if switching to the convert tab
                // marked it as selected.
                ClearMainMenu();
                SelectedMainMenu(ConvertTab);
                AddFiles(OpenFilename);
	        }
        }

        /// <summary>
        /// Resets the run flags, reads the overwrite mode and the limit on parallel encodes, and
        /// clears rows left at 100 so they show zero progress before Converting starts new encodes.
        /// </summary>
        private void ConvertButton_Click(object sender, RoutedEventArgs e)
        {
            UserAbort = false;
            AllFinish = false;
            FFMPEG.DeleteTMP = false;
            if (ini.IniReadValue("Settings", "FileOverWrite") != null) {
                FFMPEG.OutfileAccess = int.Parse(ini.IniReadValue("Settings", "FileOverWrite"));
            } else { FFMPEG.OutfileAccess = 2; }
            HWAccel();
            X264_X265_Read();
            listChecked = 0;
            int parsedValue;
            // A MaxProcess value that is missing or not a number allows up to 999 encodes at once.
            if (Int32.TryParse(ini.IniReadValue("Settings", "MaxProcess"), out parsedValue)) {
                EncodingMaxCount = int.Parse(ini.IniReadValue("Settings", "MaxProcess"));
            } else {
                EncodingMaxCount = 999;
            }
            // Only the progress fields of finished rows are reset here. Rows still marked as
            // encoding keep their state.
            for (int i = 0; i < listView1.Items.Count; i++) {
                ListviewObject = ((ListViewItemsData)listView1.Items[i]);
                if (ListviewObject.ProgressbarValue == "100") {
                    ListviewObject.Percent = "0%";
                    ListviewObject.ProgressbarMaximumValue = "0";
                    ListviewObject.ProgressbarValue = "0";
                }
            }
            Converting();
            CodecsLabels();
        }

        /// <summary>
        /// Walks every row in list order and starts encodes for checked rows that are not already
        /// encoding, while EncodingCount stays below EncodingMaxCount. The encoder takes its
        /// settings from static FFMPEG fields, so each row's values are copied in just before its
        /// StartEncode call.
        /// </summary>
        private void Converting()
        {
            if (listView1.Items.Count > 0) {
                FFMPEG ffmpeg = new FFMPEG();
                ffmpeg.ErrorEvent += new System.EventHandler(ErrorFinish);
                for (int i = 0; i < listView1.Items.Count; i++) {
                    // Resolution is cleared for every row, so a value set for one row is not
                    // reused by the next row.
                    FFMPEG.Resolution = "";
                    ListviewObject = ((ListViewItemsData)listView1.Items[i]);
                    // A row whose path starts with any URLList entry, or ends in ".m3u8", ends the
                    // whole pass at once. Later rows are not started, and the elapsed-time
                    // stopwatch is not started either.
                    if(URLList != null) {
                        for (int u = 0; u < URLList.Count; u++) {
                            if (ListviewObject.SourceFilePath.StartsWith(URLList[u]) || ListviewObject.SourceFilePath.EndsWith(".m3u8")) {
                                return;
                            }
                        }
                    }
                    // The debug flag is only ever set to true in this loop, never back to false.
                    if (ini.IniReadValue("Settings", "Debug") == "true") { FFMPEG.Debug = true; }
                    // listChecked counts every checked row, including rows that are already
                    // encoding. ConvertButton_Click zeroes it before each pass.
                    if (ListviewObject.ListCheck == "True") { listChecked++; }
                    if (!ListviewObject.IsEncoding && ListviewObject.ListCheck == "True") {
                        // Once the limit is reached, the remaining checked rows wait.
                        // EncodingCount grows only for encodes that are reported as started.
                        if (EncodingCount < EncodingMaxCount) {
                            MediaInfo MI = new MediaInfo();
                            MI.Open(System.IO.Path.GetFullPath(ListviewObject.SourceFilePath));

                            // interlace detection
                            if (ListviewObject.InterlaceType == "Interlaced" || ListviewObject.InterlaceType == "Mixed") {
                                // For an Interlaced or Mixed row, interlace handling is turned on
                                // with the scan order taken from MediaInfo: top field first gives
                                // 2 and bottom field first gives 1. Any other order keeps the
                                // previous InterlacedScanOrder.
                                FFMPEG.HWInterlacedDV = true;
                                if (MI.Get(StreamKind.Video, 0, "ScanOrder/String") == "Top Field First") { FFMPEG.InterlacedScanOrder = 2; }
                                if (MI.Get(StreamKind.Video, 0, "ScanOrder/String") == "Bottom Field First") { FFMPEG.InterlacedScanOrder = 1; }
                                FFMPEG.InterlacedScanMethod = 2; //2: Set interlacing for all frames;
                            }
                            // A row with an empty InterlaceType matches neither test, so the
                            // static interlace values set for an earlier row still apply to it.
                            if (ListviewObject.InterlaceType == "Progressive") {
                                FFMPEG.HWInterlacedDV = false;
                                FFMPEG.InterlacedScanOrder = 0;
                                FFMPEG.InterlacedScanMethod = 0;
                            }


                            // The remaining per-row edits, such as rotation, effects, picture
                            // levels, extra audio, delay, metadata and subtitle switch, are copied
                            // into the static FFMPEG fields as they are.
                            FFMPEG.vidRotate = ListviewObject.RotateValue.ToString();

                            FFMPEG.EffectFadeIn = ListviewObject.EffectFadeInValue;
                            FFMPEG.EffectFadeOut = ListviewObject.EffectFadeOutValue;
                            FFMPEG.EffectBW = ListviewObject.EffectBWValue;
                            FFMPEG.EffectSepia = ListviewObject.EffectSepiaValue;
                            FFMPEG.EffectFadeAudio = ListviewObject.EffectFadeAudio;

                            // values are passed on even when they are the defaults
                            FFMPEG.Brightness = ListviewObject.Brightness_value;
                            FFMPEG.Contrast = ListviewObject.Contrast_value;
                            FFMPEG.Saturation = ListviewObject.Saturation_value;


                            // The row's music file path is handed to the encoder as its audio
                            // path.
                            FFMPEG.AudioPath = ListviewObject.MusicFilePath;

                            // The row's delay value is passed through to the encoder without
                            // change.
                            FFMPEG.vDelay = ListviewObject.VieoDelay;

                            // metadata info
                            FFMPEG.MetaData = ListviewObject.MetaData;

                            // The subtitle-disable flag is copied from the row.
                            FFMPEG.SubDisable = ListviewObject.SubtitleDisable;

                            // These are the bitrates AddFiles stored on the row, and StartEncode
                            // reads them through the static fields.
                            FFMPEG.ABitrate = ListviewObject.ABitrate;
                            FFMPEG.VBitrate = ListviewObject.VBitrate;

                            // An empty Resolution on the row keeps the "" set at the top of the
                            // loop.
                            if (ListviewObject.Resolution != "") {
                                FFMPEG.Resolution = ListviewObject.Resolution;
                            }

                            // Visible command window

                            if (ini.IniReadValue("Settings", "HideCMD") == "false") {
                                // HideCMD is only ever set to false in this code, so once it is
                                // false it stays false for later rows in the same run.
                                FFMPEG.HideCMD = false;
                            }

                            // check if force cover art ...
                            if (ListviewObject.IsCover) {
                                // For a row marked as cover art, its thumbnail path becomes the
                                // cover image and idv3 is turned on. Neither field is cleared for
                                // later rows here.
                                FFMPEG.cover = ListviewObject.ListImage_Thumbnail;
                                FFMPEG.idv3 = true;
                            }

                            // The subtitle is copied from the row and cleared again only after an
                            // encode has started.
                            FFMPEG.subtitle = ListviewObject.subtitleTb;

                            // The output name is TargetTb.Text joined directly to the item name,
                            // so the folder text must already end with a path separator.
                            ffmpeg.StartEncode(
                                ListviewObject.SourceFilePath,
                                TargetTb.Text + ListviewObject.ItemsName,
                                ListviewObject.FullDurationTime,
                                ListviewObject.ListStartCutLbl,
                                ListviewObject.ListEndCutLbl);

                            // The new encode's ID comes from the static FFMPEG.ConvertID right
                            // after StartEncode. The 100 ms pause follows, before the start check
                            // below.
                            ListviewObject.ID = FFMPEG.ConvertID;
                            Thread.Sleep(100);

                            // Conv Finish
                            if (!StartedEncode) {
                                // The finish and progress handlers are attached while
                                // StartedEncode is still false. StartedEncode becomes true once an
                                // encode is reported as started.
                                ffmpeg.ConvertingEnd += new System.EventHandler(EncodeFinish);
                                ffmpeg.ConvertingData += new System.EventHandler(Encode_Check);
                            }

                            // FFmpeg sikerült-e elindulni
                            if (FFMPEG.FFConverting[ListviewObject.ID]) {
                                // FFConverting, looked up by ID, says whether the process started.
                                // A row that did not start stays not encoding and is tried again
                                // on the next pass.
                                StartedEncode = true;
                                ListviewObject.ProgressbarMaximumValue = "100";
                                ListviewObject.IsEncoding = true;
                                ListviewObject.CutButtonIcon = "pack://application:,,,/ViennaResources;Component/Images/Pause-Normal.png";
                                ListviewObject.CutButtonText = "Szünet";
                                FFMPEG.subtitle = "";
                                ListviewObject.StatusIcon = "pack://application:,,,/ViennaResources;Component/Images/rotate180.png";


                                // Debug file
                                if (ini.IniReadValue("Settings", "Debug") == "true") {
                                    FFMPEG.Debug = true;
                                    bool append = true;
                                    // Appends to the debug log in the documents folder, so entries
                                    // from earlier runs are kept.
                                    StreamWriter streamw = new StreamWriter(docs + "\\ViennaOut.txt", append);
                                    streamw.WriteLine("Forrás: " + ListviewObject.SourceFilePath);
                                    streamw.WriteLine("Cél: " + TargetTb.Text);
                                    // The command line is logged only when a nonzero ID was
                                    // assigned.
                                    if (ListviewObject.ID != 0) {
                                        streamw.WriteLine("Parancs: " + FFMPEG.FFMpegCommands[ListviewObject.ID]);
                                    }
                                    streamw.WriteLine("Konvertálás kezdete: " + DateTime.Now);
                                    streamw.WriteLine("---------------------------------------------------------");
                                    streamw.Close();
                                }
                                // The running count grows only here. Converting never lowers it.
                                EncodingCount++;
                            }
                        }
                    }
                }
                // Holds the number of checked rows found in this pass.
                listcount = listChecked; // 0-nál indul 1-től kezdődik
                // The overall stopwatch is started on the first pass and keeps running across
                // later passes.
                if (!elapsedTime.IsRunning) {
                    elapsedTime.Start();
                }
            }
        }

        /// <summary>
        /// On the download tab, toggles pause for all downloads and swaps the button icon and text
        /// to match the new state. On any other tab it only scans the rows, returns at the first
        /// URL or ".m3u8" row, and takes no other action.
        /// </summary>
        private void DownloadButton_Click(object sender, RoutedEventArgs e)
        {
            if (listView1.Items.Count > 0) {
                if (DownloadTab.Tag.ToString() == "IsSelected") {
                    BitmapImage buttonImage = new BitmapImage();
                    if (!DownloadIsPaused) {
                        Youtube.PauseAllDownloads(true);
                        DownloadIsPaused = true;
                        buttonImage.BeginInit();
                        buttonImage.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/remuseIcon.png");
                        buttonImage.EndInit();
                        ConvertBtText.Text = "Folytatás";
                        ConvertBtImage.Source = buttonImage;
                    }
                    else if (DownloadIsPaused) {
                        // Resuming sets the pause image again, so the button offers to pause.
                        Youtube.PauseAllDownloads(false);
                        DownloadIsPaused = false;
                        buttonImage.BeginInit();
                        buttonImage.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/Pause-Normal.png");
                        buttonImage.EndInit();
                        ConvertBtText.Text = "Szüneteltetés";
                        ConvertBtImage.Source = buttonImage;
                    }
                }
                else {
                    // This scan only returns early and changes no state.
                    for (int i = 0; i < listView1.Items.Count; i++) {
                        ListviewObject = ((ListViewItemsData)listView1.Items[i]);
                        if (URLList != null) {
                            for (int u = 0; u < URLList.Count; u++) {
                                if (ListviewObject.SourceFilePath.StartsWith(URLList[u]) || ListviewObject.SourceFilePath.EndsWith(".m3u8")) {
                                    return;
                                }
                            }
                        }
                    }
                }
            }
        }

        private void ClearFFMPEGSettings()
        {
        }

        /// <summary>
        /// Progress handler: the sender carries the encode ID as text. For each checked row with
        /// that ID, it copies whichever progress values the FFMPEG dictionaries hold for that ID.
        /// It then posts the total elapsed time to TimerLabel.
        /// </summary>
        private void Encode_Check(object s, EventArgs e)
        {
            // int.Parse throws if the sender's text is not a number.
            int x = int.Parse(s.ToString());
            for (int i = 0; i < listView1.Items.Count; i++) {
                ListViewItemsData item = ((ListViewItemsData)listView1.Items[i]);
                if (item.ListCheck == "True") {
                    if (item.ID == x) {
                        if (FFMPEG.FFPercent.ContainsKey(x)) {
                            // Percent
                            item.Percent = FFMPEG.FFPercent[x];
                        }
                        if (FFMPEG.FFProgress.ContainsKey(x)) {
                            // The bar value is the percent text without its '%' sign, so "42%"
                            // becomes "42".
                            item.ProgressbarValue = FFMPEG.FFPercent[x].TrimEnd(new char[] { '%' });
                        }
                        if (FFMPEG.FFElapsedTime.ContainsKey(x)) {
                            item.ElapsedTime = FFMPEG.FFElapsedTime[x];
                        }
                        if (FFMPEG.FFRemain.ContainsKey(x)) {
                            item.RemainTime = FFMPEG.FFRemain[x];
                        }
                    }
                }
            }
            // alltimes is captured before BeginInvoke, so the label shows the time as of this
            // event, even though it is drawn later.
            alltimes = elapsedTime.Elapsed;
            // BeginInvoke queues the label update on the label's dispatcher thread and returns
            // without waiting for it.
            TimerLabel.Dispatcher.BeginInvoke((ThreadStart)delegate () {
                TimerLabel.Content = alltimes.ToString(@"hh\:mm\:ss");
            });

        }

        /// <summary>
        /// Error handler: the sender is the failing encode's ID, boxed as an int.
        /// </summary>
        private void ErrorFinish(object s, EventArgs e)
        {
            Thread.Sleep(100);
            // The explicit cast throws if the sender is not a boxed int.
            int sendID = (int)s;
            //errorfile 
            for (int i = 0; i < listView1.Items.Count; i++) {
                ListviewObject = ((ListViewItemsData)listView1.Items[i]);
                if (ListviewObject.ID > 0) {
                    try {
                        // For the row with the failing ID, an ErrorCode entry together with a
                        // non-empty ErrorID map gives the row the mapped ID. A lookup that throws,
                        // such as an ID missing from ErrorCode, is ignored by the empty catch, and
                        // the loop moves on.
                        if (FFMPEG.ErrorCode[ListviewObject.ID] != null && ListviewObject.ID != 0) {
                            if (ListviewObject.ID == sendID) {
                                if (FFMPEG.ErrorID.Count > 0) {
                                    ListviewObject.ID = FFMPEG.ErrorID[ListviewObject.ID];
                                    // The tick handler and the 100 ms interval are added only
                                    // while the timer is off, so a running timer does not get a
                                    // second handler.
                                    if (EncodeTimer.IsEnabled == false) {
                                        EncodeTimer.IsEnabled = true;
                                        EncodeTimer.Tick += new EventHandler(EncodeTimer_Tick);
                                        EncodeTimer.Interval = new System.TimeSpan(0, 0, 0, 0, 100);
                                    }
                                }
                            }
                        }
                    }
                    catch (Exception) { }
                }
            }
        }
        private void EncodeTimer_Tick(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Refreshes one row, chosen by list index, from the FFMPEG dictionaries for the given ID.
        /// Unlike Encode_Check it does not check the row's ID or checkbox, and it also copies the
        /// calculated output size.
        /// </summary>
        private void ItemChange(int index, int ID)
        {
            ListViewItemsData listviewitem = ((ListViewItemsData)listView1.Items[index]);
            // -- Percent és Size
            if (FFMPEG.FFPercent.ContainsKey(ID)) {
                listviewitem.Percent = FFMPEG.FFPercent[ID];
            }
            if (FFMPEG.FFProgress.ContainsKey(ID)) {
                listviewitem.ProgressbarValue = FFMPEG.FFProgress[ID].ToString();
            }
            if (FFMPEG.FFElapsedTime.ContainsKey(ID)) {
                listviewitem.ElapsedTime = FFMPEG.FFElapsedTime[ID];
            }
            if (FFMPEG.FFRemain.ContainsKey(ID)) {
                listviewitem.RemainTime = FFMPEG.FFRemain[ID];
            }
            // The size figure from the running encode replaces the estimate that AddFiles wrote
            // into the same column.
            if (FFMPEG.FFCalcSize.ContainsKey(ID)) {
                listviewitem.ListOutFileSizeLbl = FFMPEG.FFCalcSize[ID];
            }
        }
    }
}
