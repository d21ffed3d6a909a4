/*
 * Turns video files into a DVD by running external command-line tools one after another. ffmpeg
 * re-encodes each input into a DVD-target MPEG file, and dvdauthor builds a title set from those
 * files and then writes the table of contents. The result is then burned with growisofs or packed
 * into an ISO with mkisofs. Each stage starts asynchronously, and the Exited handler of one stage
 * starts the next, so DVDCreating must run on the same instance only after the encodes finish.
 * Settings and progress are passed through static fields, per-process-id dictionaries, and events
 * whose sender is the boxed process id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.IO;
using System.Diagnostics;
using System.Text.RegularExpressions;
using ViennaConv;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Management;

namespace ViennaConv
{
    /// <summary>
    /// Instance fields (the ffprobe buffer, the last ffmpeg line, the cut fragments and the DVD
    /// output path) belong to one job chain, while settings and progress tables are static and
    /// shared by all instances.
    /// </summary>
    public class DVDCreate
    {

        //Values
        private string VobEncodeMSG = "";

        //Define
        public static string Progress;

        //Temp
        public static string temp = System.IO.Path.GetTempPath();
        string docs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        /// <summary>
        /// Wraps paths in the tool arguments in double quotes so that paths containing spaces stay
        /// one argument.
        /// </summary>
        string quote = "\"";
        public static string windir = Environment.GetEnvironmentVariable("WINDIR");
        public static string programfiles = Environment.GetEnvironmentVariable("PROGRAMFILES");
        public static string allusers = Environment.GetEnvironmentVariable("USERPROFILE");
        public static string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        public static string system = Environment.GetFolderPath(Environment.SpecialFolder.System);

        /// <summary>
        /// Folder of the running assembly; the tool paths below are built from it, so the tools
        /// must sit beside the executable.
        /// </summary>
        private static string RootPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

        //Variables
        public static string dvdLength;
        /// <summary>
        /// Set by FFInfo to the current output size with three decimals, e.g. "2.000 MB".
        /// </summary>
        public static string DvdFileSize;
        /// <summary>
        /// Used as "-target &lt;value&gt;-dvd" for ffmpeg and "--video=&lt;value&gt;" for
        /// dvdauthor; DVDEncoding fills in "pal" when it is empty.
        /// </summary>
        public static string DvdStandard;
        public static string DvdDrive;
        public static string DvdISOPath;
        /// <summary>
        /// Rewritten into the ffmpeg flag "-b:v &lt;value&gt; " on first use; later calls see the
        /// prefix and leave it alone.
        /// </summary>
        public static string VideoBitrate;
        public static string AudioCH;
        /// <summary>
        /// Rewritten into "-aspect &lt;value&gt; " like VideoBitrate, or set to "-aspect 16:9 "
        /// when empty.
        /// </summary>
        public static string AspectRatio;

        //COLLECTION

        //DVDPROCESSOUT
        List<string> DVDProcessOut = new List<string>();

        public static Dictionary<int, string> DVDConvertMSG = new Dictionary<int, string>();
        /// <summary>
        /// Projected final size per encode, e.g. "06.7 MB", from the current size divided by the
        /// fraction done.
        /// </summary>
        public static Dictionary<int, string> DVDFilesize = new Dictionary<int, string>();
        /// <summary>
        /// Whole-number percent per encode, stored as a double.
        /// </summary>
        public static Dictionary<int, double> DVDProgress = new Dictionary<int, double>();
        public static Dictionary<int, bool> DVDIsNoData = new Dictionary<int, bool>();
        public static Dictionary<int, bool> DownloadEnd = new Dictionary<int, bool>();
        /// <summary>
        /// Expected duration in seconds per encode; FFInfo divides the current position by it.
        /// </summary>
        public static Dictionary<int, double> DVDProgressMax = new Dictionary<int, double>();
        /// <summary>
        /// Percent text per encode, such as "30%".
        /// </summary>
        public static Dictionary<int, string> DVDPercent = new Dictionary<int, string>();
        /// <summary>
        /// True from the start of an encode; the catch in DVDEncoding sets it to false.
        /// </summary>
        public static Dictionary<int, bool> DVDConverting = new Dictionary<int, bool>();

        /// <summary>
        /// dvdauthor is expected in a DVDAuthor subfolder, while mkisofs and growisofs sit directly
        /// in the assembly folder.
        /// </summary>
        public static string DVDAuthorPath = RootPath + "\\DVDAuthor\\dvdauthor.exe";
        public static string mkisoPath = RootPath + "\\mkisofs.exe";
        public static string growisoPath = RootPath + "\\growisofs.exe";

        //Values
        bool EnableCut = false;
        /// <summary>
        /// Static, so it holds the id of the ffmpeg started most recently by any instance.
        /// </summary>
        public static int ConvertID;
        /// <summary>
        /// ffmpeg fragments "-ss &lt;start&gt; " and "-t &lt;seconds&gt; ", left empty when there
        /// is no cut.
        /// </summary>
        string StartVideos = "";
        string EndVideos = "";

        //Event
        public event EventHandler ConvertingData;
        /// <summary>
        /// The handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot null it. The sender is the boxed int process id, not an object of this
        /// class.
        /// </summary>
        private void ConvertingDataTransfer(int ID)
        {
            EventHandler handler = ConvertingData;
            if (null != handler)
                handler(ID, EventArgs.Empty);
        }
        //END

        public event EventHandler ConvertingEnd;
        /// <summary>
        /// Raised when ffmpeg exits, or from the catch in DVDEncoding with ConvertID, which is 0 if
        /// ffmpeg never started.
        /// </summary>
        private void ConvertingEnding(int ID)
        {
            EventHandler handler = ConvertingEnd;
            if (null != handler)
                handler(ID, EventArgs.Empty);
        }
        //END

        public static bool BurnDVD = false;
        /// <summary>
        /// Passed to growisofs as -speed=.
        /// </summary>
        public static int WriteSpeed = 4;

        //Event
        public event EventHandler DVDEncodeData;
        private void DVDEncodeDatas(int ID)
        {
            EventHandler handler = DVDEncodeData;
            if (null != handler)
                handler(ID, EventArgs.Empty);
        }
        //END

        //Event
        public event EventHandler DVDBurnData;
        /// <summary>
        /// Raised once for each non-empty output line of growisofs or mkisofs.
        /// </summary>
        private void DVDBurningData(int ID)
        {
            EventHandler handler = DVDBurnData;
            if (null != handler)
                handler(ID, EventArgs.Empty);
        }
        //END

        //Event
        public event EventHandler BurningEnd;
        /// <summary>
        /// Raised when growisofs or mkisofs exits, so subscribers read BurnDVD to know which one
        /// ran.
        /// </summary>
        private void BurningEnding(int ID)
        {
            EventHandler handler = BurningEnd;
            if (null != handler)
                handler(ID, EventArgs.Empty);
        }
        //END

        //Event
        public event EventHandler DVDEncodeEnd;
        /// <summary>
        /// Raised when the second dvdauthor pass exits, just before the burn or ISO stage starts.
        /// </summary>
        private void DVDEncodeEnding(int ID)
        {
            EventHandler handler = DVDEncodeEnd;
            if (null != handler)
                handler(ID, EventArgs.Empty);
        }
        //END

          static void TempFolderCreate()
        {
           //Temp
            if (!System.IO.Directory.Exists(temp + "\\rensalix"))
            {
                // FFInfo parses progress only while this root folder exists, so it must be in
                // place before an encode.
                System.IO.Directory.CreateDirectory(temp + "\\rensalix");
            }

            if (!System.IO.Directory.Exists(temp + "\\rensalix\\DVD"))
            {
                System.IO.Directory.CreateDirectory(temp + "\\rensalix\\DVD");
            }

            if (!System.IO.Directory.Exists(temp + "\\rensalix\\DVD\\dvds"))
            {
                System.IO.Directory.CreateDirectory(temp + "\\rensalix\\DVD\\dvds");
            }
        }

          static void TempDVDFolderClear()
        {
            //Temp Clear
            if (System.IO.Directory.Exists(temp + "\\rensalix\\DVD\\dvds"))
            {
                // Deletes the dvds folder with all its contents; TempFolderCreate rebuilds it on
                // the next job.
                System.IO.Directory.Delete(temp + "\\rensalix\\DVD\\dvds",true);
            }
        }

        /// <summary>
        /// Starts one ffmpeg encode of inputFile to DVDVOBOutput and returns without waiting.
        /// Lenght is "hh:mm:ss.fff" or "mm:ss.fff"; when it is empty, null or "N/A", ffprobe is run
        /// synchronously to read the duration. StartCut and EndCut are TimeSpan strings and apply
        /// only when both are given. The expected seconds become the progress divisor for this
        /// process id.
        /// </summary>
        public void DVDEncoding(string inputFile, string DVDVOBOutput,string Lenght,string StartCut,string EndCut)
        {
            //Temp Folder Create
            TempFolderCreate();

            //PAL or NTSC
            if (DvdStandard == null || DvdStandard == "")
            {
                // Appending to null or "" yields "pal", so ffmpeg gets "-target pal-dvd".
                DvdStandard += "pal";
            }

            //Bitrare
            if (VideoBitrate != null && VideoBitrate != "")
            {
                if (!VideoBitrate.StartsWith("-b:v"))
                {
                    // Example: "6000k" becomes "-b:v 6000k "; the trailing space keeps it apart
                    // from the quoted output path.
                    VideoBitrate = "-b:v " + VideoBitrate + " ";
                }
            }

            //Aspect Ratio
            if (AspectRatio != null && AspectRatio != "")
            {
                if (!AspectRatio.StartsWith("-aspect"))
                {
                    AspectRatio = "-aspect " + AspectRatio + " ";
                }
            }
            else
            {
                AspectRatio = "-aspect 16:9 ";
            }

            // Expected seconds of output; it stays 0 when no length can be read.
            double LenghtSecCount = 0;
            string LenghtTrim;

            int EndCutSec = 0;
            int StartCutSec = 0;
            int SelectedLenghtSec = 0;
            int CalcCutSec = 0;

            Boolean EnableProcess = false;
            // Until this job's process starts, ConvertID is 0, so a failure is not flagged on an
            // earlier job.
            ConvertID = 0;

            // The cut is set for each job, only when both cut points are given.
            this.EnableCut = StartCut != "" && EndCut != "";

            try
            {
                string InputFilePath = inputFile;

                if (EnableCut == true)
                {
                    TimeSpan StartCutFull = new TimeSpan();

                    TimeSpan EndCutFull = new TimeSpan();

                    if (StartCut != "" && EndCut != "")
                    {
                        StartCutFull = TimeSpan.Parse(StartCut);
                        // Only hours, minutes and seconds are counted, and days or fractions are
                        // dropped. Example: "00:01:30" gives 90.
                        StartCutSec = (StartCutFull.Hours * 3600) + (StartCutFull.Minutes * 60) + (StartCutFull.Seconds);

                        EndCutFull = TimeSpan.Parse(EndCut);
                        EndCutSec = (EndCutFull.Hours * 3600) + (EndCutFull.Minutes * 60) + (EndCutFull.Seconds);

                        // ffmpeg's -t wants a duration, so the end point becomes one. Example:
                        // start 00:01:30 and end 00:05:00 give 300 - 90 = 210 seconds.
                        SelectedLenghtSec = EndCutSec - StartCutSec;
                        CalcCutSec = SelectedLenghtSec;
                    }

                    if (EndCut == "")
                    {
                        TimeSpan StopCutFull = new TimeSpan();

                        StopCutFull = TimeSpan.Parse(EndCut);
                        EndCutSec = (StopCutFull.Hours * 3600) + (StopCutFull.Minutes * 60) + (StopCutFull.Seconds);

                        SelectedLenghtSec = EndCutSec - StartCutSec;
                        CalcCutSec = SelectedLenghtSec;
                    }
                    else if (StartCut == "")
                    {
                        SelectedLenghtSec = EndCutSec;
                        CalcCutSec = SelectedLenghtSec;
                    }
                }


                if (Lenght != "N/A" && Lenght != "" && Lenght != null)
                {
                    // The unescaped dot matches any character, so the last four characters go when
                    // they end in three digits: "01:02:03.456" becomes "01:02:03".
                    string Mask1 = @".\d{3}$";
                    string Trim = Regex.Replace(Lenght, Mask1, "");
                    LenghtTrim = Trim;


                    // Splits on runs of whitespace, commas or colons, so "01:02:03" gives three
                    // parts.
                    string[] Tracks = System.Text.RegularExpressions.Regex.Split(Trim, @"[\s,:]+");

                    if (Trim != "N/A")
                    {
                        int Hour = 0;
                        int Min = 0;
                        int Sec = 0;

                        // Three parts are h:m:s and anything else is m:s. Example: "05:30" gives
                        // 5*60 + 30 = 330 seconds.
                        if (Tracks.Length == 3)
                        {
                            Hour = int.Parse(Tracks[0]);
                            Min = int.Parse(Tracks[1]);
                            Sec = int.Parse(Tracks[2]);
                        }
                        else
                        {
                            Min = int.Parse(Tracks[0]);
                            Sec = int.Parse(Tracks[1]);
                        }
                        int FullSec = Hour * 3600 + 60 * Min + Sec;

                        // Without an end cut the whole length is the progress target; with one,
                        // the cut length computed above is used.
                        if (EndCut == "")
                        {
                            LenghtSecCount = FullSec;
                            FFMPEG.RT.TargetValue = FullSec;
                        }
                        else
                        {
                            LenghtSecCount = CalcCutSec;
                            FFMPEG.RT.TargetValue = CalcCutSec;
                        }

                        EnableProcess = true;
                    }
                    else
                    {
                        EnableProcess = false;
                    }
                }
                else
                {
                    // ffprobe runs to completion here; WaitForExit without a timeout also waits
                    // for the redirected streams to end, so DVDProcessOut is complete before the
                    // scan.
                    Process processLenght = new Process();
                    processLenght.StartInfo.FileName = FFMPEG.ffprobePath;
                    processLenght.StartInfo.WorkingDirectory = Path.GetDirectoryName(FFMPEG.ffprobePath);
                    processLenght.StartInfo.Arguments = "-show_streams -i " + quote + InputFilePath + quote;
                    processLenght.StartInfo.CreateNoWindow = true;
                    processLenght.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    processLenght.StartInfo.UseShellExecute = false;
                    processLenght.EnableRaisingEvents = true;
                    processLenght.StartInfo.RedirectStandardOutput = true;
                    processLenght.StartInfo.RedirectStandardError = true;
                    processLenght.OutputDataReceived += new DataReceivedEventHandler(ffprobe_DataReceived);
                    processLenght.ErrorDataReceived += new DataReceivedEventHandler(ffprobe_DataReceived);
                    processLenght.Start();
                    processLenght.BeginOutputReadLine();
                    processLenght.BeginErrorReadLine();
                    processLenght.WaitForExit();

                    foreach (string s in DVDProcessOut)
                    {
                        if (s != null && s.Contains("Duration:"))
                        {

                            // Example: "Duration: 00:12:34.56, start: ..." matches ":
                            // 00:12:34.56"; the trim drops ": ", and the mask drops ".56", leaving
                            // "00:12:34", which is 754 seconds.
                            string pattern = ": ([^,]*)";
                            Regex regx = new Regex(pattern, RegexOptions.IgnoreCase);
                            Match match = regx.Match(s);
                            string input = match.ToString();
                            string trimmed = input.TrimStart(new char[] { ':', ' ' });
                            string Mask1 = @".\d{2}$";
                            string Trim = Regex.Replace(trimmed, Mask1, "");
                            LenghtTrim = Trim;


                            string[] Tracks = System.Text.RegularExpressions.Regex.Split(Trim, @"[\s,:]+");

                            // A "Duration: N/A" line leaves the text unchanged, so LenghtSecCount
                            // stays 0.
                            if (Trim != "N/A")
                            {

                                int Hour = int.Parse(Tracks[0]);
                                int Min = int.Parse(Tracks[1]);
                                int Sec = int.Parse(Tracks[2]);
                                int FullSec = Hour * 3600 + 60 * Min + Sec;

                                if (EndCut == "")
                                {
                                    LenghtSecCount = FullSec;
                                    FFMPEG.RT.TargetValue = FullSec;
                                }
                                else
                                {
                                    LenghtSecCount = CalcCutSec;
                                    FFMPEG.RT.TargetValue = CalcCutSec;
                                }

                                EnableProcess = true;
                            }
                            else
                            {
                                EnableProcess = false;
                            }
                            // Only the first Duration line is used.
                            break;
                        }
                    }
                    DVDProcessOut.Clear();
                }

                //Set Cut Variables
                StartVideos = EndVideos = "";
                if (StartCut != "")
                {
                    StartVideos = "-ss " + StartCut + " ";
                }
                if (EndCut != "")
                {
                    // With the example above this gives "-t 210 ".
                    EndVideos = "-t " + CalcCutSec + " ";
                }



                //Convert


                Process processVideoDVD = new Process();
                processVideoDVD.StartInfo.FileName = FFMPEG.ffmpegPath;
                processVideoDVD.StartInfo.WorkingDirectory = Path.GetDirectoryName(FFMPEG.ffmpegPath);
                // -ss before -i makes ffmpeg seek in the input, and -t after it limits the output
                // length; -y overwrites an existing output. Example: -y -ss 00:01:30 -i "in.mp4"
                // -t 210 -target pal-dvd -aspect 16:9 -b:v 6000k "out.vob".
                processVideoDVD.StartInfo.Arguments = "-y " + StartVideos + "-i \"" + inputFile + "\"  " + EndVideos + "-target " + DvdStandard + "-dvd " + AspectRatio + VideoBitrate + "\"" + DVDVOBOutput + "\"";
                if (HideCMD == true)
                {
                    processVideoDVD.StartInfo.CreateNoWindow = true;
                    processVideoDVD.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }
                processVideoDVD.StartInfo.UseShellExecute = false;
                // Required for the Exited event to fire.
                processVideoDVD.EnableRaisingEvents = true;
                processVideoDVD.StartInfo.RedirectStandardOutput = true;
                processVideoDVD.StartInfo.RedirectStandardError = true;
                processVideoDVD.OutputDataReceived += new DataReceivedEventHandler(vob_DataReceived);
                processVideoDVD.ErrorDataReceived += new DataReceivedEventHandler(vob_DataReceived);
                processVideoDVD.Exited += new EventHandler(VideoVob_Exited);
                processVideoDVD.Start();
                // Set right after the start, so the catch below reports this process and not 0.
                ConvertID = processVideoDVD.Id;
                Thread.Sleep(60);
                // Every per-run dictionary is keyed by the ffmpeg process id. Add throws if that
                // id is already present, and the catch below then reports the job as ended.
                DVDProgress.Add(processVideoDVD.Id, 0);
                DVDPercent.Add(processVideoDVD.Id, "");
                DVDConverting.Add(processVideoDVD.Id, true);
                DVDFilesize.Add(processVideoDVD.Id, "");
                // Uses the indexer rather than Add, so an existing value for this id is
                // overwritten instead of throwing.
                DVDProgressMax[processVideoDVD.Id] = LenghtSecCount;
                // Reading starts only after the entries exist, because FFInfo indexes
                // DVDProgressMax and the other tables by this id.
                processVideoDVD.BeginOutputReadLine();
                processVideoDVD.BeginErrorReadLine();
            }
            catch
            {
                // Parse errors from the cut times or the length, or an ffmpeg that cannot start, end
                // up here. The job is marked as no longer converting and its end is reported.
                DVDConverting[ConvertID] = false;
                ConvertingEnding(ConvertID);
            }
        }

        /// <summary>
        /// Stores every line from both streams, including the null that marks the end of a stream;
        /// the Duration scan skips nulls.
        /// </summary>
        public void ffprobe_DataReceived(object sender, DataReceivedEventArgs e)
        {
            string data = e.Data;
            DVDProcessOut.Add(data);
        }

        /// <summary>
        /// Runs for both stdout and stderr of ffmpeg, keyed by the process id of the sender.
        /// </summary>
        public void vob_DataReceived(object sender, DataReceivedEventArgs e)
        {
            string data = e.Data;
            Process p = (Process)sender;
            if (!String.IsNullOrEmpty(data))
            {
                // The event is raised before FFInfo runs, so handlers read the values left by the
                // previous line.
                ConvertingDataTransfer(p.Id);
                VobEncodeMSG = data;
                FFInfo(p.Id);
            }
        }

        /// <summary>
        /// Reports the end of the encode by process id, whatever the exit code.
        /// </summary>
        private void VideoVob_Exited(object sender, EventArgs e)
        {
            Process p = (Process)sender;
            ConvertingEnding(p.Id);
        }

        /// <summary>
        /// Turns one ffmpeg status line into size, percent and estimate. Example: "size=    2048kB
        /// time=00:00:36.00" with an expected 120 seconds gives 36 s, 2.000 MB, 30 percent and an
        /// estimate of 2/30*100, shown as "06.7 MB".
        /// </summary>
        private void FFInfo(int ID)
        {
            if (System.IO.Directory.Exists(temp + "\\rensalix"))
            {
                string input = "";
                if (VobEncodeMSG != "")
                {
                    input = VobEncodeMSG;
                    if (input.Contains("time="))
                    {
                        // Takes the first hh:mm:ss in the line, which follows "time=" in ffmpeg's
                        // status line.
                        string hourpattern = @"\d{2}:\d{2}:\d{2}";
                        Regex hourregx = new Regex(hourpattern, RegexOptions.IgnoreCase);
                        Match hourmatch = hourregx.Match(input);
                        string hourinput = hourmatch.ToString();
                        // A "time=N/A" line (ffmpeg 6.1 and later, before the first packet) has no
                        // position, and nothing is read from it.
                        if (hourinput == "") return;
                        dvdLength = hourinput;

                        // Only sizes of up to eight digits followed by "KiB" (ffmpeg 6.1 and later) or
                        // "kB" are matched.
                        string filesizepattern = @"\d{1,8}(?=KiB|kB)";
                        Regex filesizeregx = new Regex(filesizepattern, RegexOptions.IgnoreCase);
                        Match filesizematch = filesizeregx.Match(input);
                        string filesize = filesizematch.ToString();

                        // Drops any leftover spaces, commas, k or B so that only the digits are
                        // parsed.
                        string[] filesizeTracks = System.Text.RegularExpressions.Regex.Split(filesize, @"[\s,kB]+");

                        // kB to MB is a division by 1024. Example: 2048kB gives 2.000 MB. A line
                        // without a size ("size=N/A") reads as 0.
                        double FileMB = filesize == "" ? 0 : double.Parse(filesizeTracks[0]) / 1024;
                        DvdFileSize = string.Format("{0:0.000}", FileMB) + " MB";

                        hourinput = hourinput.TrimStart(':', ' ');


                        // The regex above guarantees exactly three parts here.
                        string[] Tracks = System.Text.RegularExpressions.Regex.Split(hourinput, @"[\s,:]+");

                        int Hour = int.Parse(Tracks[0]);
                        int Min = int.Parse(Tracks[1]);
                        int Sec = int.Parse(Tracks[2]);
                        int FullSec = Hour * 3600 + 60 * Min + Sec;

                        // FullSec is converted to double by the division, so the fraction is kept:
                        // 36/120*100 = 30.
                        double Percents = FullSec / DVDProgressMax[ID] * 100;
                        double EstimatedMB = FileMB / Percents * 100;
                        DVDFilesize[ID] = string.Format("{0:00.0}", EstimatedMB) + " MB";

                        // The cast truncates, so 37.9 percent shows as 37%.
                        int Percent = (int)(Percents);
                        DVDPercent[ID] = Percent.ToString() + "%";
                        DVDProgress[ID] = Percent;
                        FFMPEG.RT.Mark(FullSec);
                    }
                }
            }
        }
        //DVD Create
        public static Boolean HideCMD = true;
        /// <summary>
        /// Output folder remembered by DVDCreating for the second dvdauthor pass and for the burn
        /// or ISO stage.
        /// </summary>
        private string DVDLastPath = "";
        /// <summary>
        /// Latest non-empty line from either dvdauthor pass.
        /// </summary>
        public static string DVDAuthorMessage = "";
        /// <summary>
        /// Latest non-empty line from growisofs or mkisofs.
        /// </summary>
        public static string DVDBurningMessage = "";
        /// <summary>
        /// Percent text cut from a "% done," line, including the percent sign.
        /// </summary>
        public static string DvdISOPercent = "";
        /// <summary>
        /// Text inside the parentheses of the "extents written (" line.
        /// </summary>
        public static string DvdISOEndSize = "";

        /// <summary>
        /// Starts dvdauthor to build one title from the listed files into the DVDOutput folder and
        /// returns without waiting. Its exit starts the table-of-contents pass, whose exit starts
        /// the burn or the ISO, so BurnDVD, DvdDrive and DvdISOPath must be set before that chain
        /// reaches them.
        /// </summary>
        public void DVDCreating(string[] inputFile, string DVDOutput)
        {
            TempFolderCreate();

            string TargetStandard = "";
            DVDLastPath = DVDOutput;

            //PAL or NTSC
            if (DvdStandard != null && DvdStandard != "")
            {
                // Left out when no standard is set; after DVDEncoding has run it holds at least
                // "pal".
                TargetStandard = "--video=" + DvdStandard;
            }

            string VOBFiles = "";

            for (int i = 0; i < inputFile.Length; i++)
            {
                // Each file gets its own -f flag, in array order, which sets the order of the
                // files in the title.
                VOBFiles = VOBFiles + " -f " + quote + inputFile[i] + quote;
            }

            //Convert
            Process processDVDEncode = new Process();
            //
            processDVDEncode.StartInfo.FileName = DVDAuthorPath;
            processDVDEncode.StartInfo.WorkingDirectory = Path.GetDirectoryName(DVDAuthorPath);
            // Example: -t -o "C:\out" --video=pal -f "a.vob" -f "b.vob".
            processDVDEncode.StartInfo.Arguments = "-t -o \"" + DVDOutput + "\" " + TargetStandard + VOBFiles;
            if (HideCMD == true)
            {
                processDVDEncode.StartInfo.CreateNoWindow = true;
                processDVDEncode.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }
            processDVDEncode.Exited += new EventHandler(VideoEncode_Exited);
            processDVDEncode.StartInfo.UseShellExecute = false;
            processDVDEncode.EnableRaisingEvents = true;
            processDVDEncode.StartInfo.RedirectStandardOutput = true;
            processDVDEncode.StartInfo.RedirectStandardError = true;
            processDVDEncode.OutputDataReceived += new DataReceivedEventHandler(dvdencode_DataReceived);
            processDVDEncode.ErrorDataReceived += new DataReceivedEventHandler(dvdencode_DataReceived);
            
            processDVDEncode.Start();
            processDVDEncode.BeginOutputReadLine();
            processDVDEncode.BeginErrorReadLine();
        }

        /// <summary>
        /// Only the latest non-empty line is kept; earlier ones are overwritten.
        /// </summary>
        public void dvdencode_DataReceived(object sender, DataReceivedEventArgs e)
        {
            string data = e.Data;
            Process p = (Process)sender;
            if (!String.IsNullOrEmpty(data))
            {
                DVDAuthorMessage = data;
            }
        }

        private void VideoEncode_Exited(object sender, EventArgs e)
        {
            // Starts the second pass on the same folder; DVDLastPath is an instance field, so this
            // must be the instance that ran DVDCreating.
            Thread.Sleep(60);
            FixingDVD(DVDLastPath);
        }

        private void FixingDVD(string DVDFiles)
        {
            //Fixing DVD
            try
            {
                // If dvdauthor cannot start, the exception is dropped and no later stage or end
                // event follows.
                Process DVDFix = new Process();
                //
                DVDFix.StartInfo.FileName = DVDAuthorPath;
                DVDFix.StartInfo.WorkingDirectory = Path.GetDirectoryName(DVDAuthorPath);
                // dvdauthor's -T writes the table of contents for the titles written into the
                // folder by the first pass.
                DVDFix.StartInfo.Arguments = "-T -o \"" + DVDFiles + "\"";
                if (HideCMD == true)
                {
                    DVDFix.StartInfo.CreateNoWindow = true;
                    DVDFix.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }
                DVDFix.Exited += new EventHandler(DVDFixing_Exited);
                DVDFix.StartInfo.UseShellExecute = false;
                DVDFix.EnableRaisingEvents = true;
                DVDFix.StartInfo.RedirectStandardOutput = true;
                DVDFix.StartInfo.RedirectStandardError = true;
                DVDFix.OutputDataReceived += new DataReceivedEventHandler(dvdencode_DataReceived);
                DVDFix.ErrorDataReceived += new DataReceivedEventHandler(dvdencode_DataReceived);
                DVDFix.Start();
                DVDFix.BeginOutputReadLine();
                DVDFix.BeginErrorReadLine();

            }
            catch (Exception)
            {
            }

        }
        /// <summary>
        /// DVDEncodeEnd is raised first, and then BurnDVD chooses between burning to DvdDrive and
        /// writing an ISO to DvdISOPath.
        /// </summary>
        private void DVDFixing_Exited(object sender, EventArgs e)
        {
            Process p = (Process)sender;
            DVDEncodeEnding(p.Id);

            //Burning DVD
            if (BurnDVD == true)
            {
                if (DVDLastPath != "")
                {
                    BurningDVD(DVDLastPath, DvdDrive);
                }
            }
            else
            {
                if (DVDLastPath != "")
                {
                    ISOCreate(DVDLastPath, DvdISOPath);
                }
            }

        }
        /// <summary>
        /// Public, so it can also burn an existing DVD folder directly. -Z writes a new session to
        /// the given device, and -dvd-compat asks growisofs for the most compatible disc layout.
        /// Example: "C:\out" -dvd-compat -speed=4 -Z E:.
        /// </summary>
        public void BurningDVD(string DVDFiles, string DVDDrive)
        {
            try
            {
                Process DVDBurning = new Process();
                DVDBurning.StartInfo.FileName = growisoPath;
                DVDBurning.StartInfo.WorkingDirectory = Path.GetDirectoryName(growisoPath);
                DVDBurning.StartInfo.Arguments = "\"" + DVDFiles + "\" -dvd-compat -speed=" + WriteSpeed + " -Z " + DVDDrive;
                if (HideCMD == true)
                {
                    DVDBurning.StartInfo.CreateNoWindow = true;
                    DVDBurning.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }
                DVDBurning.Exited += new EventHandler(Burn_Exited);
                DVDBurning.StartInfo.UseShellExecute = false;
                DVDBurning.EnableRaisingEvents = true;
                DVDBurning.StartInfo.RedirectStandardOutput = true;
                DVDBurning.StartInfo.RedirectStandardError = true;
                DVDBurning.OutputDataReceived += new DataReceivedEventHandler(dvdBurning_DataReceived);
                DVDBurning.ErrorDataReceived += new DataReceivedEventHandler(dvdBurning_DataReceived);
                DVDBurning.Start();
                DVDBurning.BeginOutputReadLine();
                DVDBurning.BeginErrorReadLine();

            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Same event as ISO_Exited, with the growisofs process id as sender.
        /// </summary>
        private void Burn_Exited(object sender, EventArgs e)
        {
            Process p = (Process)sender;
            BurningEnding(p.Id);
        }

        /// <summary>
        /// Example arguments: -dvd-video -o "C:\disc.iso" "C:\out". -dvd-video makes mkisofs lay
        /// out the VIDEO_TS files the way DVD players expect.
        /// </summary>
        private void ISOCreate(string DVDFiles, string ISOOutput)
        {

            try
            {

                Process CreateISO = new Process();
                CreateISO.StartInfo.FileName = mkisoPath;
                CreateISO.StartInfo.WorkingDirectory = Path.GetDirectoryName(mkisoPath);
                CreateISO.StartInfo.Arguments = "-dvd-video -o \"" + ISOOutput + "\" " + quote + DVDFiles + quote;
                if (HideCMD == true)
                {
                    CreateISO.StartInfo.CreateNoWindow = true;
                    CreateISO.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }
                CreateISO.EnableRaisingEvents = true;
                CreateISO.Exited += new EventHandler(ISO_Exited);
                CreateISO.StartInfo.UseShellExecute = false;
                CreateISO.StartInfo.RedirectStandardOutput = true;
                CreateISO.StartInfo.RedirectStandardError = true;
                CreateISO.OutputDataReceived += new DataReceivedEventHandler(dvdBurning_DataReceived);
                CreateISO.ErrorDataReceived += new DataReceivedEventHandler(dvdBurning_DataReceived);
                CreateISO.Start();
                CreateISO.BeginOutputReadLine();
                CreateISO.BeginErrorReadLine();

            }
            catch (Exception)
            {
            }
        }

        private void ISO_Exited(object sender, EventArgs e)
        {
            Process p = (Process)sender;
            BurningEnding(p.Id);
        }

        /// <summary>
        /// Shared by growisofs and mkisofs, whose progress lines have the same form.
        /// </summary>
        public void dvdBurning_DataReceived(object sender, DataReceivedEventArgs e)
        {
            string data = e.Data;
            Process p = (Process)sender;
            if (!String.IsNullOrEmpty(data))
            {
                string input = data;

                if (input.Contains("% done,"))
                {
                    // The start is shifted by one while the length equals the index of "% done,".
                    // Example: " 45.67% done, estimate ..." has that index at 6, so Substring(1,
                    // 6) gives "45.67%".
                    DvdISOPercent = input.Substring(1, Math.Max(input.IndexOf("% done,"), 0));
                }
                if (input.Contains("extents written ("))
                {
                    try
                    {
                        // Example: "12345 extents written (24 MB)" gives "24 MB", the text up to
                        // the last closing parenthesis; a line where that comes earlier throws and
                        // the old value is kept.
                        int start = input.IndexOf("extents written (") + ("extents written (").Length;
                        int end = input.LastIndexOf(")");
                        string result = input.Substring(start, end - start);

                        DvdISOEndSize = result;
                    }
                    catch (Exception)
                    {
                    }
                }

                DVDBurningMessage = data;

                // Raised after the message is stored, so handlers see the current line.
                DVDBurningData(p.Id);

            }
        }

        public static void EjectDVD(string DVDDrive)
        {
            try
            {
                // The MCI CD audio device opens any optical drive by its letter, e.g. "E:".
                string drive = DVDDrive.TrimEnd('\\');
                // The alias "drive" names the device for the next two commands, and closing it
                // releases the device. MCI return codes are ignored, and a null DVDDrive throws
                // inside the try and is swallowed.
                mciSendString("open " + drive + " type CDAudio alias drive", null, 0, IntPtr.Zero);
                mciSendString("set drive door open", null, 0, IntPtr.Zero);
                mciSendString("close drive", null, 0, IntPtr.Zero);
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// CharSet.Auto binds to the Unicode mciSendStringW on current Windows.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("winmm.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
        private static extern int mciSendString(string command, System.Text.StringBuilder returnValue, int returnLength, IntPtr winHandle);
    }
}
