/*
 * Loads media details for a list of files one file at a time, then closes itself. Loading the
 * window starts a BackgroundWorker that runs GetInformation on Files[FileIndex]. GetInformation
 * reads the size, MediaInfo fields and a thumbnail into static fields. The completion handler
 * raises FileAddEnd so listeners can copy those statics, then moves FileIndex on and starts the
 * worker again. Files and FileCount must be set before the window loads.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using MediaInfoLib;
using ViennaConv;

namespace RensaLix
{
    /// <summary>
    /// Interaction logic for FilesAddWindow.xaml
    /// </summary>

    public partial class FilesAddWindow : Window
    {
        /// <summary>
        /// Only indexes below FileCount are read, though Files[0] is read even when FileCount is
        /// zero.
        /// </summary>
        public string[] Files;
        public int FileCount = 0;
        private readonly BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Only changed in the completion handler, between runs, so a running GetInformation never
        /// sees it move.
        /// </summary>
        private int FileIndex = 0;
        public FilesAddWindow()
        {
            InitializeComponent();
            worker.DoWork += worker_DoWork;
            worker.RunWorkerCompleted += worker_RunWorkerCompleted;
        }

        /// <summary>
        /// Runs off the UI thread, so an exception thrown by GetInformation reaches the completion
        /// handler as e.Error instead of crashing the window.
        /// </summary>
        void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            
                GetInformation(Files[FileIndex]);
          
        }

        void worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // Subscribers read the static fields here, before the next file's run overwrites them.
            // A file that could not be read is skipped: its fields would be partly the previous file's.
            if (e.Error == null)
                FileAddEvent();
            worker.Dispose();
            // With FileCount 3, indexes 0 and 1 each start another run; after index 2 the test 2 <
            // 2 fails and the window closes.
            if (FileIndex < FileCount-1)
            {
                FileIndex++;
                worker.RunWorkerAsync();
            }
            else
            {
                this.Close();
            }
        }
        /// <summary>
        /// Raised once for each file whose read finished without an exception.
        /// </summary>
        public event EventHandler FileAddEnd;
        void FileAddEvent()
        {
            EventHandler handler = FileAddEnd;
            if (null != handler) handler(this, EventArgs.Empty);
        }
        /// <summary>
        /// Reset to "N/A" by each GetInformation call.
        /// </summary>
        public static string OutFileSize = "N/A";
        #region Attributes
        /// <summary>
        /// These are static, so every instance shares them and each file's run overwrites the
        /// previous values.
        /// </summary>
        public static string outputName;
        public static string FilePath;
        public static string VidThumb;

        public static string FileSize;
        public static string FileSize2;
        public static string durationinfo;
        public static string VcodinfoL;
        public static string VResolutionL;
        public static string VBitrateL;
        public static string ACodinfoL;
        public static string ABitrateL;
        public static string AChannelL;
        public static string ModifyDate;
        public static string VidIcon;
        public static string AudIcon;
        public static string OutTime;
        public static string OutVCodecs;
        public static string OutACodecs;
        public static string statusIcon;

        private void GetInformation(string file)
        {
            // Calc and declare file size

            string[] sizes = { "B", "KB", "MB", "GB" };
            // Example: 1,572,864 bytes divides once to 1536 KB and again to 1.5 MB, so FileSize is
            // "1.5 MB".
            double len = new FileInfo(Path.GetFullPath(file)).Length;
            // Length is a long, so this is whole-number division: 1,572,864 gives 1536 and 1500
            // bytes gives 1, before conversion to double.
            double len2 = new FileInfo(Path.GetFullPath(file)).Length / 1024;
            int order = 0;
            // The second test caps the unit at GB, so a 2 TB file shows as "2048 GB".
            while (len >= 1024 && order + 1 < sizes.Length)
            {
                order++;
                len = len / 1024;
            }
            FileSize = String.Format("{0:0.##} {1}", len, sizes[order]);
            FileSize2 = len2.ToString() + " kB";
            // End calc and declare file size
            outputName = Path.GetFileNameWithoutExtension(file);
            FilePath = Path.GetFullPath(file);
            MediaInfo MI = new MediaInfo();
            MI.Open(Path.GetFullPath(file));
            durationinfo = MI.Get(StreamKind.General, 0, "Duration/String3");
            // The "N/A" placeholder is also passed to thumbnail creation and later forces the
            // no-thumbnail image.
            if (durationinfo == "") { durationinfo = "N/A"; }
            // The thumbnail's location is read back from the static VideoThumb.ThumbPath, not from
            // a return value.
            VideoThumb.ThumbnailCreate(FilePath, durationinfo);
            VidThumb = VideoThumb.ThumbPath;
            System.Threading.Thread.Sleep(100);
            VcodinfoL = MI.Get(StreamKind.Video, 0, "Codec");
            VResolutionL = MI.Get(StreamKind.Video, 0, "Width") + "X" + MI.Get(StreamKind.Video, 0, "Height");
            // Without a width the field stays empty rather than showing a bare "X".
            if (MI.Get(StreamKind.Video, 0, "Width") == "") { VResolutionL = ""; }
            VBitrateL = MI.Get(StreamKind.Video, 0, "BitRate/String");
            ACodinfoL = MI.Get(StreamKind.Audio, 0, "Format");
            ABitrateL = MI.Get(StreamKind.Audio, 0, "BitRate/String");
            AChannelL = MI.Get(StreamKind.Audio, 0, "Channel(s)/String");

            ModifyDate = new FileInfo(Path.GetFullPath(file)).LastWriteTime.ToString();

            VidIcon = "Visible";
            AudIcon = "Visible";
            // A stream icon is hidden only when both its bitrate and its codec or format are
            // empty.
            if (MI.Get(StreamKind.Video, 0, "BitRate/String") == "" && MI.Get(StreamKind.Video, 0, "Codec") == "") { VidIcon = "Hidden"; }
            if (MI.Get(StreamKind.Audio, 0, "BitRate/String") == "" && MI.Get(StreamKind.Audio, 0, "Format") == "") { AudIcon = "Hidden"; }

            // Case of no available thumbnail
            if (!File.Exists(VideoThumb.ThumbPath))
            {
                VidThumb = "pack://application:,,,/ViennaResources;Component/Images/NoAvailableThumbnail.png";
            }
            // Later checks overwrite VidThumb, so order decides priority: a missing duration beats
            // audio-only, which beats a generic missing thumbnail.
            if (!File.Exists(VideoThumb.ThumbPath) && VideoThumb.Audio)
            {
                VidThumb = "pack://application:,,,/ViennaResources;Component/Images/onlyAudioIcon.png";
            }
            // Duration of file time = N/A
            if (durationinfo == "N/A" || durationinfo == "")
            {
                VidThumb = "pack://application:,,,/ViennaResources;Component/Images/NoAvailableThumbnail.png";
            }
            OutFileSize = "N/A";
            OutTime = durationinfo;
            // The output columns take whatever container and audio codec the settings hold when
            // this file is read.
            OutVCodecs = SettingsPreload.ContainerName;
            OutACodecs = FFMPEG.ACodec;
            statusIcon = "pack://application:,,,/ViennaResources;Component/Images/status_wait.png";
        }
        #endregion

        /// <summary>
        /// Starts the first run; the completion handler chains the rest.
        /// </summary>
        private void fileAddWindow_Loaded(object sender, RoutedEventArgs e)
        {
            worker.RunWorkerAsync();
        }
    }
}
