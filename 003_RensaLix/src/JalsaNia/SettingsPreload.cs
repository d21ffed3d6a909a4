using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Xml;
using System.Windows;
using System.Windows.Controls;
using System.IO;
using System.Xml.Linq;
using System.Diagnostics;
using RensaLixYoutube;
using ViennaConv;
using Microsoft.Win32;
using System.Reflection;


namespace JalsaNia
{
    class SettingsPreload
    {

        static string RootPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        public static string PresetName;
        public static string PresetIcon;
        public static string VcodecsName;
        public static string AcodecsName;
        public static string ContainerName;
        public static string ResolutionName;
        public static string VBitrateName;
        public static string ABitrateName;
        public static string ASampleName;
        public static string AChannelName;
        public static string SubtitleName;
        public static string FPSName;
        public static string ColorspaceName;
        public static string VideoDownloaderFormats = "";
             
        static string ErrorLOGpath = Path.GetTempPath();
        public static XDocument axd = new XDocument(new XElement("Presets"));
        public static XDocument vxd = new XDocument(new XElement("Presets"));
        public static XDocument avxd;
        public static XDocument customxd;
        static Ini.IniFile ini = new Ini.IniFile(RootPath + "\\Settings.ini");

        //Hardware Acceleration Bools
        public static bool dxva2 = false;
        public static bool qsv = false;
        public static bool cuda = false;
        public static bool nvenc = false;
        public static bool amdvce = false;
        public static bool dxva2Set = false;
        public static bool qsvSet = false;
        public static bool cudaSet = false;
        public static bool nvencSet = false;
        public static bool amdvceSet = false;
        public static void PathRead()
        {

            // An empty ini value means the bundled Codecs folder is used. A configured path is
            // relative to the executable's folder, and ffprobe is expected next to ffmpeg.
            if (ini.IniReadValue("Path", "FFMpeg") != "")
            {
                FFMPEG.ffmpegPath = RootPath + "\\" + ini.IniReadValue("Path", "FFMpeg");
                FFMPEG.ffprobePath = RootPath + "\\" + Path.GetDirectoryName(ini.IniReadValue("Path", "FFMpeg")) + "\\" + "ffprobe.exe";
                Youtube.FFMpegPath = RootPath + "\\" + Path.GetDirectoryName(ini.IniReadValue("Path", "FFMpeg"));
            }
            else
            {
                FFMPEG.ffmpegPath = RootPath + "\\Codecs\\FFMpeg\\ffmpeg.exe";
                FFMPEG.ffprobePath = RootPath + "\\Codecs\\FFMpeg\\ffprobe.exe";
                Youtube.FFMpegPath = RootPath + "\\Codecs\\FFMpeg";
            }
            if (ini.IniReadValue("Path", "Youtube-dl") != "")
            {
                Youtube.YoutubePath = RootPath + "\\" + ini.IniReadValue("Path", "Youtube-dl");
            }
            else
            {
                Youtube.YoutubePath = RootPath + "\\Codecs\\Youtube\\youtube-dl.exe";
            }
        }
        public static void SettingsImport(string path)
        {

            try
            {

                XmlDocument mydoc = new XmlDocument();
                // A null resolver stops the parser from fetching external DTDs or entities that
                // the file references.
                mydoc.XmlResolver = null;
                mydoc.Load(path);
                //Read The Data 

                XmlNodeList PresetNameNode = mydoc.SelectNodes("CustomSettings/PresetName");
                XmlNodeList PresetIconNode = mydoc.SelectNodes("CustomSettings/PresetIcon");
                XmlNodeList VcodecsValueNode = mydoc.SelectNodes("CustomSettings/Vcodecs");
                // SelectSingleNode returns null when an element or attribute is absent, so reading
                // .Value here throws. Any missing field therefore aborts the import, and every
                // setting assigned before the failing line has already been applied.
                string vcodecsVal = mydoc.SelectSingleNode("CustomSettings/Vcodecs/@Value").Value;
                XmlNodeList AcodecsValueNode = mydoc.SelectNodes("CustomSettings/Acodecs");
                string acodecsVal = mydoc.SelectSingleNode("CustomSettings/Acodecs/@Value").Value;
                XmlNodeList ContainerValueNode = mydoc.SelectNodes("CustomSettings/Container");
                string containerVal = mydoc.SelectSingleNode("CustomSettings/Container/@Value").Value;
                XmlNodeList ResolutionValueNode = mydoc.SelectNodes("CustomSettings/Resolution");
                string resolutionVal = mydoc.SelectSingleNode("CustomSettings/Resolution/@Value").Value;
                XmlNodeList VBitrateValueNode = mydoc.SelectNodes("CustomSettings/VBitrate");
                string vbitrateVal = mydoc.SelectSingleNode("CustomSettings/VBitrate/@Value").Value;
                XmlNodeList ABitrateValueNode = mydoc.SelectNodes("CustomSettings/ABitrate");
                string abitrateVal = mydoc.SelectSingleNode("CustomSettings/ABitrate/@Value").Value;
                XmlNodeList AscpetRatioValueNode = mydoc.SelectNodes("CustomSettings/AscpetRatio");
                XmlNodeList ASampleValueNode = mydoc.SelectNodes("CustomSettings/ASample");
                string asampleVal = mydoc.SelectSingleNode("CustomSettings/ASample/@Value").Value;
                XmlNodeList AChannelValueNode = mydoc.SelectNodes("CustomSettings/AChannel");
                string achannelVal = mydoc.SelectSingleNode("CustomSettings/AChannel/@Value").Value;
                XmlNodeList SubtitleValueNode = mydoc.SelectNodes("CustomSettings/Subtitle");
                string subtitleVal = mydoc.SelectSingleNode("CustomSettings/Subtitle/@Value").Value;
                XmlNodeList ColorspaceValueNode = mydoc.SelectNodes("CustomSettings/Colorspace");
                string colorspaceVal = mydoc.SelectSingleNode("CustomSettings/Colorspace/@Value").Value;
                XmlNodeList FPSValueNode = mydoc.SelectNodes("CustomSettings/FPS");
                string fpsVal = mydoc.SelectSingleNode("CustomSettings/FPS/@Value").Value;
                XmlNodeList CopyVCodecsNode = mydoc.SelectNodes("CustomSettings/CopyVCodecs");
                XmlNodeList CopyACodecsNode = mydoc.SelectNodes("CustomSettings/CopyACodecs");
                XmlNodeList OnlyAudioNode = mydoc.SelectNodes("CustomSettings/OnlyAudio");
                XmlNodeList DisableAudioNode = mydoc.SelectNodes("CustomSettings/DisableAudio");
                XmlNodeList IDv3Node = mydoc.SelectNodes("CustomSettings/IDv3");

                XmlNodeList CustomResolutionNode = mydoc.SelectNodes("CustomSettings/CustomResolution");
                XmlNodeList RotateNode = mydoc.SelectNodes("CustomSettings/Rotate");

                //Set The Values
                if (PresetNameNode != null)
                {
                    PresetName = PresetNameNode.Item(0).InnerText;
                }
                if (PresetIconNode != null)
                {
                    PresetIcon = PresetIconNode.Item(0).InnerText;
                }
                VcodecsName = VcodecsValueNode.Item(0).InnerText;
                FFMPEG.VCodec = vcodecsVal;
                AcodecsName = AcodecsValueNode.Item(0).InnerText;
                FFMPEG.ACodec = acodecsVal;
                ContainerName = ContainerValueNode.Item(0).InnerText;
                FFMPEG.Extension = containerVal;
                ResolutionName = ResolutionValueNode.Item(0).InnerText;
                FFMPEG.Resolution = resolutionVal;
                if (vbitrateVal == null || vbitrateVal == "")
                {
                    if (VBitrateValueNode.Item(0).InnerText != null)
                    {
                        // Strips the last five characters of the display text and appends "k" to
                        // form the ffmpeg bitrate; for example "2500 kbps" becomes "2500k". Text
                        // shorter than five characters throws here and lands in the catch below.
                        string vbitrateR = VBitrateValueNode.Item(0).InnerText.ToString().Substring(0, VBitrateValueNode.Item(0).InnerText.ToString().Length - 5);
                        VBitrateName = VBitrateValueNode.Item(0).InnerText;
                        FFMPEG.VBitrate = vbitrateR + "k";
                    }
                }
                else
                {
                    VBitrateName = VBitrateValueNode.Item(0).InnerText;
                    FFMPEG.VBitrate = vbitrateVal;
                }
                
                ABitrateName = ABitrateValueNode.Item(0).InnerText;
                FFMPEG.ABitrate = abitrateVal;
                ASampleName = ASampleValueNode.Item(0).InnerText;
                FFMPEG.Asample = asampleVal;
                AChannelName = AChannelValueNode.Item(0).InnerText;
                FFMPEG.AChannels = achannelVal;
                if (SubtitleValueNode != null)
                {

                }
                // "disabled" as display text leaves the current fps setting untouched rather than
                // clearing it. Colorspace below follows the same rule.
                if (FPSValueNode.Item(0).InnerText != "disabled")
                {
                    FPSName = FPSValueNode.Item(0).InnerText;
                    FFMPEG.fps = fpsVal;
                }
                if (ColorspaceValueNode.Item(0).InnerText != "disabled")
                {
                    ColorspaceName =ColorspaceValueNode.Item(0).InnerText;
                    FFMPEG.colorspace = colorspaceVal;
                }
                FFMPEG.videoaspect = AscpetRatioValueNode.Item(0).InnerText;
                // Whichever branch runs, the text goes to Boolean.Parse, which accepts "true" or
                // "false" in any letter case and throws on anything else.
                if (CopyVCodecsNode.Item(0).InnerText != "false")
                {
                    FFMPEG.copyvideocodecs = Boolean.Parse(CopyVCodecsNode.Item(0).InnerText);
                }
                else if(CopyVCodecsNode.Item(0).InnerText != "true")
                {
                    FFMPEG.copyvideocodecs = Boolean.Parse(CopyVCodecsNode.Item(0).InnerText);
                }
                if (CopyACodecsNode.Item(0).InnerText != "false")
                {
                    FFMPEG.copyaudiocodecs = Boolean.Parse(CopyACodecsNode.Item(0).InnerText);
                }
                else if (CopyACodecsNode.Item(0).InnerText != "true")
                {
                    FFMPEG.copyaudiocodecs = Boolean.Parse(CopyACodecsNode.Item(0).InnerText);
                }
                // In the import path OnlyAudio is read but never applied, so an imported preset
                // does not change disable_video. The last-preset load does apply it.
                if (OnlyAudioNode.Item(0).InnerText != "false")
                {
                   
                }
                else if (OnlyAudioNode.Item(0).InnerText != "true")
                {
                   
                }
                if (DisableAudioNode.Item(0).InnerText != "false")
                {
                    FFMPEG.disable_audio = Boolean.Parse(DisableAudioNode.Item(0).InnerText);
                }
                else if (DisableAudioNode.Item(0).InnerText != "true")
                {
                    FFMPEG.disable_audio = Boolean.Parse(DisableAudioNode.Item(0).InnerText);
                }
                if (IDv3Node.Item(0).InnerText != "false")
                {
                    FFMPEG.idv3 = Boolean.Parse(IDv3Node.Item(0).InnerText);
                }
                else if (IDv3Node.Item(0).InnerText != "true")
                {
                    FFMPEG.idv3 = Boolean.Parse(IDv3Node.Item(0).InnerText);
                }


            }
            catch (Exception ex)
            {
                // Errors are appended to a per-minute file in the temp folder. Failures within the
                // same minute share one file, with a dashed separator after each entry.
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (Directory.Exists(ErrorLOGpath))
                {
                    string ErrorlogPath = ErrorLOGpath + "\\" + "Error_RensaLix_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm") + ".txt";
                    File.AppendAllText(ErrorlogPath, "Message :" + ex.Message + Environment.NewLine + "StackTrace :" + ex.StackTrace + Environment.NewLine + "Date :" + DateTime.Now.ToString());
                    string spaceEnter = Environment.NewLine + "-----------------------------------------------------------------------------" + Environment.NewLine;
                    File.AppendAllText(ErrorlogPath, spaceEnter);
                }
            }

        }
        public static void LastPresetsLoad()
        {
            try
            {

                List<string> presetnames = new List<string>();
                List<string> onlyaudio = new List<string>();


                string xmlFilePath = RootPath + "\\Configs\\presets.xml";
                avxd = XDocument.Load(xmlFilePath);

                presetnames = avxd.Root.Descendants("PresetList").Elements("PresetName").Select(x => x.Value).ToList();
                onlyaudio = avxd.Root.Descendants("PresetList").Elements("OnlyAudio").Select(x => x.Value).ToList();

                int count = presetnames.Count;
                // Splits the combined preset file into audio-only presets (axd) and video presets
                // (vxd). Both documents are static and start with only a root, so calling this
                // twice adds every preset again.
                for (int i = 0; i < count; i++)
                {
                    // Relies on every PresetList having both a PresetName and an OnlyAudio child
                    // in the same order. If one list is shorter, indexing throws and the whole
                    // load stops in the catch, with later presets never sorted.
                    if (onlyaudio[i] == "true")
                    {
                        // An element that already has a parent is copied when it is added to
                        // another document, so avxd keeps its own tree while axd and vxd each get
                        // separate copies.
                        axd.Root.Add(avxd.Root.Descendants("PresetList").ElementAt(i));
                    }
                    else
                    {
                        vxd.Root.Add(avxd.Root.Descendants("PresetList").ElementAt(i));
                    }
                }

                // The last used preset is restored only when the ini flag is exactly "true". Any
                // other value, or a missing key, leaves the encoder settings as they were.
                if (ini.IniReadValue("Settings", "LastPreset") == "true")
                {

                    XmlDocument mydoc = new XmlDocument();
                    mydoc.XmlResolver = null;
                    mydoc.Load(RootPath + "\\Configs\\lastpreset.xml");
                    //Read The Data 

                    XmlNodeList PresetNameNode = mydoc.SelectNodes("FFMpegPresets/CustomSettings/PresetName");
                    XmlNodeList PresetIconNode = mydoc.SelectNodes("FFMpegPresets/CustomSettings/PresetIcon");
                    XmlNodeList VcodecsValueNode = mydoc.SelectNodes("FFMpegPresets/CustomSettings/Vcodecs");
                    string vcodecsVal = mydoc.SelectSingleNode("FFMpegPresets/CustomSettings/Vcodecs/@Value").Value;
                    XmlNodeList AcodecsValueNode = mydoc.SelectNodes("FFMpegPresets/CustomSettings/Acodecs");
                    string acodecsVal = mydoc.SelectSingleNode("FFMpegPresets/CustomSettings/Acodecs/@Value").Value;
                    XmlNodeList ContainerValueNode = mydoc.SelectNodes("FFMpegPresets/CustomSettings/Container");
                    string containerVal = mydoc.SelectSingleNode("FFMpegPresets/CustomSettings/Container/@Value").Value;
                    XmlNodeList ResolutionValueNode = mydoc.SelectNodes("FFMpegPresets/CustomSettings/Resolution");
                    string resolutionVal = mydoc.SelectSingleNode("FFMpegPresets/CustomSettings/Resolution/@Value").Value;
                    XmlNodeList VBitrateValueNode = mydoc.SelectNodes("FFMpegPresets/CustomSettings/VBitrate");
                    string vbitrateVal = mydoc.SelectSingleNode("FFMpegPresets/CustomSettings/VBitrate/@Value").Value;
                    XmlNodeList ABitrateValueNode = mydoc.SelectNodes("FFMpegPresets/CustomSettings/ABitrate");
                    string abitrateVal = mydoc.SelectSingleNode("FFMpegPresets/CustomSettings/ABitrate/@Value").Value;
                    XmlNodeList AscpetRatioValueNode = mydoc.SelectNodes("FFMpegPresets/CustomSettings/AscpetRatio");
                    XmlNodeList ASampleValueNode = mydoc.SelectNodes("FFMpegPresets/CustomSettings/ASample");
                    string asampleVal = mydoc.SelectSingleNode("FFMpegPresets/CustomSettings/ASample/@Value").Value;
                    XmlNodeList AChannelValueNode = mydoc.SelectNodes("FFMpegPresets/CustomSettings/AChannel");
                    string achannelVal = mydoc.SelectSingleNode("FFMpegPresets/CustomSettings/AChannel/@Value").Value;
                    XmlNodeList SubtitleValueNode = mydoc.SelectNodes("FFMpegPresets/CustomSettings/Subtitle");
                    string subtitleVal = mydoc.SelectSingleNode("FFMpegPresets/CustomSettings/Subtitle/@Value").Value;
                    XmlNodeList ColorspaceValueNode = mydoc.SelectNodes("FFMpegPresets/CustomSettings/Colorspace");
                    string colorspaceVal = mydoc.SelectSingleNode("FFMpegPresets/CustomSettings/Colorspace/@Value").Value;
                    XmlNodeList FPSValueNode = mydoc.SelectNodes("FFMpegPresets/CustomSettings/FPS");
                    string fpsVal = mydoc.SelectSingleNode("FFMpegPresets/CustomSettings/FPS/@Value").Value;
                    XmlNodeList CopyVCodecsNode = mydoc.SelectNodes("FFMpegPresets/CustomSettings/CopyVCodecs");
                    XmlNodeList CopyACodecsNode = mydoc.SelectNodes("FFMpegPresets/CustomSettings/CopyACodecs");
                    XmlNodeList OnlyAudioNode = mydoc.SelectNodes("FFMpegPresets/CustomSettings/OnlyAudio");
                    XmlNodeList DisableAudioNode = mydoc.SelectNodes("FFMpegPresets/CustomSettings/DisableAudio");
                    XmlNodeList IDv3Node = mydoc.SelectNodes("FFMpegPresets/CustomSettings/IDv3");

                    XmlNodeList CustomResolutionNode = mydoc.SelectNodes("FFMpegPresets/CustomSettings/CustomResolution");
                    XmlNodeList RotateNode = mydoc.SelectNodes("FFMpegPresets/CustomSettings/Rotate");

                    //Set The Values
                    if (PresetNameNode != null)
                    {
                        PresetName = PresetNameNode.Item(0).InnerText;
                    }
                    if (PresetIconNode != null)
                    {
                        PresetIcon = PresetIconNode.Item(0).InnerText;
                    }

                    // When the Value attribute is empty but the display name is a real choice, the
                    // codec falls back to libx264 with its matching display name. "Auto" or empty
                    // text leaves the current codec unchanged.
                    if (vcodecsVal == null || vcodecsVal == "")
                    {
                        if (VcodecsValueNode.Item(0).InnerText != null && VcodecsValueNode.Item(0).InnerText != "Auto" && VcodecsValueNode.Item(0).InnerText != "")
                        {
                            VcodecsName = "H.264 (AVC)";
                            FFMPEG.VCodec = "libx264";
                        }
                    }
                    else
                    {
                        VcodecsName = VcodecsValueNode.Item(0).InnerText;
                        FFMPEG.VCodec = vcodecsVal;
                    }


                    // An "Auto" display value keeps the current audio codec. The same rule applies
                    // to the audio bitrate and the sample rate below.
                    if (AcodecsValueNode.Item(0).InnerText != null && AcodecsValueNode.Item(0).InnerText != "Auto")
                    {
                        AcodecsName = AcodecsValueNode.Item(0).InnerText;
                        FFMPEG.ACodec = acodecsVal;
                    }
                    ContainerName = ContainerValueNode.Item(0).InnerText;
                    FFMPEG.Extension = containerVal;
                    ResolutionName = ResolutionValueNode.Item(0).InnerText;
                    FFMPEG.Resolution = resolutionVal;



                    if (vbitrateVal == null || vbitrateVal == "")
                    {
                        if (VBitrateValueNode.Item(0).InnerText != null && VBitrateValueNode.Item(0).InnerText != "Auto" && VBitrateValueNode.Item(0).InnerText != "")
                        {
                            // The display text is cut down the same way as in the import: "1500
                            // kbps" gives "1500", then "1500k" is stored. This only runs when the
                            // Value attribute is empty and the text is neither "Auto" nor empty.
                            string vbitrateR = VBitrateValueNode.Item(0).InnerText.ToString().Substring(0, VBitrateValueNode.Item(0).InnerText.ToString().Length - 5);
                            VBitrateName = VBitrateValueNode.Item(0).InnerText;
                            FFMPEG.VBitrate = vbitrateR + "k";
                        }
                    }
                    else
                    {
                        VBitrateName = VBitrateValueNode.Item(0).InnerText;
                        FFMPEG.VBitrate = vbitrateVal;
                    }




                    if (ABitrateValueNode.Item(0).InnerText != null && ABitrateValueNode.Item(0).InnerText != "Auto")
                    {
                        ABitrateName = ABitrateValueNode.Item(0).InnerText;
                        FFMPEG.ABitrate = abitrateVal;
                    }
                    if (ASampleValueNode.Item(0).InnerText != null && ASampleValueNode.Item(0).InnerText != "Auto")
                    {
                        ASampleName = ASampleValueNode.Item(0).InnerText;
                        FFMPEG.Asample = asampleVal;
                    }

                    AChannelName = AChannelValueNode.Item(0).InnerText;
                    FFMPEG.AChannels = achannelVal;
                    if (SubtitleValueNode != null)
                    {

                    }
                    if (FPSValueNode.Item(0).InnerText != "disabled")
                    {
                        FPSName = FPSValueNode.Item(0).InnerText;
                        FFMPEG.fps = fpsVal;
                    }
                    if (ColorspaceValueNode.Item(0).InnerText != "disabled")
                    {
                        ColorspaceName = ColorspaceValueNode.Item(0).InnerText;
                        FFMPEG.colorspace = colorspaceVal;
                    }
                    FFMPEG.videoaspect = AscpetRatioValueNode.Item(0).InnerText;
                    if (CopyVCodecsNode.Item(0).InnerText != "false")
                    {
                        FFMPEG.copyvideocodecs = Boolean.Parse(CopyVCodecsNode.Item(0).InnerText);
                    }
                    else if (CopyVCodecsNode.Item(0).InnerText != "true")
                    {
                        FFMPEG.copyvideocodecs = Boolean.Parse(CopyVCodecsNode.Item(0).InnerText);
                    }
                    if (CopyACodecsNode.Item(0).InnerText != "false")
                    {
                        FFMPEG.copyaudiocodecs = Boolean.Parse(CopyACodecsNode.Item(0).InnerText);
                    }
                    else if (CopyACodecsNode.Item(0).InnerText != "true")
                    {
                        FFMPEG.copyaudiocodecs = Boolean.Parse(CopyACodecsNode.Item(0).InnerText);
                    }                  
                    if (OnlyAudioNode.Item(0).InnerText != "false")
                    {
                        FFMPEG.disable_video = Boolean.Parse(OnlyAudioNode.Item(0).InnerText);
                    }
                    else if (OnlyAudioNode.Item(0).InnerText != "true")
                    {
                        FFMPEG.disable_video = Boolean.Parse(OnlyAudioNode.Item(0).InnerText);
                    }
                    if (DisableAudioNode.Item(0).InnerText != "false")
                    {
                        FFMPEG.disable_audio = Boolean.Parse(DisableAudioNode.Item(0).InnerText);
                    }
                    else if (DisableAudioNode.Item(0).InnerText != "true")
                    {
                        FFMPEG.disable_audio = Boolean.Parse(DisableAudioNode.Item(0).InnerText);
                    }
                    if (IDv3Node.Item(0).InnerText != "false")
                    {
                        FFMPEG.idv3 = Boolean.Parse(IDv3Node.Item(0).InnerText);
                    }
                    else if (IDv3Node.Item(0).InnerText != "true")
                    {
                        FFMPEG.idv3 = Boolean.Parse(IDv3Node.Item(0).InnerText);
                    }
                }
            }
            catch (Exception ex)
            {
                string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                if (Directory.Exists(ErrorLOGpath))
                {
                    string ErrorlogPath = ErrorLOGpath + "\\" + "Error_RensaLix_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm") + ".txt";
                    File.AppendAllText(ErrorlogPath, "Message :" + ex.Message + Environment.NewLine + "StackTrace :" + ex.StackTrace + Environment.NewLine + "Date :" + DateTime.Now.ToString());
                    string spaceEnter = Environment.NewLine + "-----------------------------------------------------------------------------" + Environment.NewLine;
                    File.AppendAllText(ErrorlogPath, spaceEnter);
                }
            }
        }
        /// <summary>
        /// Runs ffmpeg -hwaccels through cmd so its standard output can be redirected into a temp
        /// file, then sets one flag for each method found. Flags are only ever set to true here and
        /// never reset.
        /// </summary>
        public static void HWAccCheck()
        {
            string systemfolder = Environment.GetFolderPath(Environment.SpecialFolder.System);
            string tempPath = Path.GetTempPath();
            // Path.GetTempPath ends with a separator, so the doubled backslash here still resolves
            // to the same folder that the redirect below writes to.
            if (!Directory.Exists(tempPath + "\\rensalix"))
            {
                Directory.CreateDirectory(tempPath + "\\rensalix");
            }
            if (File.Exists(RootPath + "\\Codecs\\FFMpeg\\ffmpeg.exe"))
            {
                string HwAccTxt = "";
                Process HwAccProc = new Process();
                HwAccProc.StartInfo.FileName = "cmd.exe";
                HwAccProc.StartInfo.WorkingDirectory = RootPath + "\\Codecs\\FFMpeg\\";
                HwAccProc.StartInfo.Arguments = "/C " + "ffmpeg.exe -hwaccels 1>" + "\"" + tempPath + "rensalix\\HwAcc.txt" + "\"";
                HwAccProc.StartInfo.CreateNoWindow = true;
                HwAccProc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                HwAccProc.Start();
                HwAccProc.WaitForExit();
                // FileInfo.Length throws when the file does not exist, for example if cmd failed
                // to start the redirect. Nothing here catches that exception.
                if ((new FileInfo(tempPath + "rensalix\\HwAcc.txt").Length) > 0)
                {
                    HwAccTxt = File.ReadAllLines(tempPath + "rensalix\\HwAcc.txt").First();
                    // Only output whose first line is the expected header is parsed. The header
                    // line and the first empty line are then removed, and each remaining line is
                    // compared exactly against a method name.
                    if (HwAccTxt.Contains("Hardware acceleration methods"))
                    {
                        List<string> HWaccel = File.ReadAllLines(tempPath + "rensalix\\HwAcc.txt").ToList();
                        HWaccel.Remove("Hardware acceleration methods:");
                        HWaccel.Remove("");
                        for (int i = 0; i < HWaccel.Count; i++)
                        {
                            if (HWaccel[i] == "dxva2")
                            {
                                dxva2 = true;
                            }
                            if (HWaccel[i] == "qsv")
                            {
                                qsv = true;
                            }
                            if (HWaccel[i] == "cuvid")
                            {
                                cuda = true;
                            }
                            if (HWaccel[i] == "nvenc")
                            {
                                nvenc = true;
                            }
                            // The AMD flag is also set by the presence of either runtime DLL in
                            // the system folder. That check runs once per listed method, so it
                            // needs at least one method line to be reached at all.
                            if (HWaccel[i] == "amf" || File.Exists(systemfolder + "\\amfrt32.dll") || File.Exists(systemfolder + "\\amfrt64.dll"))
                            {
                                amdvce = true;
                            }

                        }
                    }
                }
            }
        }
        /// <summary>
        /// Saving happens only when the LastPreset ini flag is "true". The file is first rewritten
        /// as an empty FFMpegPresets root, so exactly one CustomSettings entry remains after the
        /// save.
        /// </summary>
        public static void LastPresetSave(System.Windows.Controls.Image PresetIcon, string presetstext)
        {
            if (ini.IniReadValue("Settings", "LastPreset") == "true")
            {
                XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
                xmlWriterSettings.Indent = true;
                xmlWriterSettings.IndentChars = ("\t");
                xmlWriterSettings.OmitXmlDeclaration = false;
                xmlWriterSettings.Encoding = Encoding.UTF8;

                XmlWriter xmlWriter = XmlWriter.Create(RootPath + "\\Configs\\lastpreset.xml", xmlWriterSettings);
                xmlWriter.WriteStartDocument();
                xmlWriter.WriteStartElement("FFMpegPresets");
                xmlWriter.WriteEndElement();
                xmlWriter.WriteEndDocument();
                xmlWriter.Close();


                XDocument doc = XDocument.Load(RootPath + "\\Configs\\lastpreset.xml");

                XElement newDel = new XElement("CustomSettings");
                newDel.Add(new XElement("PresetName", presetstext));
                if (PresetIcon.Source != null)
                {
                    // Tag is read only when the image has a Source. A Source with a null Tag
                    // throws at ToString, and in this method that exception is not caught.
                    newDel.Add(new XElement("PresetIcon", PresetIcon.Tag.ToString()));
                }
                else
                {
                }


                // The element layout and names (including "AscpetRatio") must match the XPath
                // reads in the two loaders. A renamed element there becomes a null that aborts the
                // load.
                newDel.Add(new XElement("Vcodecs", new XAttribute("Value", FFMPEG.VCodec), VcodecsName));
                newDel.Add(new XElement("Acodecs", new XAttribute("Value", FFMPEG.ACodec), AcodecsName));
                newDel.Add(new XElement("Container", new XAttribute("Value", FFMPEG.Extension), ContainerName));
                newDel.Add(new XElement("Resolution", new XAttribute("Value", FFMPEG.Resolution), ResolutionName));
                newDel.Add(new XElement("VBitrate", new XAttribute("Value", FFMPEG.VBitrate), VBitrateName));
                newDel.Add(new XElement("ABitrate", new XAttribute("Value", FFMPEG.ABitrate), ABitrateName));
                newDel.Add(new XElement("AscpetRatio", FFMPEG.videoaspect));
                newDel.Add(new XElement("ASample", new XAttribute("Value", FFMPEG.Asample), ASampleName));
                newDel.Add(new XElement("AChannel", new XAttribute("Value", FFMPEG.AChannels), AChannelName));
                // A null setting is written as an empty Value attribute, because XAttribute does
                // not accept a null value. On reload the empty string comes back instead of null.
                if (FFMPEG.subtitle != null)
                {
                    newDel.Add(new XElement("Subtitle", new XAttribute("Value", FFMPEG.subtitle), SubtitleName));
                }
                if (FFMPEG.subtitle == null)
                {
                    newDel.Add(new XElement("Subtitle", new XAttribute("Value", ""), SubtitleName));
                }
                if (FFMPEG.colorspace != null)
                {
                    newDel.Add(new XElement("Colorspace", new XAttribute("Value", FFMPEG.colorspace), ColorspaceName));
                }
                if (FFMPEG.colorspace == null)
                {
                    newDel.Add(new XElement("Colorspace", new XAttribute("Value", ""), ColorspaceName));
                }
                if (FFMPEG.fps != null)
                {
                    newDel.Add(new XElement("FPS", new XAttribute("Value", FFMPEG.fps), FPSName));
                }
                if (FFMPEG.fps == null)
                {
                    newDel.Add(new XElement("FPS", new XAttribute("Value", ""), FPSName));
                }
                if (FFMPEG.copyvideocodecs == true)
                {
                    newDel.Add(new XElement("CopyVCodecs", "true"));
                }
                else
                {
                    newDel.Add(new XElement("CopyVCodecs", "false"));
                }
                if (FFMPEG.copyaudiocodecs == true)
                {
                    newDel.Add(new XElement("CopyACodecs", "true"));
                }
                else
                {
                    newDel.Add(new XElement("CopyACodecs", "false"));
                }
                if (FFMPEG.disable_video == true)
                {
                    newDel.Add(new XElement("OnlyAudio", "true"));
                }
                else
                {
                    newDel.Add(new XElement("OnlyAudio", "false"));
                }
                if (FFMPEG.disable_audio == true)
                {
                    newDel.Add(new XElement("DisableAudio", "true"));
                }
                else
                {
                    newDel.Add(new XElement("DisableAudio", "false"));
                }
                if (FFMPEG.idv3 == true)
                {
                    newDel.Add(new XElement("IDv3", "true"));
                }
                else
                {
                    newDel.Add(new XElement("IDv3", "false"));
                }
                // The exact text "0x0 ", with its trailing space, counts as no custom size and is
                // stored as "false".
                if (FFMPEG.videoaspect != "0x0 ")
                {
                    newDel.Add(new XElement("CustomResolution", FFMPEG.videoaspect));
                }
                else
                {
                    newDel.Add(new XElement("CustomResolution", "false"));
                }

                doc.Element("FFMpegPresets").Add(newDel);
                doc.Save(RootPath + "\\Configs\\lastpreset.xml");

                // Every process named ffmpeg is ended, including ones this application did not
                // start, before the encoder wrapper is closed.
                Process[] AllProcesses = Process.GetProcesses();

                foreach (Process ffmpegprocess in AllProcesses)
                {
                    if (ffmpegprocess.ProcessName == "ffmpeg")
                    {
                        ffmpegprocess.Kill();
                    }
                }
                FFMPEG.Close();
            }
        }
        /// <summary>
        /// A missing or malformed file is silently ignored, so customxd keeps its previous value,
        /// or stays null on the first call.
        /// </summary>
        public static void LoadCustomPreset()
        {
            try
            {
                customxd = XDocument.Load(RootPath + "\\Configs\\custompreset.xml");
            }
            catch (Exception)
            {
            }
        }
        public static void CustomPresetSave(System.Windows.Controls.Image PresetIcon, string presetstext)
        {
            try
            {

                XmlWriterSettings xmlWriterSettings = new XmlWriterSettings();
                xmlWriterSettings.Indent = true;
                xmlWriterSettings.IndentChars = ("\t");
                // These writer settings are never used, because the document is saved through
                // XDocument.Save.
                xmlWriterSettings.OmitXmlDeclaration = false;
                xmlWriterSettings.Encoding = Encoding.UTF8;

                // If customxd is still null, the Add call below throws a NullReferenceException,
                // which the empty catch swallows, and the preset is not saved.
                LoadCustomPreset();


                XElement newDel = new XElement("CustomSettings");
                newDel.Add(new XElement("PresetName", presetstext));
                if (PresetIcon.Source != null)
                {
                    newDel.Add(new XElement("PresetIcon", PresetIcon.Tag.ToString()));
                }
                else
                {
                }


                newDel.Add(new XElement("Vcodecs", new XAttribute("Value", FFMPEG.VCodec), VcodecsName));
                newDel.Add(new XElement("Acodecs", new XAttribute("Value", FFMPEG.ACodec), AcodecsName));
                newDel.Add(new XElement("Container", new XAttribute("Value", FFMPEG.Extension), ContainerName));
                newDel.Add(new XElement("Resolution", new XAttribute("Value", FFMPEG.Resolution), ResolutionName));
                newDel.Add(new XElement("VBitrate", new XAttribute("Value", FFMPEG.VBitrate), VBitrateName));
                newDel.Add(new XElement("ABitrate", new XAttribute("Value", FFMPEG.ABitrate), ABitrateName));
                newDel.Add(new XElement("AscpetRatio", FFMPEG.videoaspect));
                newDel.Add(new XElement("ASample", new XAttribute("Value", FFMPEG.Asample), ASampleName));
                newDel.Add(new XElement("AChannel", new XAttribute("Value", FFMPEG.AChannels), AChannelName));
                if (FFMPEG.subtitle != null)
                {
                    newDel.Add(new XElement("Subtitle", new XAttribute("Value", FFMPEG.subtitle), SubtitleName));
                }
                if (FFMPEG.subtitle == null)
                {
                    newDel.Add(new XElement("Subtitle", new XAttribute("Value", ""), SubtitleName));
                }
                if (FFMPEG.colorspace != null)
                {
                    newDel.Add(new XElement("Colorspace", new XAttribute("Value", FFMPEG.colorspace), ColorspaceName));
                }
                if (FFMPEG.colorspace == null)
                {
                    newDel.Add(new XElement("Colorspace", new XAttribute("Value", ""), ColorspaceName));
                }
                if (FFMPEG.fps != null)
                {
                    newDel.Add(new XElement("FPS", new XAttribute("Value", FFMPEG.fps), FPSName));
                }
                if (FFMPEG.fps == null)
                {
                    newDel.Add(new XElement("FPS", new XAttribute("Value", ""), FPSName));
                }
                if (FFMPEG.copyvideocodecs == true)
                {
                    newDel.Add(new XElement("CopyVCodecs", "true"));
                }
                else
                {
                    newDel.Add(new XElement("CopyVCodecs", "false"));
                }
                if (FFMPEG.copyaudiocodecs == true)
                {
                    newDel.Add(new XElement("CopyACodecs", "true"));
                }
                else
                {
                    newDel.Add(new XElement("CopyACodecs", "false"));
                }              
                if (FFMPEG.disable_video == true)
                {
                    newDel.Add(new XElement("OnlyAudio", "true"));
                }
                else
                {
                    newDel.Add(new XElement("OnlyAudio", "false"));
                }
                if (FFMPEG.disable_audio == true)
                {
                    newDel.Add(new XElement("DisableAudio", "true"));
                }
                else
                {
                    newDel.Add(new XElement("DisableAudio", "false"));
                }
                if (FFMPEG.idv3 == true)
                {
                    newDel.Add(new XElement("IDv3", "true"));
                }
                else
                {
                    newDel.Add(new XElement("IDv3", "false"));
                }
                if (FFMPEG.videoaspect != "0x0 ")
                {
                    newDel.Add(new XElement("CustomResolution", FFMPEG.videoaspect));
                }
                else
                {
                    newDel.Add(new XElement("CustomResolution", "false"));
                }

                // The new entry is appended, so saving the same name again creates a duplicate
                // preset rather than replacing it.
                customxd.Element("Presets").Add(newDel);
                customxd.Save(RootPath + "\\Configs\\custompreset.xml");
            }
            catch (Exception)
            {
            }
        }
    }
}
