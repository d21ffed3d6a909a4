using System.Windows;
using ViennaConv;

namespace RensaLix.Forms
{
    /// <summary>
    /// The custom aspect ratio: width x height, handed to ffmpeg as -aspect (FFMPEG.videoaspect;
    /// "0x0" means none).
    /// </summary>
    public partial class ScreenResolution : Window
    {
        public ScreenResolution()
        {
            InitializeComponent();
        }

        private void OkBt_Click(object sender, RoutedEventArgs e)
        {
            FFMPEG.videoaspect = WidthTb.Text.Trim() + "x" + HeightTb.Text.Trim();
            Close();
        }
    }
}
