/*
 * Fills one text box, when the window loads, from the file path in ReturnedText. FileInfo gives
 * the full path, the size and the creation and last-write times, then MediaInfo adds fixed field
 * lists for the container, the first video stream and the first audio stream.
 */
using System.IO;
using System.Windows;
using MediaInfoLib;

namespace RensaLix.Forms
{
    /// <summary>
    /// The properties of the file in ReturnedText: its size and dates, and what MediaInfo reads of
    /// its container, video and audio.
    /// </summary>
    public partial class FilePropertiesForm : Window
    {
        public string ReturnedText;

        public FilePropertiesForm()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            FileInfo file = new FileInfo(ReturnedText);
            Title = file.Name;
            // Integer division truncates the size: 1536 bytes show as 1 KB, and a file under 1024
            // bytes as 0 KB.
            PropertiesTb.Text = file.FullName + "\n" + (file.Length / 1024) + " KB\n" + file.CreationTime + "\n" + file.LastWriteTime + "\n\n";
            MediaInfo mi = new MediaInfo();
            mi.Open(ReturnedText);
            // Keys are MediaInfo parameter names, each printed as its own label line; stream
            // number 0 in Get picks the first stream of that kind.
            string[] general = { "Format", "Duration/String3", "OverallBitRate/String" };
            string[] video = { "Format", "Width", "Height", "FrameRate", "BitRate/String" };
            string[] audio = { "Format", "SamplingRate", "Channel(s)", "BitRate/String" };
            foreach (string key in general)
            {
                PropertiesTb.AppendText(key + ": " + mi.Get(StreamKind.General, 0, key) + "\n");
            }
            foreach (string key in video)
            {
                PropertiesTb.AppendText("Video " + key + ": " + mi.Get(StreamKind.Video, 0, key) + "\n");
            }
            foreach (string key in audio)
            {
                PropertiesTb.AppendText("Audio " + key + ": " + mi.Get(StreamKind.Audio, 0, key) + "\n");
            }
        }
    }
}
