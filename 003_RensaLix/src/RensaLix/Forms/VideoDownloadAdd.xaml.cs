/*
 * On loading, one downloader run fetches the video's title, length and thumbnail, and a second run
 * fetches its formats. Each handler reads the shared static results on its own thread, then posts
 * the UI changes through the Dispatcher. The format box switches between the video and audio
 * lists, and its selection fills the Selected fields. The download button sends these, with any
 * login, through TextAvailable.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using PelmeLix;

namespace RensaLix.Forms
{
    /// <summary>
    /// Download options for one online video: its title, length and thumbnail, the format to
    /// fetch (video or audio) and an optional login. TextAvailable hands the choice to the main
    /// window's download list.
    /// </summary>
    public partial class VideoDownloadAdd : Window
    {
        /// <summary>
        /// Set by the caller before the window is shown: the video address that both downloader
        /// runs use, and the folder shown in pathLb.
        /// </summary>
        public string URL = "";
        public string DownloadPath = "";

        private string VideoTitle = "";
        private string VideoTime = "";
        private string VideoThumb = "";
        private string UserName = "";
        private string PassWord = "";
        private bool SelectedOnlyAudio = false;
        /// <summary>
        /// Filled by resselCb_SelectionChanged from the chosen format row, and sent out unchanged
        /// by downBt_Click.
        /// </summary>
        private string SelectedVid = "";
        private string SelectedExt = "";
        private string SelectedRes = "";
        private string SelectedASize = "";
        /// <summary>
        /// Filled in place by ResInfoEvent; resselCb binds to these same instances, so it has to be
        /// refreshed after each fill.
        /// </summary>
        private List<DownloadVideoList.InfoDataClass> videoFormats = new List<DownloadVideoList.InfoDataClass>();
        private List<DownloadVideoList.InfoDataClass> audioFormats = new List<DownloadVideoList.InfoDataClass>();

        public delegate void TextAvailableEventHandler(string ID, string name, string time, string Thumb, bool OnlyAudio,
            string UserName, string PassWord, string SelectedExt, string ExtTag, string Resolution, string ASize);

        public event TextAvailableEventHandler TextAvailable;

        public VideoDownloadAdd()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            pathLb.Content = DownloadPath;
            resselCb.ItemsSource = videoFormats;
            saveSelCb.SelectedIndex = 0;

            // The title, length and thumbnail come from one downloader run, the formats from
            // another; both answer off the UI thread.
            Youtube.IsThumbnail = true;
            Youtube.AvailableFormats.Clear();
            Youtube yt = new Youtube();
            yt.YouTubeInfoEnd += InfoEnd;
            yt.VideoResData += ResInfoEvent;
            yt.VideoInfo(URL);
            yt.YoutubeVideoResInfo(URL);
        }

        // Infodata holds the URL, then the title (or the error line), the length and the thumbnail.
        private void InfoEnd(object s, Youtube.ListEventArgs e)
        {
            bool error = Youtube.Error;
            // Infodata and Error are read here, before the hop to the UI thread; e.Data picks this
            // video's entry.
            List<string> info = Youtube.Infodata[e.Data];
            Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                titleTb.Text = info[1];
                if (!error)
                {
                    VideoTitle = info[1];
                    // Four items carry both length and thumbnail; with three, the third is the
                    // thumbnail and VideoTime stays empty.
                    if (info.Count > 3)
                    {
                        VideoTime = info[2];
                        VideoThumb = info[3];
                    }
                    else if (info.Count > 2)
                    {
                        VideoThumb = info[2];
                    }
                    timeLb.Content = VideoTime;
                    Uri thumb;
                    // A thumbnail that is not an absolute URI leaves the image empty instead of
                    // throwing.
                    if (Uri.TryCreate(VideoThumb, UriKind.Absolute, out thumb))
                    {
                        thumbImg.Source = new BitmapImage(thumb);
                    }
                }
            }));
        }

        private void ResInfoEvent(object s, EventArgs e)
        {
            DownloadVideoList.ReadFormats(videoFormats, audioFormats);
            Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                // The download button is enabled only once formats have arrived, and selecting
                // index 0 fills the Selected fields through resselCb_SelectionChanged.
                resselCb.IsEnabled = true;
                downBt.IsEnabled = true;
                resselCb.Items.Refresh();
                resselCb.SelectedIndex = 0;
            }));
        }

        private void saveSelCb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Any value other than "audio" chooses the video list; index 0 then selects the first
            // row of the new list.
            SelectedOnlyAudio = saveSelCb.SelectedValue.ToString() == "audio";
            resselCb.ItemsSource = SelectedOnlyAudio ? audioFormats : videoFormats;
            resselCb.Items.Refresh();
            resselCb.SelectedIndex = 0;
        }

        private void resselCb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var dataRow = (DownloadVideoList.InfoDataClass)resselCb.SelectedItem;
            if (dataRow != null)
            {
                SelectedVid = dataRow.VID;
                SelectedExt = dataRow.VExt.Trim();
                SelectedRes = dataRow.VResolution;
                // SelectedASize changes only on audio-only rows, so after a video row is chosen it
                // keeps the last audio value.
                if (dataRow.VResolution == "audio only")
                {
                    SelectedASize = dataRow.VCodecs;
                }
            }
        }

        private void loginBt_Click(object sender, RoutedEventArgs e)
        {
            Login login = new Login();
            login.Owner = this;
            login.TextAvailable += (u, p) =>
            {
                UserName = u;
                PassWord = p;
            };
            // ShowDialog blocks until the login window closes; its TextAvailable stores the user
            // name and password entered.
            login.ShowDialog();
        }

        private void downBt_Click(object sender, RoutedEventArgs e)
        {
            // SelectedExt is passed twice, once as the extension and once as ExtTag.
            TextAvailable(SelectedVid, VideoTitle, VideoTime, VideoThumb, SelectedOnlyAudio, UserName, PassWord,
                SelectedExt, SelectedExt, SelectedRes, SelectedASize);
            Close();
        }
    }
}
