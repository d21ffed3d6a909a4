using System.Windows;
using ViennaConv;

namespace RensaLix.Forms
{
    /// <summary>
    /// The custom aspect ratio: width x height, handed to ffmpeg as -aspect (FFMPEG.videoaspect;
    /// "0x0" means none). With Capture set it is the screen recording's area instead
    /// (FFMPEG.CaptureSize_Width and CaptureSize_Height).
    /// </summary>
    public partial class ScreenResolution : Window
    {
        public bool Capture;

        public ScreenResolution()
        {
            InitializeComponent();
        }

        private void OkBt_Click(object sender, RoutedEventArgs e)
        {
            if (Capture)
            {
                int.TryParse(WidthTb.Text.Trim(), out FFMPEG.CaptureSize_Width);
                int.TryParse(HeightTb.Text.Trim(), out FFMPEG.CaptureSize_Height);
            }
            else
            {
                FFMPEG.videoaspect = WidthTb.Text.Trim() + "x" + HeightTb.Text.Trim();
            }
            Close();
        }
    }
}
