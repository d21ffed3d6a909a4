/*
 * Loads and saves the FFmpeg conversion settings, pushing tool paths and option values into static
 * fields of FFMPEG and Youtube while keeping the matching display names in this class's own static
 * fields. Tool paths come from the Path section of Settings.ini beside the executing assembly,
 * with defaults under the Codecs folder. Presets from Configs/presets.xml are split into audio and
 * video documents, and a CustomSettings element from an imported file or from lastpreset.xml sets
 * names and FFMPEG values together. The save methods write the current FFMPEG state back in that
 * same element layout. Hardware detection runs ffmpeg and also waits on FFMPEG's HWCheckEnd event
 * to fill capability flags.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using System.Diagnostics;
using Ini;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using ViennaConv;
using PelmeLix;
using System.Security.Cryptography;
using System.ComponentModel;

namespace RensaLix
{
    /// <summary>
    /// Holds only static members, so all of its state is shared across the application. The static
    /// constructor runs before the first member is used, which guarantees that ini, axd and vxd
    /// exist before any method here touches them.
    /// </summary>
    class SettingsPreload
    {
        /// <summary>
        /// Display names that go with the values set on FFMPEG, for example a VcodecsName label
        /// next to the FFMPEG.VCodec value. The loaders fill them, and the save methods write them
        /// back as element text.
        /// </summary>
        public static string PresetName, PresetIcon, VcodecsName, AcodecsName, ContainerName, ResolutionName, VBitrateName, ABitrateName, ASampleName, AChannelName, SubtitleName, FPSName, ColorspaceName, VideoDownloaderFormats;

        /// <summary>
        /// After LastPresetsLoad, axd holds the presets whose OnlyAudio text is exactly "true", vxd
        /// holds the rest and avxd holds all of presets.xml. avxd and customxd stay null until
        /// their files load successfully.
        /// </summary>
        public static XDocument axd, vxd, avxd, customxd;

        /// <summary>
        /// Reader for Settings.ini in the program folder. PathRead, LastPresetsLoad and
        /// LastPresetSave all query it on every call instead of caching its values.
        /// </summary>
        private static IniFile ini;

        /// <summary>
        /// Plain flags record what detection found. The Set flags are seeded from the same results
        /// in HWCheckEnd and are the ones meant to change afterwards.
        /// </summary>
        public static bool dxva2, qsv, qsvHEVC, cuda, nvenc, amdvce, nvencHEVC, amdvceHEVC, dxva2Set, qsvSet, cudaSet, nvencSet, amdvceSet;

        /// <summary>
        /// Every file path in this class is built by concatenating onto RootPath with backslashes,
        /// so relative values in the ini file resolve against the program folder rather than the
        /// working directory.
        /// </summary>
        static string RootPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location), ErrorLOGpath = Path.GetTempPath();

        /// <summary>
        /// Starts axd and vxd with an empty Presets root, so LastPresetsLoad can append to them
        /// without a null check even when presets.xml fails to load.
        /// </summary>
        static SettingsPreload()
        {
            VideoDownloaderFormats = "";
            axd = new XDocument(new XElement("Presets"));
            vxd = new XDocument(new XElement("Presets"));
            ini = new IniFile(RootPath + "\\Settings.ini");
        }

        /// <summary>
        /// Each of the three Path keys is handled the same way: a non-empty value is taken relative
        /// to RootPath, and an empty or missing value selects the bundled location under Codecs.
        /// For example, FFMpeg=Tools\ff\ffmpeg.exe gives ffmpegPath RootPath\Tools\ff\ffmpeg.exe,
        /// ffprobePath RootPath\Tools\ff\ffprobe.exe and Youtube.FFMpegPath RootPath\Tools\ff.
        /// </summary>
        public static void PathRead()
        {
            if (ini.IniReadValue("Path", "FFMpeg") != "")      // Settings.ini den FFmpeg dosya yolu okunuyor
            {
                FFMPEG.ffmpegPath = RootPath + "\\" + ini.IniReadValue("Path", "FFMpeg");
                // ffprobe is assumed to sit in the same folder as the configured ffmpeg, because
                // only the folder part of the ini value is kept.
                FFMPEG.ffprobePath = RootPath + "\\" + System.IO.Path.GetDirectoryName(ini.IniReadValue("Path", "FFMpeg")) + "\\ffprobe.exe";
                // Youtube receives the folder, not the executable, which differs from the full
                // path that FFMPEG.ffmpegPath takes.
                Youtube.FFMpegPath = RootPath + "\\" + System.IO.Path.GetDirectoryName(ini.IniReadValue("Path", "FFMpeg"));
            }
            else        // Ini ayar dosyasinin ici bos oldugu icin varsayilan FFmpeg dosya yolu belirleniyor
            {
                FFMPEG.ffmpegPath = RootPath + "\\Codecs\\FFMpeg\\ffmpeg.exe";
                FFMPEG.ffprobePath = RootPath + "\\Codecs\\FFMpeg\\ffprobe.exe";
                Youtube.FFMpegPath = RootPath + "\\Codecs\\FFMpeg";
            }

            if (ini.IniReadValue("Path", "Youtube-dl") != "")     // Settings.ini den Youtube-dl dosya yolu okunuyor
            {
                Youtube.YoutubePath = RootPath + "\\" + ini.IniReadValue("Path", "Youtube-dl");
            }
            else        // Ini ayar dosyasinin ici bos oldugu icin varsayilan Youtube-dl dosya yolu belirleniyor
            {
                Youtube.YoutubePath = RootPath + "\\Codecs\\Youtube\\youtube-dl.exe";
            }

            if (ini.IniReadValue("Path", "VirtualAudio") != "")      //Settings.ini den Sanal Ses Sürücüsü dosya yolu okunuyor
            {
                FFMPEG.virtualAudioDllsPath = RootPath + "\\" + ini.IniReadValue("Path", "VirtualAudio");
            }
            else        // Ini ayar dosyasinin ici bos oldugu icin varsayilan Sanal Ses Sürücüsü dosya yolu belirleniyor
            {
                FFMPEG.virtualAudioDllsPath = RootPath + "\\Codecs\\virtual-audio";
            }

            // Set on every call, whatever the ini file contains.
            FFMPEG.Is64Bit = true;
        }

        //Inportu secilen presetje gore ayaralara gore gerekli degerleri okumaya ve ayarlamaya yariyor
        public static void SettingsImport(string path)
        {
            try
            {
                XmlDocument xmlDoc = new XmlDocument();
                // The XPath strings are relative to the document node, so the imported file's root
                // element must itself be CustomSettings.
                xmlDoc.Load(path);

                XmlNodeList PresetNameList = xmlDoc.SelectNodes("CustomSettings/PresetName");
                XmlNodeList PresetIconList = xmlDoc.SelectNodes("CustomSettings/PresetIcon");
                XmlNodeList VcodecsList = xmlDoc.SelectNodes("CustomSettings/Vcodecs");
                // Each setting has two parts: the element text is the display name and its Value
                // attribute is the value handed to FFMPEG. For example, an element whose text is
                // H.264 (AVC) and whose Value is libx264 sets VcodecsName and FFMPEG.VCodec
                // respectively.
                string VcodecsVal = xmlDoc.SelectSingleNode("CustomSettings/Vcodecs/@Value").Value;
                XmlNodeList AcodecsList = xmlDoc.SelectNodes("CustomSettings/Acodecs");
                string AcodecsVal = xmlDoc.SelectSingleNode("CustomSettings/Acodecs/@Value").Value;
                XmlNodeList ContainerList = xmlDoc.SelectNodes("CustomSettings/Container");
                string ContainerVal = xmlDoc.SelectSingleNode("CustomSettings/Container/@Value").Value;
                XmlNodeList ResolutionList = xmlDoc.SelectNodes("CustomSettings/Resolution");
                string ResolutionVal = xmlDoc.SelectSingleNode("CustomSettings/Resolution/@Value").Value;
                XmlNodeList VBitrateList = xmlDoc.SelectNodes("CustomSettings/VBitrate");
                string VBitrateVal = xmlDoc.SelectSingleNode("CustomSettings/VBitrate/@Value").Value;
                XmlNodeList ABitrateList = xmlDoc.SelectNodes("CustomSettings/ABitrate");
                string ABitrateVal = xmlDoc.SelectSingleNode("CustomSettings/ABitrate/@Value").Value;
                XmlNodeList AscpetRatioList = xmlDoc.SelectNodes("CustomSettings/AscpetRatio");
                XmlNodeList ASampleList = xmlDoc.SelectNodes("CustomSettings/ASample");
                string ASampleVal = xmlDoc.SelectSingleNode("CustomSettings/ASample/@Value").Value;
                XmlNodeList AChannelList = xmlDoc.SelectNodes("CustomSettings/AChannel");
                string AChannelVal = xmlDoc.SelectSingleNode("CustomSettings/AChannel/@Value").Value;
                XmlNodeList SubtitleList = xmlDoc.SelectNodes("CustomSettings/Subtitle");
                string SubtitleVal = xmlDoc.SelectSingleNode("CustomSettings/Subtitle/@Value").Value;
                XmlNodeList ColorspaceList = xmlDoc.SelectNodes("CustomSettings/Colorspace");
                string ColorspaceVal = xmlDoc.SelectSingleNode("CustomSettings/Colorspace/@Value").Value;
                XmlNodeList FPSList = xmlDoc.SelectNodes("CustomSettings/FPS");
                string FPSVal = xmlDoc.SelectSingleNode("CustomSettings/FPS/@Value").Value;
                XmlNodeList CopyVCodecsList = xmlDoc.SelectNodes("CustomSettings/CopyVCodecs");
                XmlNodeList CopyACodecsList = xmlDoc.SelectNodes("CustomSettings/CopyACodecs");
                XmlNodeList OnlyAudioList = xmlDoc.SelectNodes("CustomSettings/OnlyAudio");
                XmlNodeList DisableAudioList = xmlDoc.SelectNodes("CustomSettings/DisableAudio");
                XmlNodeList IDv3List = xmlDoc.SelectNodes("CustomSettings/IDv3");
                XmlNodeList CustomResolutionList = xmlDoc.SelectNodes("CustomSettings/CustomResolution");
                XmlNodeList RotateList = xmlDoc.SelectNodes("CustomSettings/Rotate");  // Rotate

                if (PresetNameList != null)
                {
                    // XmlNodeList.Item returns null for a missing index, so a file without
                    // PresetName throws here and is logged, despite the list check above.
                    PresetName = PresetNameList.Item(0).InnerText;
                }

                if (PresetIconList != null)
                {
                    // The ?. operator lets a preset without an icon load normally, with PresetIcon
                    // set to null.
                    PresetIcon = PresetIconList.Item(0)?.InnerText;
                }

                VcodecsName = VcodecsList.Item(0).InnerText;
                FFMPEG.VCodec = VcodecsVal;
                AcodecsName = AcodecsList.Item(0).InnerText;
                FFMPEG.ACodec = AcodecsVal;

                ContainerName = ContainerList.Item(0).InnerText;
                FFMPEG.Extension = ContainerVal;

                ResolutionName = ResolutionList.Item(0).InnerText;
                FFMPEG.Resolution = ResolutionVal;

                // When the Value attribute is empty, the bitrate is derived from the display text
                // by dropping its last five characters and appending k. For example, "2500 kbps"
                // (9 characters) keeps "2500" and sets FFMPEG.VBitrate to "2500k". Text shorter
                // than five characters makes Substring throw, and the catch below logs it.
                if (VBitrateVal == null || VBitrateVal == "")
                {
                    if (VBitrateList.Item(0).InnerText != null)
                    {
                        string vbrname = VBitrateList.Item(0).InnerText.ToString().Substring(0, VBitrateList.Item(0).InnerText.ToString().Length - 5);
                        VBitrateName = VBitrateList.Item(0).InnerText;
                        FFMPEG.VBitrate = vbrname + "k";
                    }
                }
                else
                {
                    VBitrateName = VBitrateList.Item(0).InnerText;
                    FFMPEG.VBitrate = VBitrateVal;
                }
                ABitrateName = ABitrateList.Item(0).InnerText;
                FFMPEG.ABitrate = ABitrateVal;

                ASampleName = ASampleList.Item(0).InnerText;
                FFMPEG.Asample = ASampleVal;
                AChannelName = AChannelList.Item(0).InnerText;
                FFMPEG.AChannels = AChannelVal;
                if (SubtitleList != null)
                {
                }

                // The text "disabled" leaves both FPSName and FFMPEG.fps at whatever they held
                // before the import, so values from an earlier preset carry over.
                if (FPSList.Item(0).InnerText != "disabled")
                {
                    FPSName = FPSList.Item(0).InnerText;
                    FFMPEG.fps = FPSVal;
                }
                if (ColorspaceList.Item(0).InnerText != "disabled")
                {
                    ColorspaceName = ColorspaceList.Item(0).InnerText;
                    FFMPEG.colorspace = ColorspaceVal;
                }

                // Aspect ratio has no Value attribute; the element text goes straight to
                // FFMPEG.videoaspect.
                FFMPEG.videoaspect = AscpetRatioList.Item(0).InnerText;

                // Between them, the two branches hand every possible text to bool.Parse. Parse
                // accepts true or false in any letter case with surrounding whitespace, so "True"
                // becomes true. Any other text throws a FormatException, which stops the import
                // before the remaining flags are set.
                if (CopyVCodecsList.Item(0).InnerText != "false")
                {
                    FFMPEG.copyvideocodecs = bool.Parse(CopyVCodecsList.Item(0).InnerText);
                }
                else if (CopyVCodecsList.Item(0).InnerText != "true")
                {
                    FFMPEG.copyvideocodecs = bool.Parse(CopyVCodecsList.Item(0).InnerText);
                }

                if (CopyACodecsList.Item(0).InnerText != "false")
                {
                    FFMPEG.copyaudiocodecs = bool.Parse(CopyACodecsList.Item(0).InnerText);
                }
                else if (CopyACodecsList.Item(0).InnerText != "true")
                {
                    FFMPEG.copyaudiocodecs = bool.Parse(CopyACodecsList.Item(0).InnerText);
                }

                if (OnlyAudioList.Item(0).InnerText != "false")
                {
                    FFMPEG.disable_video = bool.Parse(OnlyAudioList.Item(0).InnerText);
                }
                else if (OnlyAudioList.Item(0).InnerText != "true")
                {
                    FFMPEG.disable_video = bool.Parse(OnlyAudioList.Item(0).InnerText);
                }

                // The flags are applied in a fixed order (copy video, copy audio, only audio,
                // disable audio, IDv3), which determines which of them are already updated when a
                // later parse fails.
                if (DisableAudioList.Item(0).InnerText != "false")
                {
                    FFMPEG.disable_audio = bool.Parse(DisableAudioList.Item(0).InnerText);
                }
                else if (DisableAudioList.Item(0).InnerText != "true")
                {
                    FFMPEG.disable_audio = bool.Parse(DisableAudioList.Item(0).InnerText);
                }

                if (IDv3List.Item(0).InnerText != "false")
                {
                    FFMPEG.idv3 = bool.Parse(IDv3List.Item(0).InnerText);
                }
                else if (IDv3List.Item(0).InnerText != "true")
                {
                    FFMPEG.idv3 = bool.Parse(IDv3List.Item(0).InnerText);
                }
            }
            catch (Exception ex)
            {
                // Errors go only to a log file, and only when the temp folder exists. The caller
                // gets no sign that the import failed.
                if (Directory.Exists(ErrorLOGpath))
                {
                    // The file name is stamped to the minute, so every error within the same
                    // minute is appended to a single file.
                    string path1 = ErrorLOGpath + "\\Error_RensaLix_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm") + ".txt";
                    System.IO.File.AppendAllText(path1, "Message :" + ex.Message + Environment.NewLine + "StackTrace :" + ex.StackTrace + Environment.NewLine + "Date :" + DateTime.Now.ToString());
                    string separator = Environment.NewLine + "-----------------------------------------------------------------------------" + Environment.NewLine;
                    // A dashed separator line ends each entry so that several appended entries
                    // stay readable.
                    System.IO.File.AppendAllText(path1, separator);
                }
            }
        }

        //Daha onceden kaydedilmis presetleri lastpresetten okuyor
        public static void LastPresetsLoad()
        {
            // Has two stages: the preset lists are split first, and then, if the ini setting
            // allows, the last used settings are applied. A failure in the first stage also skips
            // the second, because both share this try block.
            try
            {
                List<string> lastpresets = new List<string>();
                List<string> OnlyAudios = new List<string>();
                string path = RootPath + "\\Configs\\presets.xml";
                avxd = XDocument.Load(path);
                // The names and the OnlyAudio texts are collected as two parallel lists across all
                // PresetList elements. Index i in one is paired with index i in the other, so each
                // PresetList needs exactly one of each element. A shorter OnlyAudio list throws
                // ArgumentOutOfRangeException inside the loop.
                lastpresets = avxd.Root.Descendants("PresetList").Elements("PresetName").Select(x => x.Value).ToList();
                OnlyAudios = avxd.Root.Descendants("PresetList").Elements("OnlyAudio").Select(x => x.Value).ToList();

                // The loop count comes from the number of names, not from the number of PresetList
                // elements.
                int GirdiSayisi = lastpresets.Count;
                for (int i = 0; i < GirdiSayisi; i++)
                {
                    // Only the exact lowercase text "true" counts as audio-only; "True" or an
                    // empty value sends the preset to the video list.
                    if (OnlyAudios[i] == "true")
                    {
                        // Adding an element that already has a parent places a copy in the new
                        // tree, so avxd keeps all of its presets. Because the roots are created
                        // once in the static constructor, a second call appends the same presets
                        // again.
                        axd.Root.Add(avxd.Root.Descendants("PresetList").ElementAt(i));
                    }
                    else
                    {
                        vxd.Root.Add(avxd.Root.Descendants("PresetList").ElementAt(i));
                    }
                }

                //*************************↓Kaydedilen en son ayarlarin(lastpreset.xml) yuklenmesi Islemi↓***************************
                if (ini.IniReadValue("Settings", "LastPreset") == "true")
                {
                    // lastpreset.xml wraps CustomSettings in an FFMpegPresets root, as
                    // LastPresetSave writes it, so these paths carry the extra FFMpegPresets level
                    // that SettingsImport's paths lack.
                    XmlDocument xmlDoc = new XmlDocument();
                    xmlDoc.Load(RootPath + "\\Configs\\lastpreset.xml");

                    XmlNodeList PresetNameList = xmlDoc.SelectNodes("FFMpegPresets/CustomSettings/PresetName");
                    XmlNodeList PresetIconList = xmlDoc.SelectNodes("FFMpegPresets/CustomSettings/PresetIcon");
                    XmlNodeList VcodecsList = xmlDoc.SelectNodes("FFMpegPresets/CustomSettings/Vcodecs");
                    string VcodecsVal = xmlDoc.SelectSingleNode("FFMpegPresets/CustomSettings/Vcodecs/@Value").Value;
                    XmlNodeList AcodecsList = xmlDoc.SelectNodes("FFMpegPresets/CustomSettings/Acodecs");
                    string AcodecsVal = xmlDoc.SelectSingleNode("FFMpegPresets/CustomSettings/Acodecs/@Value").Value;
                    XmlNodeList ContainerList = xmlDoc.SelectNodes("FFMpegPresets/CustomSettings/Container");
                    string ContainerVal = xmlDoc.SelectSingleNode("FFMpegPresets/CustomSettings/Container/@Value").Value;
                    XmlNodeList ResolutionList = xmlDoc.SelectNodes("FFMpegPresets/CustomSettings/Resolution");
                    string ResolutionVal = xmlDoc.SelectSingleNode("FFMpegPresets/CustomSettings/Resolution/@Value").Value;
                    XmlNodeList VBitrateList = xmlDoc.SelectNodes("FFMpegPresets/CustomSettings/VBitrate");
                    string VBitrateVal = xmlDoc.SelectSingleNode("FFMpegPresets/CustomSettings/VBitrate/@Value").Value;
                    XmlNodeList ABitrateList = xmlDoc.SelectNodes("FFMpegPresets/CustomSettings/ABitrate");
                    string ABitrateVal = xmlDoc.SelectSingleNode("FFMpegPresets/CustomSettings/ABitrate/@Value").Value;
                    XmlNodeList AscpetRatioList = xmlDoc.SelectNodes("FFMpegPresets/CustomSettings/AscpetRatio");
                    XmlNodeList ASampleList = xmlDoc.SelectNodes("FFMpegPresets/CustomSettings/ASample");
                    string ASampleVal = xmlDoc.SelectSingleNode("FFMpegPresets/CustomSettings/ASample/@Value").Value;
                    XmlNodeList AChannelList = xmlDoc.SelectNodes("FFMpegPresets/CustomSettings/AChannel");
                    string AChannelVal = xmlDoc.SelectSingleNode("FFMpegPresets/CustomSettings/AChannel/@Value").Value;
                    XmlNodeList SubtitleList = xmlDoc.SelectNodes("FFMpegPresets/CustomSettings/Subtitle");
                    string SubtitleVal = xmlDoc.SelectSingleNode("FFMpegPresets/CustomSettings/Subtitle/@Value").Value;
                    XmlNodeList ColorspaceList = xmlDoc.SelectNodes("FFMpegPresets/CustomSettings/Colorspace");
                    string ColorspaceVal = xmlDoc.SelectSingleNode("FFMpegPresets/CustomSettings/Colorspace/@Value").Value;
                    XmlNodeList FPSList = xmlDoc.SelectNodes("FFMpegPresets/CustomSettings/FPS");
                    string FPSVal = xmlDoc.SelectSingleNode("FFMpegPresets/CustomSettings/FPS/@Value").Value;
                    XmlNodeList CopyVCodecsList = xmlDoc.SelectNodes("FFMpegPresets/CustomSettings/CopyVCodecs");
                    XmlNodeList CopyACodecsList = xmlDoc.SelectNodes("FFMpegPresets/CustomSettings/CopyACodecs");
                    XmlNodeList OnlyAudioList = xmlDoc.SelectNodes("FFMpegPresets/CustomSettings/OnlyAudio");
                    XmlNodeList DisableAudioList = xmlDoc.SelectNodes("FFMpegPresets/CustomSettings/DisableAudio");
                    XmlNodeList IDv3List = xmlDoc.SelectNodes("FFMpegPresets/CustomSettings/IDv3");
                    XmlNodeList CustomResolutionList = xmlDoc.SelectNodes("FFMpegPresets/CustomSettings/CustomResolution");
                    XmlNodeList RotateList = xmlDoc.SelectNodes("FFMpegPresets/CustomSettings/Rotate"); // Rotate

                    if (PresetNameList != null)
                    {
                        PresetName = PresetNameList.Item(0).InnerText;
                    }

                    if (PresetIconList != null)
                    {
                        PresetIcon = PresetIconList.Item(0)?.InnerText;
                    }

                    // This differs from the import. An empty Vcodecs Value with display text other
                    // than Auto or empty falls back to the H.264 (AVC) label and libx264. With
                    // Auto or empty text, VcodecsName and FFMPEG.VCodec keep their current values.
                    if (VcodecsVal == null || VcodecsVal == "")
                    {
                        if (VcodecsList.Item(0).InnerText != null && VcodecsList.Item(0).InnerText != "Auto" && VcodecsList.Item(0).InnerText != "")
                        {
                            VcodecsName = "H.264 (AVC)";
                            FFMPEG.VCodec = "libx264";
                        }
                    }
                    else
                    {
                        VcodecsName = VcodecsList.Item(0).InnerText;
                        FFMPEG.VCodec = VcodecsVal;
                    }

                    // A display text of Auto leaves the audio codec name and value untouched, and
                    // the same rule is used for the audio bitrate and sample rate below.
                    if (AcodecsList.Item(0).InnerText != null && AcodecsList.Item(0).InnerText != "Auto")
                    {
                        AcodecsName = AcodecsList.Item(0).InnerText;
                        FFMPEG.ACodec = AcodecsVal;
                    }

                    ContainerName = ContainerList.Item(0).InnerText;
                    FFMPEG.Extension = ContainerVal;

                    ResolutionName = ResolutionList.Item(0).InnerText;
                    FFMPEG.Resolution = ResolutionVal;

                    // Like the import, this derives the bitrate from the text when Value is empty,
                    // but it also skips Auto and empty text. Without that skip, "Auto" (4
                    // characters) would make Substring throw.
                    if (VBitrateVal == null || VBitrateVal == "")
                    {
                        if (VBitrateList.Item(0).InnerText != null && VBitrateList.Item(0).InnerText != "Auto" && VBitrateList.Item(0).InnerText != "")
                        {
                            string vbrname = VBitrateList.Item(0).InnerText.ToString().Substring(0, VBitrateList.Item(0).InnerText.ToString().Length - 5);
                            VBitrateName = VBitrateList.Item(0).InnerText;
                            FFMPEG.VBitrate = vbrname + "k";
                        }

                    }
                    else
                    {
                        VBitrateName = VBitrateList.Item(0).InnerText;
                        FFMPEG.VBitrate = VBitrateVal;
                    }

                    if (ABitrateList.Item(0).InnerText != null && ABitrateList.Item(0).InnerText != "Auto")
                    {
                        ABitrateName = ABitrateList.Item(0).InnerText;
                        FFMPEG.ABitrate = ABitrateVal;
                    }

                    if (ASampleList.Item(0).InnerText != null && ASampleList.Item(0).InnerText != "Auto")
                    {
                        ASampleName = ASampleList.Item(0).InnerText;
                        FFMPEG.Asample = ASampleVal;
                    }
                    AChannelName = AChannelList.Item(0).InnerText;
                    FFMPEG.AChannels = AChannelVal;

                    if (SubtitleList != null)
                    {
                    }
                    // Same "disabled" rule as in the import: FPS and colorspace keep their
                    // previous values when the saved text is disabled.
                    if (FPSList.Item(0).InnerText != "disabled")
                    {
                        FPSName = FPSList.Item(0).InnerText;
                        FFMPEG.fps = FPSVal;
                    }
                    if (ColorspaceList.Item(0).InnerText != "disabled")
                    {
                        ColorspaceName = ColorspaceList.Item(0).InnerText;
                        FFMPEG.colorspace = ColorspaceVal;
                    }

                    FFMPEG.videoaspect = AscpetRatioList.Item(0).InnerText;

                    // These boolean elements are read exactly as in SettingsImport, and text that
                    // is neither true nor false ends the load here.
                    if (CopyVCodecsList.Item(0).InnerText != "false")
                    {
                        FFMPEG.copyvideocodecs = bool.Parse(CopyVCodecsList.Item(0).InnerText);
                    }
                    else if (CopyVCodecsList.Item(0).InnerText != "true")
                    {
                        FFMPEG.copyvideocodecs = bool.Parse(CopyVCodecsList.Item(0).InnerText);
                    }

                    if (CopyACodecsList.Item(0).InnerText != "false")
                    {
                        FFMPEG.copyaudiocodecs = bool.Parse(CopyACodecsList.Item(0).InnerText);
                    }
                    else if (CopyACodecsList.Item(0).InnerText != "true")
                    {
                        FFMPEG.copyaudiocodecs = bool.Parse(CopyACodecsList.Item(0).InnerText);
                    }

                    // OnlyAudio is applied as disable_video, here and in the import method.
                    if (OnlyAudioList.Item(0).InnerText != "false")
                    {
                        FFMPEG.disable_video = bool.Parse(OnlyAudioList.Item(0).InnerText);
                    }
                    else if (OnlyAudioList.Item(0).InnerText != "true")
                    {
                        FFMPEG.disable_video = bool.Parse(OnlyAudioList.Item(0).InnerText);
                    }

                    if (DisableAudioList.Item(0).InnerText != "false")
                    {
                        FFMPEG.disable_audio = bool.Parse(DisableAudioList.Item(0).InnerText);
                    }
                    else if (DisableAudioList.Item(0).InnerText != "true")
                    {
                        FFMPEG.disable_audio = bool.Parse(DisableAudioList.Item(0).InnerText);
                    }
                    if (IDv3List.Item(0).InnerText != "false")
                    {
                        FFMPEG.idv3 = bool.Parse(IDv3List.Item(0).InnerText);
                    }
                    else if (IDv3List.Item(0).InnerText != "true")
                    {
                        FFMPEG.idv3 = bool.Parse(IDv3List.Item(0).InnerText);
                    }
                }
                //*************************↑Kaydedilen en son ayarlarin(lastpreset.xml) yuklenmesi Islemi↑***************************
            }
            catch (Exception ex)
            {
                if (Directory.Exists(ErrorLOGpath))
                {
                    string path1 = ErrorLOGpath + "\\Error_RensaLix_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm") + ".txt";
                    System.IO.File.AppendAllText(path1, "Message :" + ex.Message + Environment.NewLine + "StackTrace :" + ex.StackTrace + Environment.NewLine + "Date :" + DateTime.Now.ToString());
                    string separator = Environment.NewLine + "-----------------------------------------------------------------------------" + Environment.NewLine;
                    System.IO.File.AppendAllText(path1, separator);
                }
            }
        }

        /// <summary>
        /// Runs only when the bundled ffmpeg exists at its default path, and it overwrites
        /// FFMPEG.ffmpegPath with that path. Calling it after PathRead therefore replaces a custom
        /// path from the ini file. No try block surrounds it, so I/O or process failures reach the
        /// caller.
        /// </summary>
        public static void HWAccCheck()
        {
            string systemfolder = Environment.GetFolderPath(Environment.SpecialFolder.System);
            String path = System.IO.Path.GetTempPath();
            // Creates a rensalix folder in the temp directory to receive the ffmpeg output file
            // read below.
            if (!System.IO.Directory.Exists(path + "\\rensalix")) System.IO.Directory.CreateDirectory(path + "\\rensalix");
            if (System.IO.File.Exists(RootPath + "\\Codecs\\FFMpeg\\ffmpeg.exe"))
            {
                FFMPEG ff = new FFMPEG();
                FFMPEG.ffmpegPath = RootPath + "\\Codecs\\FFMpeg\\ffmpeg.exe";
                // The handler is attached before GPU_HWAcc is called, so the event still reaches
                // HWCheckEnd if it is raised during that call.
                ff.HWCheckEnd += HWCheckEnd;
                ff.GPU_HWAcc();
                string first_line = "";

                Process process = new Process();
                process.StartInfo.FileName = "cmd.exe";
                process.StartInfo.WorkingDirectory = RootPath + "\\Codecs\\FFMpeg\\";
                // /C makes cmd exit after the command. Only standard output (1>) is redirected
                // into the quoted HwAcc.txt path, so nothing ffmpeg writes to standard error
                // reaches the file.
                process.StartInfo.Arguments = "/C ffmpeg.exe -hwaccels 1>\"" + path + "rensalix\\HwAcc.txt\"";
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.Start();
                // Blocks until cmd exits, so the output file is complete before its length and
                // lines are read.
                process.WaitForExit();
                // An empty file (no standard output) skips parsing, and the dxva2 flag keeps its
                // earlier value.
                if (new FileInfo(path + "rensalix\\HwAcc.txt").Length > 0)
                {
                    first_line = File.ReadAllLines(path + "rensalix\\HwAcc.txt").First();
                    // The first line must contain the header text before any line is treated as a
                    // method name.
                    if (first_line.Contains("Hardware acceleration methods"))
                    {
                        var lines = File.ReadAllLines(path + "rensalix\\HwAcc.txt").ToList();
                        // List.Remove deletes only the first matching entry, so only the header
                        // and the first blank line are removed. Every remaining line is compared
                        // exactly, so a name with extra whitespace does not match.
                        lines.Remove("Hardware acceleration methods:");
                        lines.Remove("");
                        for (int i = 0; i < lines.Count; i++)
                        {
                            if (lines[i] == "dxva2")
                            {
                                dxva2 = true;
                            }
                            if (lines[i] == "qsv")
                            {
                            }
                            if (lines[i] == "cuda")
                            {
                            }
                            if (lines[i] == "nvenc")
                            {
                            }
                            if (lines[i] == "amf" || File.Exists(systemfolder + "\\amfrt32.dll") || File.Exists(systemfolder + "\\amfrt64.dll"))
                            {
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Event handler attached in HWAccCheck. It copies the detection results held in static
        /// FFMPEG fields into this class's flags.
        /// </summary>
        private static void HWCheckEnd(object sender, EventArgs e)
        {

            // The choices (the Set fields, which the Settings window changes) start as what was
            // found.
            amdvceSet = amdvce = FFMPEG.HWAMDvce;
            nvencSet = nvenc = FFMPEG.HWNvenc;
            cudaSet = cuda = FFMPEG.HWNvenc;
            qsvSet = qsv = FFMPEG.HWIntelQSync;
            // The HEVC results have no Set counterpart and are stored only as detected.
            amdvceHEVC = FFMPEG.HWAMDvceHEVC;
            nvencHEVC = FFMPEG.HWNvencHEVC;
            qsvHEVC = FFMPEG.HWIntelQSyncHEVC;
        }

        //En son Yapilan ayarlari(lastpreset.xml) kaydetme
        public static void LastPresetSave(System.Windows.Controls.Image PresetIcon, string presetstext)
        {
            // Writes only when the ini LastPreset setting is "true", which is the same condition
            // under which LastPresetsLoad reads the file back. The process shutdown at the end of
            // this method sits inside the same condition.
            if (ini.IniReadValue("Settings", "LastPreset") == "true")
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.IndentChars = ("\t");
                settings.OmitXmlDeclaration = false;
                settings.Encoding = Encoding.UTF8;

                // Creating the writer overwrites lastpreset.xml with an empty FFMpegPresets root.
                // Reloading it below means the file ends up with exactly one CustomSettings
                // element, never an accumulated list.
                using (XmlWriter writer = XmlWriter.Create(RootPath + "\\Configs\\lastpreset.xml", settings))
                {
                    writer.WriteStartDocument();
                    writer.WriteStartElement("FFMpegPresets");
                    writer.WriteEndElement();
                    writer.WriteEndDocument();
                    writer.Close();
                }
                XDocument xdoc = XDocument.Load(RootPath + "\\Configs\\lastpreset.xml");
                XElement need = new XElement("CustomSettings");

                need.Add(new XElement("PresetName", presetstext));
                if (PresetIcon.Source != null)
                {
                    // The icon is stored as the Image's Tag text, so when Source is set, Tag must
                    // be non-null or ToString throws. No catch surrounds this method.
                    need.Add(new XElement("PresetIcon", PresetIcon.Tag.ToString()));
                }
                // XAttribute throws ArgumentNullException for a null value. VCodec, ACodec,
                // Extension, VBitrate, ABitrate, Asample and AChannels must therefore be non-null
                // here, while Resolution, subtitle, colorspace and fps are replaced with an empty
                // string when null.
                need.Add(new XElement("Vcodecs", new XAttribute("Value", FFMPEG.VCodec), VcodecsName));
                need.Add(new XElement("Acodecs", new XAttribute("Value", FFMPEG.ACodec), AcodecsName));
                need.Add(new XElement("Container", new XAttribute("Value", FFMPEG.Extension), ContainerName));
                if (FFMPEG.Resolution == null)
                {
                    need.Add(new XElement("Resolution", new XAttribute("Value", ""), ResolutionName));
                }
                else
                {
                    need.Add(new XElement("Resolution", new XAttribute("Value", FFMPEG.Resolution), ResolutionName));
                }
                // A VBitrate saved with a value is read back as-is by the loaders, because their
                // text-derived path applies only when Value is empty.
                need.Add(new XElement("VBitrate", new XAttribute("Value", FFMPEG.VBitrate), VBitrateName));
                need.Add(new XElement("ABitrate", new XAttribute("Value", FFMPEG.ABitrate), ABitrateName));
                need.Add(new XElement("AscpetRatio", FFMPEG.videoaspect));
                need.Add(new XElement("ASample", new XAttribute("Value", FFMPEG.Asample), ASampleName));
                need.Add(new XElement("AChannel", new XAttribute("Value", FFMPEG.AChannels), AChannelName));
                if (FFMPEG.subtitle != null)
                {
                    need.Add(new XElement("Subtitle", new XAttribute("Value", FFMPEG.subtitle), SubtitleName));
                }
                if (FFMPEG.subtitle == null)
                {
                    need.Add(new XElement("Subtitle", new XAttribute("Value", ""), SubtitleName));
                }

                if (FFMPEG.colorspace != null)
                {
                    need.Add(new XElement("Colorspace", new XAttribute("Value", FFMPEG.colorspace), ColorspaceName));
                }
                if (FFMPEG.colorspace == null)
                {
                    need.Add(new XElement("Colorspace", new XAttribute("Value", ""), ColorspaceName));
                }
                if (FFMPEG.fps != null)
                {
                    need.Add(new XElement("FPS", new XAttribute("Value", FFMPEG.fps), FPSName));
                }
                if (FFMPEG.fps == null)
                {
                    need.Add(new XElement("FPS", new XAttribute("Value", ""), FPSName));
                }

                // Booleans are written as lowercase true and false, the exact strings the loaders
                // compare against before calling bool.Parse.
                if (FFMPEG.copyvideocodecs)
                {
                    need.Add(new XElement("CopyVCodecs", "true"));
                }
                else
                {
                    need.Add(new XElement("CopyVCodecs", "false"));
                }

                if (FFMPEG.copyaudiocodecs)
                {
                    need.Add(new XElement("CopyACodecs", "true"));
                }
                else
                {
                    need.Add(new XElement("CopyACodecs", "false"));
                }

                if (FFMPEG.disable_video)
                {
                    need.Add(new XElement("OnlyAudio", "true"));
                }
                else
                {
                    need.Add(new XElement("OnlyAudio", "false"));
                }

                if (FFMPEG.disable_audio)
                {
                    need.Add(new XElement("DisableAudio", "true"));
                }
                else
                {
                    need.Add(new XElement("DisableAudio", "false"));
                }

                if (FFMPEG.idv3)
                {
                    need.Add(new XElement("IDv3", "true"));
                }
                else
                {
                    need.Add(new XElement("IDv3", "false"));
                }

                // The comparison is against "0x0 " including the trailing space. For example,
                // "0x0" without the space is written as-is, while "0x0 " becomes "false".
                if (FFMPEG.videoaspect != "0x0 ")
                {
                    need.Add(new XElement("CustomResolution", FFMPEG.videoaspect));
                }
                else
                {
                    need.Add(new XElement("CustomResolution", "false"));
                }

                xdoc.Element("FFMpegPresets").Add(need);
                // Saved to the same file it was loaded from, replacing the empty document created
                // above.
                xdoc.Save(RootPath + "\\Configs\\lastpreset.xml");

                // Kills every running process named ffmpeg, not only ones started by this class,
                // and then calls FFMPEG.Close. When LastPreset is not "true", neither step
                // happens.
                Process[] p = Process.GetProcesses();
                foreach (var os in p)
                {
                    if (os.ProcessName == ("ffmpeg"))
                    {
                        os.Kill();
                    }

                }
                FFMPEG.Close();
            }
        }

        /// <summary>
        /// Any load failure, such as a missing file or invalid XML, is swallowed, and customxd
        /// keeps its previous value, which is null before the first successful load.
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

        /// <summary>
        /// Reloads custompreset.xml before each save so that the new preset is appended to the
        /// file's current contents. If the reload fails, the append uses whatever customxd held
        /// before; if that is null, the exception is swallowed and nothing is saved.
        /// </summary>
        public static void CustomPresetSave(System.Windows.Controls.Image PresetIcon, string presetstext)
        {
            try
            {
                XmlWriterSettings settings = new XmlWriterSettings();
                settings.Indent = true;
                settings.IndentChars = ("\t");
                settings.OmitXmlDeclaration = false;
                settings.Encoding = Encoding.UTF8;

                LoadCustomPreset();


                // Builds the same CustomSettings layout as LastPresetSave, so the same element
                // names, Value attributes and lowercase booleans apply to the saved entry.
                XElement need = new XElement("CustomSettings");

                need.Add(new XElement("PresetName", presetstext));
                if (PresetIcon.Source != null)
                {
                    need.Add(new XElement("PresetIcon", PresetIcon.Tag.ToString()));
                }
                need.Add(new XElement("Vcodecs", new XAttribute("Value", FFMPEG.VCodec), VcodecsName));
                need.Add(new XElement("Acodecs", new XAttribute("Value", FFMPEG.ACodec), AcodecsName));
                need.Add(new XElement("Container", new XAttribute("Value", FFMPEG.Extension), ContainerName));
                // A null Resolution is written as an empty attribute, as LastPresetSave does.
                need.Add(new XElement("Resolution", new XAttribute("Value", FFMPEG.Resolution ?? ""), ResolutionName));
                // As in LastPresetSave, a null FFMPEG.VBitrate, ABitrate, Asample or AChannels
                // makes the XAttribute throw. Here the catch hides that failure, so the preset is
                // silently not saved.
                need.Add(new XElement("VBitrate", new XAttribute("Value", FFMPEG.VBitrate), VBitrateName));
                need.Add(new XElement("ABitrate", new XAttribute("Value", FFMPEG.ABitrate), ABitrateName));
                need.Add(new XElement("AscpetRatio", FFMPEG.videoaspect));
                need.Add(new XElement("ASample", new XAttribute("Value", FFMPEG.Asample), ASampleName));
                need.Add(new XElement("AChannel", new XAttribute("Value", FFMPEG.AChannels), AChannelName));
                if (FFMPEG.subtitle != null)
                {
                    need.Add(new XElement("Subtitle", new XAttribute("Value", FFMPEG.subtitle), SubtitleName));
                }
                if (FFMPEG.subtitle == null)
                {
                    need.Add(new XElement("Subtitle", new XAttribute("Value", ""), SubtitleName));
                }

                if (FFMPEG.colorspace != null)
                {
                    need.Add(new XElement("Colorspace", new XAttribute("Value", FFMPEG.colorspace), ColorspaceName));
                }
                if (FFMPEG.colorspace == null)
                {
                    need.Add(new XElement("Colorspace", new XAttribute("Value", ""), ColorspaceName));
                }
                if (FFMPEG.fps != null)
                {
                    need.Add(new XElement("FPS", new XAttribute("Value", FFMPEG.fps), FPSName));
                }
                if (FFMPEG.fps == null)
                {
                    need.Add(new XElement("FPS", new XAttribute("Value", ""), FPSName));
                }

                if (FFMPEG.copyvideocodecs)
                {
                    need.Add(new XElement("CopyVCodecs", "true"));
                }
                else
                {
                    need.Add(new XElement("CopyVCodecs", "false"));
                }

                if (FFMPEG.copyaudiocodecs)
                {
                    need.Add(new XElement("CopyACodecs", "true"));
                }
                else
                {
                    need.Add(new XElement("CopyACodecs", "false"));
                }

                if (FFMPEG.disable_video)
                {
                    need.Add(new XElement("OnlyAudio", "true"));
                }
                else
                {
                    need.Add(new XElement("OnlyAudio", "false"));
                }

                if (FFMPEG.disable_audio)
                {
                    need.Add(new XElement("DisableAudio", "true"));
                }
                else
                {
                    need.Add(new XElement("DisableAudio", "false"));
                }

                if (FFMPEG.idv3)
                {
                    need.Add(new XElement("IDv3", "true"));
                }
                else
                {
                    need.Add(new XElement("IDv3", "false"));
                }

                if (FFMPEG.videoaspect != "0x0 ")
                {
                    need.Add(new XElement("CustomResolution", FFMPEG.videoaspect));
                }
                else
                {
                    need.Add(new XElement("CustomResolution", "false"));
                }

                // The document root must be named Presets. The new entry is appended without
                // checking for an existing PresetName, so saving the same name twice stores two
                // entries.
                customxd.Element("Presets").Add(need);
                customxd.Save(RootPath + "\\Configs\\custompreset.xml");
            }
            catch (Exception)
            {
            }
        }
    }
}
