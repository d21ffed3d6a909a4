/*
 * Shows the videos behind a YouTube link as a checkable list and lets the user pick one format
 * that applies to every checked video before they are handed on for download. On load, startInfo
 * checks URL, resets the shared Youtube static state and starts a list query and a format query.
 * The list events feed listADD, which parses info strings into ListBoxItems in Videoitems. The
 * format event feeds ReadFormats, which turns the tool's format table into video and audio choices
 * for resselCb. The download button raises TextAvailable once per checked item with the Selected*
 * fields, then closes the window and raises formClosing.
 */
using System;
using System.IO;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Security.Principal;
using System.Reflection;
using System.Windows.Media;
using System.Collections.Generic;
using PelmeLix;
using System.Text.RegularExpressions;
using System.Windows.Threading;
using System.Linq;

namespace RensaLix.Forms
{
    /// <summary>
    /// Interaction logic for DownloadVideoList.xaml
    /// </summary>
    public partial class DownloadVideoList : Window
    {
        private string RootPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Read by Window_Loaded through startInfo, so the caller must set it before the window
        /// loads.
        /// </summary>
        public string URL = "";

        /// <summary>
        /// The Selected* fields hold the current choice from saveSelCb and resselCb and are copied
        /// into every TextAvailable call made by downBt_Click.
        /// </summary>
        private bool SelectedOnlyAudio = false;
        private string SelectedExt = "";
        private string SelectedRes = "";
        private string SelectedASize = "";
        private string SelectedExtTag = "";
        private string SelectedVid = "";

        #region Queue and List items


        /// <summary>
        /// Plain property bag bound to videoFormatList rows; it raises no change notifications, so
        /// every edit made from code is followed by an explicit Items.Refresh.
        /// </summary>
        public class ListBoxItems
        {

            /// <summary>
            /// Checked state kept as text; code writes "true" or "false", and readers also accept
            /// "True", as produced by a bool converted to string.
            /// </summary>
            public string ListCheck
            {
                get
                {
                    return listCheck;
                }
                set
                {
                    listCheck = value;
                }
            }

            private string listCheck;

            public string ID
            {
                get
                {
                    return idv;
                }
                set
                {
                    idv = value;
                }
            }

            private string idv;

            public string Name
            {
                get
                {
                    return name;
                }
                set
                {
                    name = value;
                }
            }

            private string name;

            public string Thumb
            {
                get
                {
                    return thumb;
                }
                set
                {
                    thumb = value;
                }
            }

            private string thumb;

            public string Res
            {
                get
                {
                    return res;
                }
                set
                {
                    res = value;
                }
            }

            private string res;

            public string Time
            {
                get
                {
                    return time;
                }
                set
                {
                    time = value;
                }
            }

            private string time;

            public string URL
            {
                get
                {
                    return URLv;
                }
                set
                {
                    URLv = value;
                }
            }

            private string URLv;

            public Brush TxtColor
            {
                get
                {
                    return _TxtColor;
                }
                set
                {
                    _TxtColor = value;
                }
            }


            Brush _TxtColor;
        }

        /// <summary>
        /// Backing list for videoFormatList; items are appended from the Youtube list event and the
        /// view is refreshed through the dispatcher.
        /// </summary>
        private List<ListBoxItems> Videoitems = new List<ListBoxItems>();

        #endregion Queue and List items

        /// <summary>
        /// Position in Youtube.AvailableListInfo of the next entry listADD will read; it advances
        /// once per list event on a watch link.
        /// </summary>
        private int addIndex = 0;
        /// <summary>
        /// Last thumbnail URL seen; it is attached to the following video entries until another
        /// thumbnail line replaces it.
        /// </summary>
        private string thumburl = "";
        private Brush ListTextColor = Brushes.DarkSlateGray;

        private void startInfo()
        {
            //Check URL
            Regex regexLink = new Regex(@"(https?|ftp|file)\://[A-Za-z0-9\.\-]+(/[A-Za-z0-9\?\&\=;\+!'\(\)\*\-\._~%]*)*", RegexOptions.Compiled);
            // Only a URL that matches the link pattern starts any query; otherwise the list stays
            // empty and the loading animation keeps running.
            Match match = regexLink.Match(URL);
            if (match.Success)
            {
                Dispatcher.BeginInvoke(new ThreadStart(() => videoFormatList.ItemsSource = Videoitems));

                // The error flag and format list are static on Youtube, so they are cleared before
                // each new query; otherwise stale rows from an earlier window would be parsed by
                // ReadFormats.
                Youtube.CertError = false;
                Youtube.AvailableFormats.Clear();
                Youtube yt = new Youtube();
                // Events from this query arrive in listADD for each entry and in YoutubeInfoEvent
                // when it ends.
                yt.VideoInfoByList(URL);
                yt.YouTubeInfoListAdd += new EventHandler<Youtube.ListEventArgs>(listADD);
                yt.YouTubeInfoEnd += new EventHandler<Youtube.ListEventArgs>(YoutubeInfoEvent);
                // Runs the format query whose VideoResData event drives ResInfoEvent and
                // ReadFormats.
                yt.YoutubeVideoResInfo(URL);


                Dispatcher.BeginInvoke(new ThreadStart(() =>
                    yt.VideoResData += new EventHandler(ResInfoEvent)
                ));
            }

        }
        /// <summary>
        /// Parses one list entry of the form "title VideoID=… VideoLenght=… Resolution=…
        /// Tumbnails=…" into a row. A line containing ".webp" is taken as a thumbnail and only
        /// stored in thumburl.
        /// </summary>
        private void listADD(object s, Youtube.ListEventArgs e)
        {
            string videoInfo = Youtube.AvailableListInfo[addIndex];
            if (URL.Contains("watch?v="))
            {
                if (videoInfo.Contains(".webp"))
                {
                    // Turns the webp thumbnail address into a jpg one by swapping the extension
                    // and dropping "_webp".
                    videoInfo = videoInfo.Replace(".webp", ".jpg").Replace("_webp", "");
                    thumburl = videoInfo;

                }
                else
                {
                    int pos;
                    pos = videoInfo.IndexOf("VideoID=");
                    if (pos >= 0)
                    {
                        // The title is everything before the separator character that precedes
                        // "VideoID=".
                        String videoTitle = videoInfo.Substring(0, pos - 1);
                        // Lookbehind and lookahead take just the text between two labels. The
                        // following fields depend on that exact label order and the single spaces
                        // between labels.
                        Regex regexIDT = new Regex(@"(?<=VideoID=)(.*)(?= VideoLenght=)", RegexOptions.IgnoreCase);
                        Match ID = regexIDT.Match(videoInfo);
                        string vid = ID.ToString();


                        Regex regexDUR = new Regex(@"(?<=VideoLenght=)(.*)(?= Resolution=)", RegexOptions.IgnoreCase);
                        Match DUR = regexDUR.Match(videoInfo);
                        // The length is in seconds; for example "3725" gives 01:02:05.
                        TimeSpan t = TimeSpan.FromSeconds(Double.Parse(DUR.ToString()));
                        string vtime = string.Format("{0:D2}:{1:D2}:{2:D2}",
                                        t.Hours,
                                        t.Minutes,
                                        t.Seconds);

                        Regex regexRES = new Regex(@"(?<=Resolution=)(.*)(?= Tumbnails=)", RegexOptions.IgnoreCase);
                        Match RES = regexRES.Match(videoInfo);
                        string vres = RES.ToString();
                        // Rebuilds a single-video watch URL from the parsed ID so each row can be
                        // downloaded on its own.
                        YoutubeURLAdd(("https://www.youtube.com/watch?v=" + vid), videoTitle, vtime, vres, thumburl);
                    }
                }
                addIndex++;
            }
        }

        /// <summary>
        /// Appends a row that starts checked and uses the brush current at this moment, then queues
        /// a list refresh on the UI thread because ListBoxItems raises no change events.
        /// </summary>
        private void YoutubeURLAdd(string URL, string videoName, string videoDuration, string Resolution, string videoThumb)
        {
            if (videoThumb != "")
            {
            }

            Videoitems.Add(new DownloadVideoList.ListBoxItems
            {
                Name = videoName,
                URL = URL,
                Res = Resolution,
                Time = videoDuration,
                ListCheck = "true",
                Thumb = videoThumb,
                TxtColor = ListTextColor,
            });

            this.Dispatcher.BeginInvoke(new ThreadStart(() =>
                 videoFormatList.Items.Refresh()));

        }
        /// <summary>
        /// Static, so the count of checked items keeps growing across every instance of this window
        /// and every download click.
        /// </summary>
        public static int addingCount = 0;

        /// <summary>
        /// Raised once per checked row by downBt_Click. The arguments are the row's URL, the chosen
        /// format ID, the name, the length and the thumbnail, followed by the shared format choice.
        /// User name and password are always passed empty.
        /// </summary>
        public event TextAvailableEventHandler TextAvailable;

        public delegate void TextAvailableEventHandler(string URL, string ID, string name, string time, string Thumb, bool OnlyAudio, string UserN, string PassW, string Ext, string ExtTag, string Resolution, string ASize);

        /// <summary>
        /// Raised after the window closes from the download button.
        /// </summary>
        public event ClosingEventHandler formClosing;
        public delegate void ClosingEventHandler();

        private ImageLoading queryAnimation;

        /// <summary>
        /// Starts the waiting animation in queryImg from a single image 32 wide and 320 high; it
        /// must run before YoutubeInfoEvent, which stops it.
        /// </summary>
        private void StartQueryAnim()
        {

            //one image file 
            queryAnimation = new ImageLoading();
            queryAnimation.ImagePath = "pack://application:,,,/ViennaResources;Component/Images/downQuery.png";
            queryAnimation.AnimationImageDestination = queryImg;
            queryAnimation.heightIMG = 320;
            queryAnimation.widthIMG = 32;
            queryAnimation.StartLoading();
        }
        private void StopQueryAnim()
        {
            // Requires StartQueryAnim to have set queryAnimation first.
            queryAnimation.StopLoading();
            // Hiding is queued through the dispatcher because this runs from a Youtube event
            // handler.
            this.Dispatcher.BeginInvoke(new ThreadStart(() =>
            {
                queryAnim.Visibility = Visibility.Hidden;

            }));
        }


        /// <summary>
        /// Called when the list query ends: stops the animation and only then shows the select-all
        /// box.
        /// </summary>
        private void YoutubeInfoEvent(object s, Youtube.ListEventArgs e)
        {
            StopQueryAnim();
            this.Dispatcher.BeginInvoke(new ThreadStart(() => allCheck.Visibility = Visibility.Visible));

        }
        public DownloadVideoList()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // startInfo runs before StartQueryAnim. The animation object must exist by the time
            // the list-end event calls StopQueryAnim.
            startInfo();
            StartQueryAnim();

            // The format box starts on the video list but stays disabled until ResInfoEvent has
            // filled it.
            resselCb.ItemsSource = videoFormats;
            // Selecting the first save type also fires saveSelCb_SelectionChanged, which sets
            // SelectedOnlyAudio for that type.
            saveSelCb.SelectedIndex = 0;
            resselCb.IsEnabled = false;
        }

        //for dark theme on list text
        public void DarkTheme()
        {
            // Cast to LinearGradientBrush, so the resource must be of that type or the cast
            // throws.
            ListTextColor = (LinearGradientBrush)System.Windows.Application.Current.Resources["Purple_TextColorNew"];
        }

        #region Formats and Downloading
        List<InfoDataClass> videoFormats = new List<InfoDataClass>();
        List<InfoDataClass> audioFormats = new List<InfoDataClass>();
        /// <summary>
        /// One format choice: tool format ID, resolution text, container text and a short codec
        /// name or, for the fixed MP3 entries, a bitrate.
        /// </summary>
        public class InfoDataClass
        {
            private string vid;
            public string VID
            {
                get
                {
                    return vid;
                }
                set
                {
                    vid = value;
                }
            }



            private string vres;
            public string VResolution
            {
                get
                {
                    return vres;
                }
                set
                {
                    vres = value;
                }
            }

            private string vext;
            public string VExt
            {
                get
                {
                    return vext;
                }
                set
                {
                    vext = value;
                }
            }

            private string vcodecs;
            public string VCodecs
            {
                get
                {
                    return vcodecs;
                }
                set
                {
                    vcodecs = value;
                }
            }

        }
        /// <summary>
        /// Fills both format lists, then queues in order: enable the box, refresh it, select the
        /// first entry. Selecting raises resselCb_SelectionChanged, which fills the Selected*
        /// fields.
        /// </summary>
        private void ResInfoEvent(Object s, EventArgs e)
        {
            ReadFormats(videoFormats, audioFormats);
            this.Dispatcher.BeginInvoke(new ThreadStart(() => this.resselCb.IsEnabled = true));
            this.Dispatcher.BeginInvoke(new ThreadStart(() => resselCb.Items.Refresh()));
            this.Dispatcher.BeginInvoke(new ThreadStart(() => resselCb.SelectedIndex = 0));
        }

        /// <summary>
        /// Fills the video and audio format lists from Youtube.AvailableFormats (VideoDownloadAdd
        /// reads them the same way).
        /// </summary>
        internal static void ReadFormats(List<InfoDataClass> videoFormats, List<InfoDataClass> audioFormats)
        {
            // Two fixed MP3 choices with ID "0" always head the audio list, ahead of any parsed
            // audio row.
            audioFormats.Add(new InfoDataClass
            {
                VID = "0",
                VExt = "MP3",
                VResolution = "audio only",
                VCodecs = "128k",
            });

            audioFormats.Add(new InfoDataClass
            {
                VID = "0",
                VExt = "MP3",
                VResolution = "audio only",
                VCodecs = "192k",
            });

            // Row 0 is the table header. The character positions of its labels give the column
            // offsets used to cut every data row.
            String Formats = Youtube.AvailableFormats[0];

            int vitag = Formats.IndexOf("extension");
            int res = Formats.IndexOf("resolution");
            int format = Formats.IndexOf("note");
            int vcodec = Formats.IndexOf("vcodec");
            // Index of the first data row: 1 after the lower-case header, 2 for the yt-dlp layout,
            // which has a second header line to skip.
            int defNum = 1;
            //ytdl
            if (Youtube.YoutubePath.Contains("yt-dlp.exe"))
            {
                Formats = Youtube.AvailableFormats[0];
                vitag = Formats.IndexOf("EXT");
                res = Formats.IndexOf("RESOLUTION");
                format = Formats.IndexOf("MORE INFO");
                vcodec = Formats.IndexOf("VCODEC");
                defNum = 2;
            }

            for (int i = defNum; i < Youtube.AvailableFormats.Count; i++)
            {
                // The ID is everything before the extension column, without the padding spaces.
                string VID = Youtube.AvailableFormats[i].Substring(0, vitag).Trim();
                // Container text from the extension column up to the resolution column, padding
                // spaces included.
                string VType = Youtube.AvailableFormats[i].Substring(vitag, res - vitag);
                string vRes = "";
                // Takes 11 characters from the codec column, so each data row must reach at least
                // that far or Substring throws. The prefix is then shortened, for example
                // "avc1.640028" becomes "H.264"; unrecognised codecs keep the raw 11 characters.
                string vCodecFull = Youtube.AvailableFormats[i].Substring(vcodec, 11);
                if (vCodecFull.StartsWith("vp9", StringComparison.InvariantCultureIgnoreCase))
                {
                    vCodecFull = "VP9";
                }
                else if (vCodecFull.StartsWith("av01", StringComparison.InvariantCultureIgnoreCase))
                {
                    vCodecFull = "AV1";

                }
                else if (vCodecFull.StartsWith("avc", StringComparison.InvariantCultureIgnoreCase))
                {
                    vCodecFull = "H.264";

                }
                // A separate chain, since the video prefixes above never start with "mp4a" or
                // "opus".
                if (vCodecFull.StartsWith("mp4a", StringComparison.InvariantCultureIgnoreCase))
                {
                    vCodecFull = "AAC";
                }
                else if (vCodecFull.StartsWith("opus", StringComparison.InvariantCultureIgnoreCase))
                {
                    vCodecFull = "OPUS";
                }

                // Rows mentioning "unknown" are skipped completely.
                if (!Youtube.AvailableFormats[i].Contains("unknown"))
                {
                    // Picks the first WxH size in the row, such as "1920x1080", or "" when there
                    // is none.
                    Regex obj = new Regex(@"\d{1,4}x\d{1,4}", RegexOptions.IgnoreCase);
                    Match objMat = obj.Match(Youtube.AvailableFormats[i]);
                    vRes = objMat.ToString();

                    // The video list only takes rows that have a WxH size and an mp4 or webm type.
                    // Audio-only rows usually have no size, so they land only in audioFormats.
                    if (vRes != "")
                    {
                        if (VType.Contains("mp4") || VType.Contains("webm"))
                        {
                            videoFormats.Add(new InfoDataClass
                            {
                                VID = VID,
                                VResolution = vRes,
                                VExt = VType,
                                VCodecs = vCodecFull,
                            });
                        }
                    }
                    // Audio rows are added independently of the video test, so a row could land in
                    // both lists.
                    if (Youtube.AvailableFormats[i].Contains("audio only"))
                    {


                        audioFormats.Add(new InfoDataClass
                        {
                            VID = VID,
                            VResolution = vRes,
                            VExt = VType,
                            VCodecs = vCodecFull,
                        });

                    }

                }

            }
        }
        #endregion


        #region Buttons

        private void videoFormatList_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Selecting a row has no effect; checking is handled through ListCheck.
            ListBox txtDataList = sender as ListBox;

            if (txtDataList.SelectedItem != null)
            {
            }
        }


        private void saveSelCb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Each branch swaps the list behind resselCb and resets the selection to the first
            // entry, so the Selected* fields are those of the new list.
            if (saveSelCb.SelectedValue.ToString() == "video")
            {
                resselCb.ItemsSource = videoFormats;
                SelectedOnlyAudio = false;
                resselCb.SelectedIndex = 0;
            }
            if (saveSelCb.SelectedValue.ToString() == "audio")
            {
                resselCb.ItemsSource = audioFormats;
                SelectedOnlyAudio = true;
                resselCb.SelectedIndex = 0;
            }
            resselCb.Items.Refresh();
        }

        private void downBt_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // First pass only counts checked rows into the static addingCount before any event
                // is raised.
                for (int i = 0; i < videoFormatList.Items.Count; i++)
                {
                    DownloadVideoList.ListBoxItems listBoxitem = (DownloadVideoList.ListBoxItems)videoFormatList.Items[i];

                    if (listBoxitem.ListCheck == "true" || listBoxitem.ListCheck == "True")
                    {
                        addingCount++;
                    }

                }
                for (int i = 0; i < videoFormatList.Items.Count; i++)
                {
                    DownloadVideoList.ListBoxItems listBoxitem = (DownloadVideoList.ListBoxItems)videoFormatList.Items[i];

                    // Every row, checked or not, gets the same format ID from resselCb.
                    // SelectedVid starts as "", so the null test only skips rows when the chosen
                    // entry had a null ID.
                    listBoxitem.ID = SelectedVid;
                    if (listBoxitem.ID != null)
                    {
                        if (listBoxitem.ListCheck == "true" || listBoxitem.ListCheck == "True")
                        {
                            // Every checked video gets the same extension, resolution and audio
                            // size. The two empty strings are the user name and password.
                            TextAvailable(listBoxitem.URL, listBoxitem.ID, listBoxitem.Name, listBoxitem.Time, listBoxitem.Thumb, SelectedOnlyAudio, "", "",SelectedExt,SelectedExtTag,SelectedRes,SelectedASize);
                        }
                    }

                }


            }
            catch (Exception)
            {
            }
            this.Close();
            // Raised after Close, so subscribers see the window already closed.
            formClosing();
        }

        private void resselCb_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (resselCb.Items != null)
            {

                // SelectedItem is null while the list is being swapped or is empty; in that case
                // the previous selection stays.
                var dataRow = (InfoDataClass)resselCb.SelectedItem;

                if (dataRow != null)
                {
                   

                        SelectedExt = dataRow.VExt;
                        SelectedRes = dataRow.VResolution;
                        // Only the fixed MP3 entries carry "audio only" as resolution, so
                        // SelectedASize takes their bitrate and otherwise keeps its last value.
                        if(dataRow.VResolution == "audio only")
                        {
                            SelectedASize = dataRow.VCodecs;
                        }
                 

                    // The tool format ID used later as each row's ID in downBt_Click.
                    SelectedVid = dataRow.VID;

                }
            }
        }


        #endregion

        private void allCheck_Checked(object sender, RoutedEventArgs e)
        {
            // Guards against the handler running before the named list field is assigned.
            if (videoFormatList != null)
            {
                for (int i = 0; i < videoFormatList.Items.Count; i++)
                {
                    DownloadVideoList.ListBoxItems listBoxitem = (DownloadVideoList.ListBoxItems)videoFormatList.Items[i];
                  
                        // Writes to the bound objects directly, so the Refresh below is needed for
                        // the check boxes to show the change.
                        listBoxitem.ListCheck = "true";

                }
                videoFormatList.Items.Refresh(); ;
            }
        }

        private void allCheck_Unchecked(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < videoFormatList.Items.Count; i++)
            {
                DownloadVideoList.ListBoxItems listBoxitem = (DownloadVideoList.ListBoxItems)videoFormatList.Items[i];
                // Same as allCheck_Checked with "false", but without the null guard.
                listBoxitem.ListCheck = "false";

            }
            videoFormatList.Items.Refresh();
        }
    }
}
