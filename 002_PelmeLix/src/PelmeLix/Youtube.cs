/*
 * Drives an external command-line downloader, whose executable is YoutubePath and which the code
 * checks against the youtube-dl and yt-dlp names, to fetch video metadata, playlist entries,
 * format lists and thumbnails, and to download media. Each public entry point builds an argument
 * string from static settings, starts the process with redirected output and error, and attaches
 * asynchronous line handlers plus an Exited handler. Download lines are kept per process ID in
 * static dictionaries. YTInfo parses them into progress, speed, size, remaining time and a status
 * text in the language chosen by lang. Info queries gather lines in the instance InfoOut under the
 * process ID; on exit, Information copies the result into Infodata and raises YouTubeInfoEnd.
 * Settings such as Certificate, HideCMD and the format flags are read when each call builds its
 * arguments, so they must be set first.
 */
using System;
using System.Collections.Generic;
using System.IO.Compression;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Diagnostics;
using System.IO;
using System.Management;

namespace PelmeLix
{
    /// <summary>
    /// An instance owns the info-query buffers and the events. Download status, settings and query
    /// results live in static fields that every instance shares.
    /// </summary>
    public class Youtube
    {
        #region Alaphelyzetbe hozó komponensek
        /// <summary>
        /// Wraps paths and URLs in argument strings so that spaces inside them do not split the
        /// argument.
        /// </summary>
        string quote = "\"";
        /// <summary>
        /// Sent with -u and -p only when YoutubeDownload is called with registered set to true.
        /// </summary>
        public string UserName = "";
        public string PassWord = "";
        /// <summary>
        /// Base folder for the rensalix subfolder. YTInfo parses nothing unless that subfolder
        /// exists.
        /// </summary>
        public static string temp = Path.GetTempPath();
        /// <summary>
        /// When true, every process started here gets CreateNoWindow and a hidden window style.
        /// </summary>
        public static bool HideCMD = true;
        /// <summary>
        /// Used as the executable file name of each started process, and its parent directory
        /// becomes the working directory. The thumbnail parser checks whether it contains
        /// yt-dlp.exe.
        /// </summary>
        public static string YoutubePath = Environment.CurrentDirectory;
        /// <summary>
        /// Passed quoted after --ffmpeg-location in download arguments only.
        /// </summary>
        public static string FFMpegPath = Environment.CurrentDirectory;
        /// <summary>
        /// When true, YoutubeDownload extracts audio with -x, and all video options are dropped.
        /// </summary>
        public static bool OnlyAudio = false;
        /// <summary>
        /// When true, the video selector is sent alone, without +bestaudio and without the mkv
        /// merge option.
        /// </summary>
        public static bool OnlyVideo = false;
        /// <summary>
        /// AudioFormat and AudioBitrate are inserted verbatim after --audio-format and
        /// --audio-quality.
        /// </summary>
        public static string AudioFormat = "mp3";
        public static string AudioBitrate = "128k";
        /// <summary>
        /// Either a raw -f selector or one of the VideoFormats values. Best, mp4, avi and mkv
        /// replace the -f option entirely, and OnlyAudio empties this field.
        /// </summary>
        public static string VideoFormat = "mp4";
        /// <summary>
        /// Only "webm" or "WEBM" has an effect: it adds --merge-output-format mkv to a combined
        /// video and audio selector.
        /// </summary>
        public static string VideoExt = "webm";
        /// <summary>
        /// Adds --get-thumbnail to VideoInfo and makes Information read the thumbnail and duration
        /// lines.
        /// </summary>
        public static bool IsThumbnail = false;
        /// <summary>
        /// ThumbnailUrl, VideoName and VideoDuration hold the latest result of Information,
        /// whichever query finished last. A value not overwritten by a query keeps the previous
        /// query's text.
        /// </summary>
        public static string ThumbnailUrl = "";
        public static string VideoName = "";
        public static string VideoDuration = "";
        /// <summary>
        /// In audio mode, adds --embed-thumbnail and an ffmpeg argument that writes ID3v2.3 tags.
        /// </summary>
        public static bool AudioCover = false;
        /// <summary>
        /// Copy of the latest download's options. It leaves out the credentials and Certificate and
        /// has the URL unquoted.
        /// </summary>
        public static string SWCommands = "";
        /// <summary>
        /// Information sets this to true just before raising YouTubeInfoEnd for a failed query, and
        /// to false before a successful one. Handlers therefore read it inside that event.
        /// </summary>
        public static bool Error = false;
        /// <summary>
        /// When true, the format, audio format and quality options are all cleared, so the
        /// downloader uses its own defaults.
        /// </summary>
        public static bool IsOriginal = false;
        /// <summary>
        /// Set to true by YTInfo and Information when output contains "certificate verify failed".
        /// This class never sets it back to false.
        /// </summary>
        public static bool CertError = false;
        /// <summary>
        /// Inserted verbatim just before the quoted URL in every argument string. It must therefore
        /// be empty or end with a space.
        /// </summary>
        public static string Certificate = "";
        /// <summary>
        /// A youtube-dl.exe kimenete
        /// </summary>
        public static Dictionary<int, string> YoutubeDict = new Dictionary<int, string>();
        /// <summary>
        /// A letöltés remaining ideje
        /// </summary>
        public static Dictionary<int, string> YoutubeRemain = new Dictionary<int, string>();
        /// <summary>
        /// A letöltés letöltési sebessége
        /// </summary>
        public static Dictionary<int, string> YoutubeDownSpeed = new Dictionary<int, string>();
        /// <summary>
        /// Konvertálás als szöveg
        /// </summary>
        public static Dictionary<int, string> YoutubeConvertInfo = new Dictionary<int, string>();
        /// <summary>
        /// Kezdje
        /// </summary>
        public static Dictionary<int, string> YoutubeConvertMSG = new Dictionary<int, string>();
        /// <summary>
        /// Letöltött fájl méret
        /// </summary>
        public static Dictionary<int, string> YoutubeFilesize = new Dictionary<int, string>();
        /// <summary>
        /// A folyamat állapota
        /// </summary>
        public static Dictionary<int, double> YTProgress = new Dictionary<int, double>();
        /// <summary>
        /// Ha nincs adatfolyam mutasson adatfolyamot
        /// </summary>
        public static Dictionary<int, bool> YTIsNoData = new Dictionary<int, bool>();
        /// <summary>
        /// Vége a letöltésnek
        /// </summary>
        public static Dictionary<int, bool> DownloadEnd = new Dictionary<int, bool>();
        #endregion

        #region Nyelvi szótár
        /// <summary>
        /// Status texts written into YoutubeConvertMSG. Hungarian is the default, and lang replaces
        /// all seven together.
        /// </summary>
        static string WaitString = "Várakozik...";
        static string EndString = "Kész!";
        static string AlreadyString = "A fájl már letöltve!";
        static string ErrorString = "Hiba!";
        static string DownloadString = "Letöltés...";
        static string DataString = "Adatfolyam...";
        static string ConvertString = "Konvertálás...";
        #endregion

        public delegate void VideoInfoListEvent();
        public event VideoInfoListEvent VideoInfoListEventStart;

        /// <summary>
        /// YoutubeDownload and the info calls run this first, because YTInfo ignores every line
        /// while the folder is missing.
        /// </summary>
        static void TempFolderCreate()
        {
            if (!Directory.Exists(temp + @"\rensalix"))
            {
                Directory.CreateDirectory(temp + @"\rensalix");
            }
        }

        /// <summary>
        /// Accepts only "hu" or "en". Any other value leaves the current texts unchanged. Messages
        /// already stored in YoutubeConvertMSG are not translated.
        /// </summary>
        public static void lang(string Language)
        {
            switch (Language)
            {
                case "hu":
                    WaitString = "Várakozik...";
                    EndString = "Kész!";
                    AlreadyString = "A fájl már letöltve!";
                    ErrorString = "Hiba!";
                    DownloadString = "Letöltés...";
                    DataString = "Adatfolyam...";
                    ConvertString = "Konvertálás...";
                    break;
                case "en":
                    WaitString = "Wait...";
                    EndString = "Finished!";
                    AlreadyString = "Already downloaded!";
                    ErrorString = "Error!";
                    DownloadString = "Downloading...";
                    DataString = "Data stream...";
                    ConvertString = "Encoding...";
                    break;
            }
        }

        /// <summary>
        /// Letöltött fragmentumok eltávolítása
        /// </summary>
        public static void CacheCleanup()
        {
            // Runs the downloader with --rm-cache-dir and returns as soon as it starts. Nothing is
            // redirected or awaited, and there is no catch, so a start failure reaches the caller.
            Process proc = new Process();
            proc.StartInfo.FileName = YoutubePath;
            proc.StartInfo.WorkingDirectory = Path.GetDirectoryName(YoutubePath);
            proc.StartInfo.Arguments = "--rm-cache-dir";

            if (HideCMD == true)
            {
                proc.StartInfo.CreateNoWindow = true;
                proc.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }
            proc.Start();
        }

        /// <summary>
        /// Removing a missing key does nothing, so unknown IDs are fine. YoutubeDownload and
        /// Information use Add with the process ID, which throws on a key still present, so
        /// finished IDs need removing before the OS hands the same ID out again.
        /// </summary>
        public static void DeleteIDInfo(int ID)
        {
            Infodata.Remove(ID);
            YoutubeConvertMSG.Remove(ID);
            YTIsNoData.Remove(ID);
            YTProgress.Remove(ID);
            YoutubeFilesize.Remove(ID);
            YoutubeConvertInfo.Remove(ID);
            YoutubeDownSpeed.Remove(ID);
            YoutubeRemain.Remove(ID);
            YoutubeDict.Remove(ID);
            DownloadEnd.Remove(ID);
        }

        #region Playlist Video Infó kérése
        /// <summary>
        /// Raw lines per info-query process ID. Index 0 is the URL the query was started with,
        /// followed by non-empty output lines in arrival order.
        /// </summary>
        Dictionary<int, List<string>> InfoOut = new Dictionary<int, List<string>>();
        /// <summary>
        /// Filled by youTubeResInfo_Exited with the lines after the [info] header. It is never
        /// cleared here.
        /// </summary>
        public static List<string> AvailableFormats = new List<string>();
        /// <summary>
        /// Every playlist-query line, null end markers included, from all playlist queries appended
        /// together.
        /// </summary>
        public static List<string> AvailableListInfo = new List<string>();
        /// <summary>
        /// Per query ID: [0] the URL, then either the error line or the title, followed by the
        /// duration and thumbnail URL when enough lines arrived.
        /// </summary>
        public static Dictionary<int, List<string>> Infodata = new Dictionary<int, List<string>>();
        public static Dictionary<int, List<string>> InfoListdata = new Dictionary<int, List<string>>();

        /// <summary>
        /// Ignores any URL without "&amp;list=", so no process is started and no event is raised
        /// for it. Each output line goes to AvailableListInfo with a YouTubeInfoListAdd event. On
        /// exit, YouTubeInfoEnd carries the process ID.
        /// </summary>
        public void VideoInfoByList(string URL)
        {
            TempFolderCreate();
            if (URL.Contains("&list="))
            {
                // The filename template makes each playlist entry print one line holding the title
                // followed by the id, duration and resolution fields under the labels shown.
                // Subscribers parse those labels.
                string par = "--get-thumbnail --get-filename -o \"%(title)s VideoID=%(id)s VideoLenght=%(duration)s Resolution=%(resolution)s\" ";
                try
                {
                    Process myProcess = new Process();
                    myProcess.StartInfo.FileName = YoutubePath;
                    myProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(YoutubePath);
                    // Double quotes in the URL become %22 so they cannot close the surrounding
                    // quotes early. Every other call here builds its URL argument the same way.
                    myProcess.StartInfo.Arguments = par + Certificate + quote + URL.Replace("\"", "%22") + quote;

                    if (HideCMD == true)
                    {
                        myProcess.StartInfo.CreateNoWindow = true;
                        myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    }

                    myProcess.StartInfo.UseShellExecute = false;
                    myProcess.EnableRaisingEvents = true;
                    myProcess.StartInfo.RedirectStandardOutput = true;
                    myProcess.StartInfo.RedirectStandardError = true;

                    myProcess.OutputDataReceived += new DataReceivedEventHandler(
                        this.videoInfoList_DataReceived);

                    myProcess.ErrorDataReceived += new DataReceivedEventHandler(
                        this.videoInfoList_DataReceived);

                    myProcess.Exited += new EventHandler(
                        this.youTubeInfoList_Exited);

                    myProcess.Start();
                    myProcess.BeginOutputReadLine();
                    myProcess.BeginErrorReadLine();

                    // The list handlers never read InfoOut, so reading output before this Add
                    // loses nothing. A failure anywhere in the try is swallowed without any event.
                    List<string> info = new List<string>();
                    info.Add(URL);

                    InfoOut.Add(myProcess.Id, info);
                }
                catch
                {
                }
            }
        }
        #endregion

        #region Video Infó kérése

        /// <summary>
        /// Everything from "&amp;list=" on is cut, so a watch URL with v=abc&amp;list=xyz is
        /// queried as the single video v=abc. Information expects the lines after the URL in the
        /// order title, thumbnail, duration.
        /// </summary>
        public void VideoInfo(string URL)
        {
            TempFolderCreate();
            if (URL.Contains("&list="))
            {
                int index = URL.IndexOf("&list=");
                URL = URL.Substring(0, index);
            }

            string thumbpar = "";
            if (IsThumbnail == true)
            {
                thumbpar = "--get-thumbnail ";
            }

            // -e prints the title, and --get-duration prints the length.
            string titlepar = "-e ";
            string durpar = "--get-duration ";

            try
            {
                Process myProcess = new Process();
                myProcess.StartInfo.FileName = YoutubePath;
                myProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(YoutubePath);
                myProcess.StartInfo.Arguments = (titlepar + durpar + thumbpar + Certificate + quote + URL.Replace("\"", "%22") + quote);

                if (HideCMD == true)
                {
                    myProcess.StartInfo.CreateNoWindow = true;
                    myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }

                myProcess.StartInfo.UseShellExecute = false;
                myProcess.EnableRaisingEvents = true;
                myProcess.StartInfo.RedirectStandardOutput = true;
                myProcess.StartInfo.RedirectStandardError = true;

                myProcess.OutputDataReceived += new DataReceivedEventHandler(
                    this.videoInfo_DataReceived);

                myProcess.ErrorDataReceived += new DataReceivedEventHandler(
                    this.videoInfo_DataReceived);

                myProcess.Exited += new EventHandler(
                    this.youTubeInfo_Exited);

                myProcess.Start();

                List<string> info = new List<string>();
                info.Add(URL);

                InfoOut.Add(myProcess.Id, info);
                // Output is read only once the key exists, so no early line is lost.
                myProcess.BeginOutputReadLine();
                myProcess.BeginErrorReadLine();
            }
            catch
            {
            }
        }
        #endregion

        #region Platformfüggő videok Format lehetőségeinek a kilistázása
        List<string> AvailableFormatList = new List<string>();

        /// <summary>
        /// -F lists the formats. Lines collect in AvailableFormatList, and on exit
        /// youTubeResInfo_Exited copies the table into AvailableFormats and raises VideoResData.
        /// Setup failures are swallowed, so no event follows.
        /// </summary>
        public void YoutubeVideoResInfo(string URL)
        {
            if (URL.Contains("&list="))
            {
                int index = URL.IndexOf("&list=");
                URL = URL.Substring(0, index);
            }

            AvailableFormatList.Clear();
            try
            {
                Process myProcess = new Process();
                myProcess.StartInfo.FileName = YoutubePath;
                myProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(YoutubePath);
                myProcess.StartInfo.Arguments = ("-F " + Certificate + quote + URL.Replace("\"", "%22") + quote);

                if (HideCMD == true)
                {
                    myProcess.StartInfo.CreateNoWindow = true;
                    myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }

                myProcess.StartInfo.UseShellExecute = false;
                myProcess.EnableRaisingEvents = true;
                myProcess.StartInfo.RedirectStandardOutput = true;
                myProcess.StartInfo.RedirectStandardError = true;

                myProcess.OutputDataReceived += new DataReceivedEventHandler(
                    this.youTubeResInfo_DataReceived);

                myProcess.ErrorDataReceived += new DataReceivedEventHandler(
                    this.youTubeResInfo_DataReceived);

                myProcess.Exited += new EventHandler(
                    this.youTubeResInfo_Exited);

                myProcess.Start();
                myProcess.BeginOutputReadLine();
                myProcess.BeginErrorReadLine();
            }
            catch
            {
            }
        }
        #endregion

        #region Platformfüggő videok Thumbnail lehetőségeinek a kilistázása
        /// <summary>
        /// availableThumbs holds candidate jpg URLs, and InfoThumb holds the raw --list-thumbnail
        /// lines. thumbID is the InfoOut key that receives the chosen URL; Information sets it
        /// before calling YoutubeVideoThumbInfo.
        /// </summary>
        List<string> availableThumbs = new List<string>();
        List<string> InfoThumb = new List<string>();
        int thumbID = 0;
        string defaultIMG = "";

        /// <summary>
        /// Called from Information with the video URL. Unlike the other queries it blocks in
        /// WaitForExit, and Information then expects the chosen thumbnail to have been appended to
        /// InfoOut[thumbID].
        /// </summary>
        public void YoutubeVideoThumbInfo(string URL)
        {
            if (URL.Contains("&list="))
            {
                int index = URL.IndexOf("&list=");
                URL = URL.Substring(0, index);
            }

            InfoThumb.Clear();
            availableThumbs.Clear();
            try
            {
                Process myProcess = new Process();
                myProcess.StartInfo.FileName = YoutubePath;
                myProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(YoutubePath);
                myProcess.StartInfo.Arguments = ("--list-thumbnail " + Certificate + quote + URL.Replace("\"", "%22") + quote);

                if (HideCMD == true)
                {
                    myProcess.StartInfo.CreateNoWindow = true;
                    myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }

                myProcess.StartInfo.UseShellExecute = false;
                myProcess.EnableRaisingEvents = true;
                myProcess.StartInfo.RedirectStandardOutput = true;
                myProcess.StartInfo.RedirectStandardError = true;

                myProcess.OutputDataReceived += new DataReceivedEventHandler(
                    this.youTubeThumbInfo_DataReceived);

                myProcess.ErrorDataReceived += new DataReceivedEventHandler(
                    this.youTubeThumbInfo_DataReceived);

                myProcess.Exited += new EventHandler(
                    this.youTubeThumbInfo_Exited);

                myProcess.Start();
                myProcess.BeginOutputReadLine();
                myProcess.BeginErrorReadLine();
                myProcess.WaitForExit();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Stores every line, null end markers included; the exit handler skips nulls.
        /// </summary>
        private void youTubeThumbInfo_DataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                InfoThumb.Add(e.Data);
            }
            catch (Exception err)
            {
            }
        }

        /// <summary>
        /// The table header contains "height", or "Height" when YoutubePath names yt-dlp.exe. Each
        /// row after a header that holds neither the key nor ".webp" is taken as a jpg thumbnail
        /// row.
        /// </summary>
        private void youTubeThumbInfo_Exited(object sender, EventArgs e)
        {
            string kulcs = "height";
            if (YoutubePath.Contains("yt-dlp.exe")) kulcs = "Height";

            for (int i = 0; i < InfoThumb.Count; i++)
            {
                try
                {
                    if (InfoThumb[i] != null)
                    {
                        if (InfoThumb[i].Contains(kulcs))
                        {
                            for (int j = 0; j < InfoThumb.Count; j++)
                            {
                                if (i < j)
                                {
                                    if (InfoThumb[j] != null)
                                    {
                                        if (!InfoThumb[j].Contains(kulcs))
                                        {
                                            if (!InfoThumb[j].Contains(".webp"))
                                            {
                                                // Keeps the text from "http" up to the first ".jpg",
                                                // so anything after the extension is dropped. A row
                                                // lacking "http" or ".jpg" makes Substring throw,
                                                // and the catch then ends the scan for that header.
                                                int ind = InfoThumb[j].IndexOf("http");
                                                string thumbURL = InfoThumb[j].Substring(ind);
                                                availableThumbs.Add(thumbURL.Substring(0, thumbURL.IndexOf(".jpg")) + ".jpg");
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
                catch (Exception err)
                {
                }
            }

            // Preference order: the first URL containing "mqdefault.jpg", else the first
            // containing "default.jpg", else the first candidate. For example, with hqdefault.jpg
            // and maxresdefault.jpg only, hqdefault.jpg wins because it comes first. With no
            // candidates nothing is appended.
            if (availableThumbs.Count > 0)
            {
                for (int i = 0; i < availableThumbs.Count; i++)
                {
                    if (availableThumbs[i].Contains("mqdefault.jpg"))
                    {
                        InfoOut[thumbID].Add(availableThumbs[i]);
                        return;
                    }
                }

                for (int i = 0; i < availableThumbs.Count; i++)
                {
                    if (availableThumbs[i].Contains("default.jpg"))
                    {
                        InfoOut[thumbID].Add(availableThumbs[i]);
                        return;
                    }
                }

                InfoOut[thumbID].Add(availableThumbs[0]);
            }
        }
        #endregion

        /// <summary>
        /// Appends non-empty lines from both streams under the sender's process ID. Null end
        /// markers and empty lines are skipped, and a missing key is swallowed.
        /// </summary>
        private void videoInfo_DataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                if (e.Data != null)
                {
                    Process call = (Process)sender;

                    if (!String.IsNullOrEmpty(e.Data))
                    {
                        InfoOut[call.Id].Add(e.Data);
                    }
                }
            }
            catch (Exception err)
            {
            }
        }

        /// <summary>
        /// Stores every format line, nulls included, for youTubeResInfo_Exited to filter.
        /// </summary>
        private void youTubeResInfo_DataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                AvailableFormatList.Add(e.Data);
            }
            catch (Exception err)
            {
            }
        }

        /// <summary>
        /// Raises YouTubeInfoListAdd once per line, null end markers included, so subscribers can
        /// read the newest entry of AvailableListInfo.
        /// </summary>
        private void videoInfoList_DataReceived(object sender, DataReceivedEventArgs e)
        {
            try
            {
                AvailableListInfo.Add(e.Data);
                OnYouTubeInfoListAdd(new ListEventArgs(((Process)sender).Id));
            }
            catch (Exception err)
            {
            }
        }

        #region Youtube Videó és Audió letöltés
        
        /// <summary>
        /// Argument order: --newline, format, audio extraction, quality, ffmpeg location,
        /// credentials, Certificate, output template and the quoted URL. Options set later in the
        /// method overwrite earlier ones, and IsOriginal wins last.
        /// </summary>
        public void YoutubeDownload(string URL, string OutPath, bool registered)
        {
            if (URL.Contains("&list="))
            {
                int index = URL.IndexOf("&list=");
                URL = URL.Substring(0, index);
            }

            TempFolderCreate();
            string userpass = "";
            string videoformat = "";
            string audioextension = "";
            string audiobitrate = "";
            // OutPath is joined directly to the template, so it must end with a separator. For
            // example, C:\Out\ becomes C:\Out\%(title)s.%(ext)s.
            string outfolder = "--output " + quote + OutPath 
                + @"%(title)s.%(ext)s" + quote + " ";
            // Makes the downloader print each progress update as its own line, so the line handler
            // sees every update.
            string newline = "--newline ";
            string ffmpeg = "--ffmpeg-location " + quote + FFMpegPath 
                + quote + " ";

            if (registered == true)
            {
                userpass = "-u " + quote + UserName + quote 
                    + " -p " + quote + PassWord + quote + " ";
            }

            // Emptying the static VideoFormat here persists, so a later video download needs
            // VideoFormat set again.
            if (OnlyAudio == true)
            {
                VideoFormat = "";
                videoformat = "";
                // Used only when AudioCover is true; the two branches differ by these options
                // alone.
                string art = "--embed-thumbnail " 
                    + "--postprocessor-args "+ quote +"-id3v2_version 3"+ quote +" ";

                if (AudioCover == true)
                {
                    audioextension = "-x --audio-format " + AudioFormat + " " + art;
                    audiobitrate = "--audio-quality " + AudioBitrate + " ";
                }
                else
                {
                    audioextension = "-x --audio-format " + AudioFormat + " ";
                    audiobitrate = "--audio-quality " + AudioBitrate + " ";
                }
            }
            else
            {
                if (OnlyVideo == false)
                {
                    string mkvmerge = "";
                    if (VideoExt == "webm" || VideoExt == "WEBM")
                    {
                        mkvmerge = "--merge-output-format mkv ";
                    }

                    // A selector containing 'p' is sent as is. Any other gets +bestaudio, so "137"
                    // becomes "-f 137+bestaudio" followed by the mkv merge option when VideoExt is
                    // webm.
                    if (VideoFormat.Contains('p'))
                    {
                        videoformat = "-f " + VideoFormat + " " + mkvmerge;
                    }
                    else
                    {
                        videoformat = "-f " + VideoFormat + "+bestaudio " + mkvmerge;
                    }
                }
                else
                {
                    videoformat = "-f " + VideoFormat + " ";
                }

                // "best" first becomes "-f best+bestaudio" above and is then replaced by a plain
                // "-f best" with no audio options.
                if (VideoFormat == VideoFormats.BEST)
                {
                    videoformat = "-f best ";
                    audioextension = "";
                    audiobitrate = "";
                }

                // For mp4, avi and mkv no -f is sent at all. The downloader picks its default
                // format and re-encodes it with --recode-video. Audio format and quality are
                // passed without -x, and the webm merge option is dropped too.
                if(VideoFormat == VideoFormats.MP4 || VideoFormat == VideoFormats.AVI || VideoFormat == VideoFormats.MKV){
                    videoformat = "--recode-video " + VideoFormat + " ";
                    audioextension = "--audio-format " + AudioFormat + " ";
                    audiobitrate = "--audio-quality " + AudioBitrate + " ";
                }
            }

            if (IsOriginal == true)
            {
                videoformat = "";
                audioextension = "";
                audiobitrate = "";
            }

            try
            {
                Process myProcess = new Process();                
                myProcess.StartInfo.FileName = YoutubePath;
                myProcess.StartInfo.WorkingDirectory = Path.GetDirectoryName(YoutubePath);
                myProcess.StartInfo.Arguments = (newline + videoformat + audioextension + audiobitrate + ffmpeg + userpass + Certificate + outfolder + quote + URL.Replace("\"", "%22") + quote);

                if (HideCMD == true)
                {
                    myProcess.StartInfo.CreateNoWindow = true;
                    myProcess.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }

                myProcess.StartInfo.UseShellExecute = false;
                myProcess.EnableRaisingEvents = true;
                myProcess.StartInfo.RedirectStandardOutput = true;
                myProcess.StartInfo.RedirectStandardError = true;

                myProcess.OutputDataReceived += new DataReceivedEventHandler(
                    this.myProcess_DataReceived);

                myProcess.ErrorDataReceived += new DataReceivedEventHandler(
                    this.myProcess_DataReceived);

                myProcess.Exited += new EventHandler(
                    this.myProcess_Exited);

                myProcess.Start();

                // All per-download dictionaries are keyed by the process ID and filled only after
                // Start has succeeded. Output is read only after these Add calls, so YTInfo always
                // finds the keys.
                YoutubeDict.Add(myProcess.Id, "");
                YoutubeConvertMSG.Add(myProcess.Id, WaitString);
                YTDownID = myProcess.Id;
                YTProgress.Add(myProcess.Id, 0);
                YoutubeConvertInfo.Add(myProcess.Id, "");
                YoutubeDownSpeed.Add(myProcess.Id, "");
                YoutubeFilesize.Add(myProcess.Id, "");
                YoutubeRemain.Add(myProcess.Id, "");
                YTIsNoData.Add(myProcess.Id, false);
                DownloadEnd.Add(myProcess.Id, false);
                myProcess.BeginOutputReadLine();
                myProcess.BeginErrorReadLine();

                // Stored only after Start and all dictionary Adds succeed; any earlier exception
                // leaves the previous value.
                SWCommands = newline + videoformat + audioextension + audiobitrate + ffmpeg + outfolder + URL;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Holds only the most recently started download's process ID, so concurrent downloads
        /// overwrite it.
        /// </summary>
        public static int YTDownID;
        #endregion

        #region Letöltés állapotának és kimenetének figyelése
        /// <summary>
        /// The sender is the process ID boxed as an int, not this instance. YouTubeEnd and
        /// VideoResData pass their ID the same way.
        /// </summary>
        public event EventHandler YouTubeData;
        void OnYouTubeDataTransfer(int ID)
        {
            EventHandler handler = YouTubeData;
            if (null != handler) handler(ID, EventArgs.Empty);
        }

        public event EventHandler YouTubeEnd;
        void OnYouTubeEnding(int ID)
        {
            EventHandler handler = YouTubeEnd;
            if (null != handler) handler(ID, EventArgs.Empty);
        }

        /// <summary>
        /// YouTubeEnd is raised before DownloadEnd and the final status are set. Handlers of that
        /// event still see DownloadEnd false and the last running message.
        /// </summary>
        private void myProcess_Exited(object sender, EventArgs e)
        {
            Process PP = (Process)sender;
            OnYouTubeEnding(PP.Id);
            
            DownloadEnd[PP.Id] = true;
            // The "already downloaded" message is kept on exit. Every other status is replaced
            // with the finished text, or with the error text when the downloader failed.
            if(YoutubeConvertMSG[PP.Id] != AlreadyString)
            {
                YoutubeConvertMSG[PP.Id] = PP.ExitCode == 0 ? EndString : ErrorString;
            }
        }

        /// <summary>
        /// Handles stdout and stderr alike. Only the newest non-empty line is kept, and YouTubeData
        /// is raised after YTInfo, so subscribers read already updated values.
        /// </summary>
        public void myProcess_DataReceived(object sender, DataReceivedEventArgs e)
        {
            Process call = (Process)sender;

            if (!String.IsNullOrEmpty(e.Data))
            {
                YoutubeDict[call.Id] = e.Data;
                YTInfo(call.Id);
                OnYouTubeDataTransfer(call.Id);
            }
        }

        /// <summary>
        /// Band with, proccess status
        /// </summary>
        private static void YTInfo(int ID)
        {
            // Checks run top to bottom on the same line, and the last matching one decides
            // YoutubeConvertMSG. For example, an "already been downloaded and merged" line also
            // starts with [download], but ends with AlreadyString.
            if (Directory.Exists(temp + @"\rensalix"))
            {
                string line = "";
                // Only the latest line is stored per ID, so each call sees a single line.
                if (YoutubeDict[ID].Length > 0)
                {
                    line = YoutubeDict[ID];

                    // Contains is case-sensitive, so only the exact spelling "Warning:" sets the
                    // error status here.
                    if (line.Contains("Warning:"))
                    {
                        line = YoutubeDict[ID];
                        YoutubeConvertMSG[ID] = ErrorString;
                    }
                    // Every non-empty line becomes the raw status text, whatever kind it is.
                    YoutubeConvertInfo[ID] = line;
                }

                // For a line like "[download] 45.3% of 10.50MiB at 1.20MiB/s ETA 00:07", remaining
                // becomes "00:07" and speed becomes "1.20MiB/s". The size match skips "45.3%" and
                // takes "10.50MiB".
                if (line.Contains("[download]"))
                {
                    string durationPattern = @"\d{2}:\d{2}";
                    Regex re = new Regex(durationPattern, RegexOptions.IgnoreCase);
                    Match m = re.Match(line);
                    string duration = m.ToString();
                    YoutubeRemain[ID] = duration;

                    string downSpeedPattern = @"\d{1,5}\.\d+.?iB\/s";
                    Regex re2 = new Regex(downSpeedPattern, RegexOptions.IgnoreCase);
                    Match m2 = re2.Match(line);
                    string downSpeed = m2.ToString();
                    YoutubeDownSpeed[ID] = downSpeed;

                    string fileSizePattern = @"\d{1,8}\.\d+.?iB";
                    Regex re3 = new Regex(fileSizePattern, RegexOptions.IgnoreCase);
                    Match m3 = re3.Match(line);
                    string fileSize = m3.ToString();
                    if (fileSize != "")
                    {
                        // Splits on runs of whitespace, comma, '?', 'i' or 'B', so "10.50MiB"
                        // yields "10.50M", keeping the unit letter before "iB".
                        string[] fileSizeParts = Regex.Split(fileSize, @"[\s,?iB]+");
                        YoutubeFilesize[ID] = fileSizeParts[0];
                    }

                    // Matches up to three digits, a dot and one digit before a percent sign, so
                    // "45.3%" and "100.0%" are captured whole.
                    string percentPattern = @"\d{1,3}\.\d%";
                    Regex re4 = new Regex(percentPattern, RegexOptions.IgnoreCase);
                    Match m4 = re4.Match(line);
                    
                    // "45.3%" is trimmed to 45.3 and parsed with the invariant culture, so a
                    // comma-decimal system culture does not change the result. Lines without a
                    // percentage keep the previous progress.
                    if(m4.ToString() != "")
                    {
                        YTIsNoData[ID] = false;
                        string percent = m4.ToString().TrimEnd(new char[] { '%' });
                        YTProgress[ID] = double.Parse(percent, System.Globalization.CultureInfo.InvariantCulture);                        
                    }

                    // Progress still at 0, whether no percentage has been parsed yet or the value
                    // was 0.0, marks the ID as having no measurable progress.
                    if (YTProgress[ID] == 0)
                    {
                        YTIsNoData[ID] = true;
                    }

                    YoutubeConvertMSG[ID] = DownloadString;
                }

                // Only lines starting with "[https" switch to the data-stream state and set the
                // no-data flag.
                if (line.StartsWith("[https"))
                {
                    YTIsNoData[ID] = true;
                    YoutubeConvertMSG[ID] = DataString;
                }

                // Post-processing lines clear the stored size and switch the status to the
                // encoding text.
                if (line.Contains("[ffmpeg]"))
                {
                    YoutubeFilesize[ID] = "";
                    YoutubeConvertMSG[ID] = ConvertString;
                }

                if (line.Contains("has already been downloaded and merged"))
                {
                    YoutubeConvertMSG[ID] = AlreadyString;
                }

                if (line.Contains("ERROR: This video is only available for registered users."))
                {
                    line = YoutubeDict[ID];
                    YoutubeConvertMSG[ID] = ErrorString;
                }

                if (line.Contains("HTTP Error 404: Not Found"))
                {
                    line = YoutubeDict[ID];
                    YoutubeConvertMSG[ID] = ErrorString;
                }

                // Sets the shared CertError flag as well as the per-ID error status.
                if (line.Contains("certificate verify failed"))
                {
                    CertError = true;
                    YoutubeConvertMSG[ID] = ErrorString;
                }                
            }
        }
        #endregion
        #region Események
        /// <summary>
        /// Raised with this instance as sender and the playlist process ID in ListEventArgs.Data.
        /// </summary>
        public event EventHandler<ListEventArgs> YouTubeInfoListAdd;
        void OnYouTubeInfoListAdd(ListEventArgs e)
        {
            EventHandler<ListEventArgs> handler = YouTubeInfoListAdd;
            if (null != handler) handler(this, e);
        }

        /// <summary>
        /// Information and the Exited handlers invoke this directly without a null check, so it
        /// needs a subscriber before any info query starts.
        /// </summary>
        public event EventHandler<ListEventArgs> YouTubeInfoEnd;
        void OnYouTubeInfoEnding()
        {
        }
        #endregion

        #region Infó blokk elkészítése és kiírása
        /// <summary>
        /// Runs on the info process's Exited thread. It turns InfoOut[ID] into Infodata[ID] and
        /// raises YouTubeInfoEnd exactly once on every path that does not throw.
        /// </summary>
        void Information(int ID)
        {
            string videoFilenames = "";
            List<string> NEWVAL = new List<string>();
            Error = false;

            if (InfoOut.Count > 0)
            {
                // InfoOut[ID][0] is the URL stored by VideoInfo. Infodata.Add throws if this ID is
                // still present from an earlier query.
                videoFilenames = InfoOut[ID][0];
                NEWVAL.Add(videoFilenames);

                Infodata.Add(ID, NEWVAL);

                // Checked only at index 2. A match adds that line as the result and ends the query
                // as failed.
                if (InfoOut[ID].Count > 2)
                {
                    if (InfoOut[ID][2].Contains("ERROR: Unsupported URL:"))
                    {
                        Infodata[ID].Add(InfoOut[ID][2]);
                        Error = true;
                        YouTubeInfoEnd(this, new ListEventArgs(ID));
                        return;
                    }
                }

                // With a leading warning, the later WARNING lines are removed (back to front), so
                // the first one stays at index 1: index 2 then holds the title and index 3 the
                // thumbnail. An error is the last line.
                if (InfoOut[ID][1].Contains("WARNING:") && InfoOut[ID][1] != null)
                {
                    for (int i = InfoOut[ID].Count - 1; i > 1; i--)
                    {
                        if (InfoOut[ID][i].Contains("WARNING:")) InfoOut[ID].RemoveAt(i);
                    }

                    // After warning removal, an ERROR: line in last place becomes the result, and
                    // a certificate failure also sets CertError.
                    if (InfoOut[ID][InfoOut[ID].Count - 1].Contains("ERROR:") && InfoOut[ID][1] != null)
                    {
                        if (InfoOut[ID][InfoOut[ID].Count - 1].Contains("certificate verify failed"))
                        {
                            CertError = true;
                        }
                        Infodata[ID].Add(InfoOut[ID][InfoOut[ID].Count - 1]);
                        Error = true;
                        YouTubeInfoEnd(this, new ListEventArgs(ID));
                        return;
                    }

                    VideoName = InfoOut[ID][2];

                    // With a warning the lines shift by one: the title is at index 2, the
                    // thumbnail at index 3 and the duration at index 4, when present.
                    if (IsThumbnail == true)
                    {
                        VideoName = InfoOut[ID][2];
                        ThumbnailUrl = InfoOut[ID].Count > 3 ? InfoOut[ID][3] : "";
                        if(InfoOut[ID].Count > 4)
                        {
                            VideoDuration = InfoOut[ID][4];
                        }

                        // Rewrites webp thumbnails to jpg, so an address under
                        // vi_webp/.../maxresdefault.webp becomes vi/.../maxresdefault.jpg.
                        if (ThumbnailUrl.Contains(".webp"))
                        {
                            if (ThumbnailUrl.Contains("vi_webp"))
                            {
                                ThumbnailUrl = ThumbnailUrl.Replace(".webp", ".jpg").Replace("vi_webp", "vi");
                            }
                            else
                            {
                                ThumbnailUrl = ThumbnailUrl.Replace(".webp", ".jpg");
                            }
                        }
                    }
                }
                else
                {
                    // Without a leading warning, an ERROR: line at index 1 is the whole result.
                    if (InfoOut[ID][1].Contains("ERROR:") && InfoOut[ID][1] != null)
                    {
                        Infodata[ID].Add(InfoOut[ID][1]);
                        Error = true;
                        YouTubeInfoEnd(this, new ListEventArgs(ID));
                        return;
                    }

                    VideoName = InfoOut[ID][1];

                    if (IsThumbnail == true)
                    {
                        VideoName = InfoOut[ID][1];

                        if (InfoOut[ID].Count >= 3)
                        {
                            if(InfoOut[ID][2].StartsWith("http://") || InfoOut[ID][2].StartsWith("https://"))
                            {
                                if (InfoOut[ID][2].Contains(".webp"))
                                {
                                    // A webp thumbnail triggers the blocking --list-thumbnail
                                    // query. It appends a jpg to InfoOut[ID], so the list [URL,
                                    // title, webp, duration] grows to five entries and index 4 is
                                    // used. If no jpg is found the count stays four.
                                    thumbID = ID;
                                    YoutubeVideoThumbInfo(videoFilenames);
                                    if (InfoOut[ID].Count == 5)
                                    {
                                        ThumbnailUrl = InfoOut[ID][4];
                                    }
                                }
                                else if(InfoOut[ID][2].Contains(".jpg"))
                                {
                                    ThumbnailUrl = InfoOut[ID][2];
                                }
                                else
                                {
                                    ThumbnailUrl = InfoOut[ID][2];
                                }
                            }
                        }

                        // With four or more lines, index 3 is read as the duration.
                        if (InfoOut[ID].Count >= 4)
                        {
                            VideoDuration = InfoOut[ID][3];
                        }
                    }
                }

                // A line containing "extraction failed:" makes the last three lines the title,
                // thumbnail and duration, in that order. Fewer than three lines throw inside the
                // try and keep the earlier values.
                for (int i = 0; i < InfoOut[ID].Count; i++)
                {
                    if (InfoOut[ID][i].Contains("extraction failed:"))
                    {

                        try
                        {
                            VideoDuration = InfoOut[ID][InfoOut[ID].Count - 1];
                            ThumbnailUrl = InfoOut[ID][InfoOut[ID].Count - 2];
                            VideoName = InfoOut[ID][InfoOut[ID].Count - 3];
                            if (ThumbnailUrl.Contains(".webp"))
                            {
                                if (ThumbnailUrl.Contains("vi_webp"))
                                {
                                    ThumbnailUrl = ThumbnailUrl.Replace(".webp", ".jpg").Replace("vi_webp", "vi");
                                }
                                else
                                {
                                    ThumbnailUrl = ThumbnailUrl.Replace(".webp", ".jpg");
                                }
                            }
                        }
                        catch(Exception err) { }
                        break;
                    }
                }

                // Result order is URL, title, duration and then thumbnail. For example, [URL,
                // title, thumb.jpg, 03:21] gives [URL, title, 03:21, thumb.jpg]. With only three
                // lines the duration is skipped.
                Infodata[ID].Add(VideoName);
                if (InfoOut[ID].Count >= 4)
                {
                    Infodata[ID].Add(VideoDuration);
                }

                if (InfoOut[ID].Count >= 3)
                {
                    Infodata[ID].Add(ThumbnailUrl);
                }
            }
            Error = false;
            YouTubeInfoEnd(this, new ListEventArgs(ID));
        }

        /// <summary>
        /// Carries the process ID of the query in Data.
        /// </summary>
        public class ListEventArgs : EventArgs
        {
            int i;
            public int Data
            {
                get { return i; }
                set { i = value; }
            }

            public ListEventArgs(int data)
            {
                this.Data = data;
            }
        }
        #endregion

        #region Döntögetők
        private void decoder_DownloadCompleted(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Any exception inside Information ends the query silently, and if it happens before the
        /// event, no YouTubeInfoEnd follows.
        /// </summary>
        private void youTubeInfo_Exited(object sender, EventArgs e)
        {
            try
            {
                Information(((Process)sender).Id);
            }
            catch (Exception err)
            {
            }
        }

        /// <summary>
        /// Playlist lines are already in AvailableListInfo, so exit only signals completion with
        /// the process ID.
        /// </summary>
        private void youTubeInfoList_Exited(object sender, EventArgs e)
        {
            try
            {
                YouTubeInfoEnd(this, new ListEventArgs(((Process)sender).Id));
            }
            catch (Exception err)
            {
            }
        }

        public event EventHandler VideoResData;
        void OnVideoResData(int ID)
        {
            EventHandler handler = VideoResData;
            if (null != handler) handler(ID, EventArgs.Empty);
        }

        /// <summary>
        /// Copies every non-null line after the first "[info]" line, except other "[info]" lines,
        /// into AvailableFormats. It then raises VideoResData once. For example, lines [a, "[info]
        /// header", b, null, c] add b and c. Without an [info] line, no event is raised.
        /// </summary>
        private void youTubeResInfo_Exited(object sender, EventArgs e)
        {
            // Stays 0, which becomes the event's sender, if reading the process ID fails.
            int num = 0;
            try
            {
                num = ((Process)sender).Id;
            }
            catch (Exception err)
            {
            }

            for (int i = 0; i < AvailableFormatList.Count; i++)
            {
                try
                {
                    if (AvailableFormatList[i] != null)
                    {
                        if (AvailableFormatList[i].Contains("[info]"))
                        {
                            // AvailableFormatList is emptied when each query starts; AvailableFormats
                            // is cleared by the callers before they ask.
                            for (int j = i; j < AvailableFormatList.Count; j++)
                            {
                                if (i < j)
                                {
                                    if (AvailableFormatList[j] != null)
                                    {
                                        if (!AvailableFormatList[j].Contains("[info]"))
                                        {
                                            AvailableFormats.Add(AvailableFormatList[j]);
                                        }
                                    }
                                }
                            }
                            OnVideoResData(num);
                            return;
                        }
                    }
                }
                catch (Exception err)
                {
                }
            }
        }
        #endregion

        #region Formatok Enum
        /// <summary>
        /// String constants for AudioFormat; they are inserted verbatim after --audio-format.
        /// </summary>
        public sealed class AudioFormats
        {
            public static readonly string MP3 = "mp3";
            public static readonly string M4A = "m4a";
            public static readonly string FLAC = "flac";
            public static readonly string VORBIS = "vorbis";
            public static readonly string AAC = "aac";
        }

        /// <summary>
        /// Values for VideoFormat. BEST, MP4, AVI and MKV are special-cased in YoutubeDownload, and
        /// the rest go through the -f path.
        /// </summary>
        public sealed class VideoFormats
        {
            public static readonly string MP4 = "mp4";
            public static readonly string FLV = "flv";
            public static readonly string OGG = "ogg";
            public static readonly string WEBM = "webm";
            public static readonly string MKV = "mkv";
            public static readonly string AVI = "avi";
            public static readonly string BEST = "best";
        }
        #endregion

        #region Letöltő A-Z

        /// <summary>
        /// YouTube letöltés szüneteltetése
        /// </summary>
        /// <param name="IsPaused"></param>
        public static void PauseAllDownloads(bool IsPaused)
        {
            // Matches by process name across the whole machine, so info queries and downloader
            // processes started elsewhere are also affected. Each match's ID goes to
            // ViennaConv.SuspendExitProcess.SuspendProcess when IsPaused is true, otherwise to
            // ResumeProcess.
            Process[] processes = Process.GetProcesses();
            foreach (Process p in processes)
            {
                if (p.ProcessName == "youtube-dl" || p.ProcessName == "yt-dlp")
                {
                    if (IsPaused)
                    {
                        ViennaConv.SuspendExitProcess.SuspendProcess(p.Id);
                    }
                    else
                    {
                        ViennaConv.SuspendExitProcess.ResumeProcess(p.Id);
                    }
                }
            }
        }
        #endregion
    }
}
