/*
 * Plays internet radio streams through the shared BassEngine singleton, lists stations read from
 * an XML file, and records the current stream to MP3 files under the user's Music folder.
 * Window_Loaded must run first, because it assigns bassEngine and stopWatch, loads the station
 * list and starts the last station saved in Settings.ini. Station choices from a double-click, the
 * back and next buttons or the sources menu lead to Play, after stopping any recording and the
 * open stream. A one-second timer polls the channel's HTTP headers and stream metadata into shared
 * fields that drive the title, status, bitrate, tray text and a four-second rotating info label,
 * and counts down an optional scheduled stop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Xml.Linq;
using Un4seen.Bass;
using Un4seen.Bass.Misc;
using PelmeLix;
using Color = System.Windows.Media.Color;
using Ini;
using Point = System.Windows.Point;
using System.Windows.Controls.Primitives;
using System.Windows.Media.Effects;
using System.Windows.Data;
using System.Text.RegularExpressions;
using NAudio.Lame;

namespace RensaLix.Forms
{
    public partial class CalbeRio : Window
    {
        public delegate void TextAvailableEventHandler();

        public event TextAvailableEventHandler TextAvailable;

        /// <summary>
        /// One row of the station list; the property names are used as binding and sort paths, as
        /// in the RadioName sort in LoadRadioStations.
        /// </summary>
        public class Stations
        {
            public string RadioName { get; set; }
            public string Location { get; set; }
            public string Genre { get; set; }
            public string URL { get; set; }
        }


        private string rootPath = (Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location));

        private string MusicPath = Environment.GetFolderPath(
                            Environment.SpecialFolder.MyMusic);
        /// <summary>
        /// Same folder that the constructor creates from MusicPath, so the existence check and the
        /// creation refer to one path.
        /// </summary>
        private string RecordPath = (Environment.GetFolderPath(
                            Environment.SpecialFolder.MyMusic) + "\\CalbeRio");

        /// <summary>
        /// One-second poll that refreshes tags, status and the countdown; Play starts it and
        /// TimeStopReset stops it.
        /// </summary>
        private DispatcherTimer dispatcherTimer = new DispatcherTimer();
        /// <summary>
        /// Cycles the cached station info through RotatedInfoLb every four seconds; Play starts it
        /// on success and StopPlayback stops it.
        /// </summary>
        private DispatcherTimer RotatedInfoTimer = new DispatcherTimer();

        /// <summary>
        /// URL that Play opens; back and next find the current list position by comparing item URLs
        /// against it.
        /// </summary>
        private string server = "";
        private TimeSpan TimeElapsed { get; set; }

        private bool Mute = false;
        private bool IsPlay = false;
        private bool IsRec = false;

        /// <summary>
        /// Resolved against the current working directory, so the settings file that is read
        /// depends on where the process was started.
        /// </summary>
        IniFile ini = new IniFile(Environment.CurrentDirectory + @"\Settings.ini");
        /// <summary>
        /// These ICY and metadata values keep their last text until a later header or tag
        /// overwrites them, so they can still show the previous station's data for a while after a
        /// switch.
        /// </summary>
        string icyBitrate = "";
        string icyname = "";
        string icydescription = "";
        string icygenere = "";
        string icyurl = "";
        string FullTitle = "";
        string ListName = "";

        /// <summary>
        /// Position in the rotation shown by RotatedInfoTimer_Tick; it runs from 1 to 6 and wraps
        /// back to 1.
        /// </summary>
        int step = 1;
        /// <summary>
        /// Saved to the INI on close so the next start resumes this URL.
        /// </summary>
        string lastStation = "";

        private DSP_BufferStream _bufferStream;
        /// <summary>
        /// Copy of the engine's channel handle, refreshed on each poll; it stays 0 until the first
        /// poll with an open stream, so volume calls before that target handle 0.
        /// </summary>
        private int stream;

        #region Időzítő

        /// <summary>
        /// Sleep timer: its Interval is the whole delay, and its first tick stops recording and
        /// playback.
        /// </summary>
        private DispatcherTimer RecordingScheduleTimer = new DispatcherTimer();
        /// <summary>
        /// Becomes the sleep timer interval when the timer dialog reports back, and remainTimer
        /// counts it down once per poll.
        /// </summary>
        public static TimeSpan RecordingTime;
        private bool IsTimer = false;

        #endregion

        private BassEngine bassEngine;
        /// <summary>
        /// Slider value that is written to the INI on close; BASS volume is this divided by 100, so
        /// 75 gives 0.75.
        /// </summary>
        private double Volume;

        private Stopwatch stopWatch;

        #region Értesítő

        /// <summary>
        /// Tray icon; it is made visible on minimize when the tray option is on, and its Text is
        /// the current title cut to fit the limit.
        /// </summary>
        System.Windows.Forms.NotifyIcon notifier = new System.Windows.Forms.NotifyIcon();
        private bool ToolTipEnable = false;

        #endregion

        /// <summary>
        /// When true, the back-screen button closes the window; otherwise it only raises
        /// TextAvailable.
        /// </summary>
        public bool OnlyRadio = false;
        #region Külső adatbázis
        /// <summary>
        /// Scratch reference used by the back and next handlers while they walk the list.
        /// </summary>
        public Stations ListviewObject;
        string BufferLng = "Puffer:";
        string CountLng = "Talált állomások:";

        XDocument xdoc = new XDocument();

        #endregion

        /// <summary>
        /// Sets up the timers and restores volume, last station and tray preference; bassEngine and
        /// stopWatch are still null here, so nothing in the constructor starts playback.
        /// </summary>
        public CalbeRio()
        {
            BassNet.Registration("radio.user@mail.example", "YOUR-BASS-REGISTRATION-KEY");
            InitializeComponent();

            BassNet.Registration("radio.user@mail.example", "YOUR-BASS-REGISTRATION-KEY");

            // Both timers only get their handlers and intervals here; neither starts until Play
            // runs.
            dispatcherTimer.Tick += dispatcherTimer_Tick;
            dispatcherTimer.Interval = new TimeSpan(0, 0, 1);

            RotatedInfoTimer.Tick += RotatedInfoTimer_Tick;
            RotatedInfoTimer.Interval = new TimeSpan(0, 0, 4);

            // Beállítások letöltése

            if (ini.IniReadValue("Radio", "Volume") != "")
            {
                // Parsed with the current culture, matching Volume.ToString() on save, so a value
                // such as 62,5 round-trips on the same machine.
                VolumeSl.Value = Double.Parse(ini.IniReadValue("Radio", "Volume"));
                Volume = VolumeSl.Value;
            }

            if (Directory.Exists(RecordPath) == false)
            {
                Directory.CreateDirectory(MusicPath + "\\CalbeRio");
            }

            // Both fields start from the same saved URL, so the autoplay in Window_Loaded
            // reconnects to it; a missing entry leaves them empty.
            lastStation = ini.IniReadValue("Radio", "LastStation");
            server = ini.IniReadValue("Radio", "LastStation");
            // The tray preference is parsed as "true"/"false", the same text that the checkbox
            // handlers write; a missing entry leaves it off.
            smallTray.IsChecked = Boolean.TryParse(ini.IniReadValue("Radio", "Tray"), out bool tray) && tray;


            // A double-click on the tray icon toggles the window between hidden and visible.
            notifier.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(notifier_MouseDown);


            // The tray icon is built from an embedded resource in the ViennaResources assembly.
            var iconStream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/ViennaResources;Component/images/calberio.ico")).Stream;
            notifier.Icon = new System.Drawing.Icon(iconStream);
        }

        private void spectrumAnalyzer_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            MuteOnOff();
        }

        /// <summary>
        /// Muting sets the channel volume to 0 without moving the slider, and unmuting restores the
        /// slider value, so a slider at 40 comes back as 0.4; the analyzer's opacity shows the
        /// muted state.
        /// </summary>
        private void MuteOnOff()
        {
            if (Mute == false)
            {
                Bass.BASS_ChannelSetAttribute(stream, BASSAttribute.BASS_ATTRIB_VOL, 0.0F); //set channel volume

                Mute = true;
                spectrumAnalyzer.Opacity = 0.6;
            }
            else if (Mute == true)
            {
                Bass.BASS_ChannelSetAttribute(stream, BASSAttribute.BASS_ATTRIB_VOL, (float)VolumeSl.Value / 100); //set channel volume

                Mute = false;
                spectrumAnalyzer.Opacity = 1;
            }
        }

        private void spectrumAnalyzer_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            MuteOnOff();
        }

        /// <summary>
        /// Lejátszás megállítása
        /// </summary>
        private void StopPlayback()
        {
            // Stops only the channel and the rotation; IsPlay, the stopwatch and the one-second
            // poll are left as they were.
            Bass.BASS_ChannelStop(stream);
            RotatedInfoTimer.Stop();
        }



        private void VolumeSl_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Also fires when the constructor restores the saved slider value, which keeps Volume
            // in step for saving.
            Bass.BASS_ChannelSetAttribute(stream, BASSAttribute.BASS_ATTRIB_VOL, (float)VolumeSl.Value / 100); //set channel volume
            Volume = VolumeSl.Value;

        }

        /// <summary>
        /// Lejátszás indítása
        /// </summary>
        private void Play()
        {
            // Needs Window_Loaded to have assigned stopWatch and bassEngine; the poll timer starts
            // before the connection attempt, whatever its result.
            stopWatch.Start();
            dispatcherTimer.Start();

            // The engine volume is set before the URL is opened so the new stream starts at the
            // slider level.
            bassEngine.Volume = (float)VolumeSl.Value / 100;

            bassEngine.OpenURL(server);

            Bass.BASS_ChannelSlideAttribute(2, BASSAttribute.BASS_ATTRIB_VOL, 0, 10000);

            // CanPlay false means the URL could not be opened; the status shows a connection error
            // and the rotation and stop icon are skipped.
            if (bassEngine.CanPlay == false)
            {
                StatusLb.Content = "Nem lehet csatlakozni a szerverhez";
            }
            else
            {


                // Buffer length in milliseconds, here 20 seconds.
                Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_BUFFER, 20000);

                BassEngine.Instance.Play();
                RotatedInfoTimer.Start();


                BitmapImage bitmap1 = new BitmapImage();
                bitmap1.BeginInit();
                bitmap1.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/StopIcon.png");
                bitmap1.EndInit();

                // The play button shows the stop icon while a stream is playing; PlayStop switches
                // it back.
                PlayBt.SmallImageSource = bitmap1;
            }
        }

        /// <summary>
        /// Runs its body through Dispatcher.Invoke so the UI changes happen on the window's thread;
        /// it selects the station, ends any recording, and restarts playback only when a stream is
        /// already open.
        /// </summary>
        private void PlayStation(Stations Station)
        {
            this.Dispatcher.Invoke(new Action(
               delegate
               {
                   #region Ribbon beállítás



                   try
                   {

                       // server is what Play opens, lastStation is what gets saved, and ListName
                       // names the recording folder and the rotation label.
                       server = Station.URL;
                       lastStation = Station.URL;
                       ListName = Station.RadioName;



                       // The sources button's menu is replaced with a single checked item for this
                       // URL, which ContextMenu_Click uses to reconnect.
                       MenuItem item = new MenuItem();
                       item.Header = Station.URL;


                       item.Click += ContextMenu_Click;
                       item.IsChecked = true;
                       ContextMenu cm = new ContextMenu();

                       cm.Items.Add(item);

                       SourcesBt.ContextMenu = cm;

                       #endregion

                       #region Felvétel megrögtök

                       // A recording is ended before switching, so a file never mixes two
                       // stations.
                       if (IsRec == true)
                       {
                           bassEngine.Rec(false);
                           IsRec = false;
                           Storyboard StoryBoard = (Storyboard)FindResource("Pulse");
                           StoryBoard.Stop();
                           RecPulse.Visibility = Visibility.Collapsed;
                           RecBt.IsChecked = false;
                       }

                       #endregion


                       #region Le és elindítom a streamet!
                       // With no open stream (handle 0) the station is only selected here and
                       // plays on the next Play.
                       if (bassEngine.stream != 0)
                       {



                           bassEngine.Stop();
                           // IsPlay is cleared just before the check below, so the Play branch is
                           // the one that runs.
                           IsPlay = false;

                           #region Play

                           if (IsPlay == false)
                           {

                               Play();
                               IsPlay = true;
                           }
                           else if (IsPlay == true)
                           {
                               bassEngine.Stop();
                               bassEngine.Rec(false);
                               IsPlay = false;
                           }
                           #endregion
                       }
                       #endregion
                   }
                   catch (Exception ex)
                   {
                   }
               }));

        }

        private void ListViewItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            // The item's Content is the bound Stations object.
            Stations Station = ((ListViewItem)sender).Content as Stations;
            PlayStation(Station);

        }

        private void Bt_PreviewMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {

        }

        private void Bt_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }


        private void Bt_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {

        }


        private void PlayBt_Click(object sender, RoutedEventArgs e)
        {
            PlayStop();
        }

        /// <summary>
        /// Lejátszás / Leállítás
        /// </summary>
        private void PlayStop()
        {
            #region Play

            if (IsPlay == false)
            {
                Play();
                IsPlay = true;
                StatusLb.Content = "Csatlakozás...";
            }
            else if (IsPlay == true)
            {
                bassEngine.Stop();
                bassEngine.Rec(false);
                IsPlay = false;
                TimeStopReset();

                BitmapImage bitmap1 = new BitmapImage();
                bitmap1.BeginInit();
                bitmap1.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/PlayIcon.png");
                bitmap1.EndInit();

                PlayBt.SmallImageSource = bitmap1;

            }
            #endregion
        }

        /// <summary>
        /// Reconnects to the current server from the sources menu, ending any recording first, and
        /// calls Play whether or not a stream was open.
        /// </summary>
        private void ContextMenu_Click(object sender, RoutedEventArgs e)
        {



            #region Felvétel

            if (IsRec == true)
            {
                bassEngine.Rec(false);
                IsRec = false;
                Storyboard StoryBoard = (Storyboard)FindResource("Pulse");
                StoryBoard.Stop();
                RecPulse.Visibility = Visibility.Collapsed;
                RecBt.IsChecked = false;
            }

            #endregion



            #region Lejátszás


            #region Le és elindítom a streamet!
            if (bassEngine.stream != 0)
            {
                bassEngine.Stop();


            }

            Play();

            #endregion

            #endregion





        }

        /// <summary>
        /// Opens the button's context menu just below the button.
        /// </summary>
        private void SourcesBt_Click(object sender, RoutedEventArgs e)
        {
            (sender as System.Windows.Controls.Button).ContextMenu.IsEnabled = true;

            (sender as System.Windows.Controls.Button).ContextMenu.PlacementTarget = (sender as System.Windows.Controls.Button);
            (sender as System.Windows.Controls.Button).ContextMenu.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;

            (sender as System.Windows.Controls.Button).ContextMenu.IsOpen = true;
        }

        /// <summary>
        /// Lejátszás leállítása
        /// </summary>
        private void TimeStopReset()
        {
            dispatcherTimer.Stop();
            stopWatch.Reset();
            stopWatch.Stop();
            StatusLb.Content = "Leálítva.";
        }

        /// <summary>
        /// Újra indítás
        /// </summary>
        private void TimeReset()
        {

            stopWatch.Restart();
        }

        #region UI

        private void Window_MouseDown(object sender, MouseButtonEventArgs e)
        {

            // Lets the window be dragged from any left-button press that reaches it.
            if (e.ChangedButton == MouseButton.Left)
                this.DragMove();
        }
        #endregion

        /// <summary>
        /// Shows one cached value per tick while a stream is open: name, description, genre, URL,
        /// title, then list name. With ListName empty the cycle is five values (20 seconds); with a
        /// name it is six (24 seconds).
        /// </summary>
        private void RotatedInfoTimer_Tick(object sender, EventArgs e)
        {
            if (bassEngine.stream != 0)
            {
                switch (step)
                {
                    case 1:
                        {
                            RotatedInfoLb.Text = icyname;
                            step = step + 1;
                            break;
                        }
                    case 2:
                        {
                            RotatedInfoLb.Text = icydescription;
                            step = step + 1;
                            break;
                        }
                    case 3:
                        {
                            RotatedInfoLb.Text = icygenere;
                            step = step + 1;
                            break;
                        }
                    case 4:
                        {
                            if (icyurl.Contains("http://"))
                            {

                                Run simpleHyperLink = new Run(icyurl);
                                Hyperlink link = new Hyperlink(simpleHyperLink)
                                {
                                    NavigateUri = new Uri(icyurl)
                                };
                                RotatedInfoLb.Inlines.Add(simpleHyperLink);
                                RotatedInfoLb.Inlines.Add(link);

                            }
                            else
                            {
                                RotatedInfoLb.Text = (icyurl);
                            }
                            step = step + 1;
                            break;
                        }
                    case 5:
                        {
                            RotatedInfoLb.Text = FullTitle;
                            step = step + 1;
                            // Skips step 6 when there is no list name, so the cycle wraps to 1.
                            if (ListName == "")
                            {
                                step = 1;
                            }
                            break;
                        }

                    case 6:
                        {
                            RotatedInfoLb.Text = ListName;
                            step = 1;
                            break;
                        }
                    default:
                        break;
                }
            }


        }

        /// <summary>
        /// Frissítés
        /// </summary>
        private void dispatcherTimer_Tick(object sender, EventArgs e)
        {
            #region Ha van lejátszás


            // Runs only while the engine has an open channel; otherwise only the countdown below
            // updates.
            if (bassEngine.stream != 0)
            {

                stream = bassEngine.stream;

                // META tags carry the in-stream title, while the HTTP tags are the ICY response
                // headers.
                IntPtr tagsPtr = Bass.BASS_ChannelGetTags(stream, BASSTag.BASS_TAG_META);
                string[] tagsHTTP = Bass.BASS_ChannelGetTagsHTTP(stream);

                string[] tagsMeta = Utils.IntPtrToArrayNullTermAnsi(tagsPtr);
                string tag;

                #region ChannelGetTags


                if (tagsMeta != null)
                {
                    tag = String.Join("", tagsMeta);

                    // The tag text is turned back into bytes with the ANSI code page and re-read
                    // as UTF-8, so a UTF-8 title read as ANSI, such as "Ã¡" for "á", comes out
                    // right.
                    var bytes = System.Text.Encoding.Default.GetBytes(tag);
                    tag = Encoding.GetEncoding("utf-8").GetString(bytes);

                    if (tag.Contains("StreamUrl="))
                    {
                        // Group 2 is the title: "StreamTitle='Artist - Song';StreamUrl='';" gives
                        // "Artist - Song". Without StreamUrl the greedy match runs to the last
                        // "';" in the tag.
                        FullTitle = Regex.Match(tag, "(StreamTitle=')(.*)(';)(StreamUrl=)").Groups[2].Value.Trim();
                    }
                    else
                    {
                        FullTitle = Regex.Match(tag, "(StreamTitle=')(.*)(';)").Groups[2].Value.Trim();
                    }
                    if (tag.Contains(";StreamNext="))
                    {
                        // Removes the separator that a StreamNext field leaves inside the captured
                        // title.
                        FullTitle = FullTitle.Replace("';StreamNext='", "");
                    }


                    // The window title is only rewritten when it changes; an empty stream title
                    // falls back to the list name.
                    if (Title != FullTitle + " - Tandem Rádió")
                    {
                        if (FullTitle != "")
                        {
                            Title = FullTitle + " - Tandem Rádió";
                        }
                        else
                        {
                            Title = ListName + " - Tandem Rádió";
                        }
                    }
                }
                #endregion

                // Streams that send no metadata get the ICY station name as the window title.
                if (tagsMeta == null)
                {
                    Title = icyname + " - Tandem Rádió";
                }

                // Meta adatok infói kiírása
                #region Write Text

                #region tagsHTTP

                if (tagsHTTP != null)
                {
                    #region For


                    for (int i = 0; i <= tagsHTTP.Length - 1; i++)
                    {
                        // Header bytes are re-read as ISO-8859-2 (Central European) text before
                        // matching.
                        var bytes1 = System.Text.Encoding.Default.GetBytes(tagsHTTP[i]);
                        tagsHTTP[i] = Encoding.GetEncoding("iso-8859-2").GetString(bytes1);

                        if (tagsHTTP[i].Contains("icy-name"))
                        {
                            icyname = tagsHTTP[i].Replace("icy-name:", "");
                        }

                        if (tagsHTTP[i].Contains("icy-description"))
                        {
                            icydescription = tagsHTTP[i].Replace("icy-description:", "");
                        }
                        if (tagsHTTP[i].Contains("icy-genre"))
                        {
                            icygenere = tagsHTTP[i].Replace("icy-genre:", "");
                        }
                        if (tagsHTTP[i].Contains("icy-url"))
                        {
                            icyurl = tagsHTTP[i].Replace("icy-url:", "");

                        }
                        if (tagsHTTP[i].Contains("icy-br"))
                        {
                            // "icy-br:128" leaves "128", which shows as "128 kbps" on the sources
                            // button.
                            icyBitrate = tagsHTTP[i].Replace("icy-br:", "");
                        }
                    }

                    #endregion


                    #region Elindítjuk a időzítőt | dispatcherTimer.Start();
                    // The buffer DSP is set once on each channel; a new channel (another
                    // station) gets its own, and the freed channel's DSP goes with it.
                    if (_bufferStream == null || _bufferStream.ChannelHandle != stream)
                    {
                        _bufferStream = new DSP_BufferStream();
                        _bufferStream.ChannelHandle = stream;
                        _bufferStream.DSPPriority = -4000;
                        _bufferStream.Start();
                    }
                    // Playback update period in milliseconds.
                    Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_UPDATEPERIOD, 200);

                    TimeElapsed = stopWatch.Elapsed;
                    // Only minutes and seconds are shown, so 83 seconds reads 01:23 and 1 h 2 min
                    // 5 s reads 02:05.
                    StatusLb.Content = "Lejátszás (" + TimeElapsed.ToString(@"mm\:ss") + ")";




                    #endregion
                }
                #endregion

                // The "#" format rounds to whole numbers, so 87.4 shows 87%, while 0 gives an
                // empty string and shows only "%".
                BufferInfoLb.Content = BufferLng + " " + string.Format("{0}%", bassEngine.progress.ToString("#"));

                #endregion





                SourcesBt.Label = icyBitrate + " kbps";

                #region Icon "Replace"

                // NotifyIcon.Text is limited to 63 characters, so longer titles are cut to 62.
                string trayTitle = FullTitle;

                if (FullTitle.Length > 63)
                {

                    trayTitle = FullTitle.Substring(0, 62);
                }

                // Compares the cut title with the tray text, so the balloon appears once per new
                // title rather than on every poll.
                if (trayTitle != notifier.Text)
                {
                    #region Értesítő

                    if (ToolTipEnable == true)
                    {
                        if (FullTitle != "")
                        {
                            notifier.ShowBalloonTip(10, "Tandem Rádió", FullTitle, System.Windows.Forms.ToolTipIcon.Info);
                        }

                    }

                    notifier.Text = trayTitle;

                    #endregion
                }

                #endregion
            }

            #endregion

            #region Hátralévő idő
            // Called on every poll tick, so the countdown only advances while the poll timer runs.
            remainTimer();
            #endregion
        }

        /// <summary>
        /// Reads the first table of the XML as a DataSet, with DTDs prohibited, and maps columns by
        /// position: 0 name, 1 location, 2 genre, 3 URL. The row whose URL equals lastStation gives
        /// ListName.
        /// </summary>
        private void LoadRadioStations(string pathxml)
        {
            #region radiolist.xml betöltés- internetrádiók
            if (pathxml != null)
            {
                var stations = new DataSet("StationsDataSet");
                var readerSettings = new System.Xml.XmlReaderSettings { DtdProcessing = System.Xml.DtdProcessing.Prohibit, XmlResolver = null };
                using (var reader = System.Xml.XmlReader.Create(pathxml, readerSettings))
                {
                    stations.ReadXml(reader);
                }
                var stationList = new List<Stations>();
                for (var i = 0; i < stations.Tables[0].Rows.Count; i++)
                {
                    var row = stations.Tables[0].Rows[i];
                    stationList.Add(new Stations { RadioName = row[0].ToString(), Location = row[1].ToString(), Genre = row[2].ToString(), URL = row[3].ToString() });
                    ListLv.ItemsSource = stationList;

                    if (row[3].ToString() == lastStation)
                    {
                        ListName = row[0].ToString();
                    }
                }
                #region Szűrés + mennyiség

                // The filter and default sort go on the default view, which ListLv.Items and the
                // back and next buttons also see.
                CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(ListLv.ItemsSource);
                view.Filter = StationFilter;

                // Shows the total row count, not the filtered count.
                FoundNumberLb.Content = CountLng + " " + stations.Tables[0].Rows.Count;
                #endregion

                // Default order is by name; a header click replaces it through Sort.
                view.SortDescriptions.Add(new SortDescription("RadioName", ListSortDirection.Ascending));
            }
            #endregion
        }

        /// <summary>
        /// Case-insensitive substring match on the name, so "jazz" keeps "Smooth Jazz"; an empty
        /// filter keeps every station.
        /// </summary>
        private bool StationFilter(object item)
        {
            if (String.IsNullOrEmpty(FilterCb.Text))
                return true;
            else
                return ((item as Stations).RadioName.IndexOf(FilterCb.Text, StringComparison.OrdinalIgnoreCase) >= 0);
        }

        private void FilterCb_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Refresh re-runs StationFilter over the whole list.
            CollectionViewSource.GetDefaultView(ListLv.ItemsSource).Refresh();
        }

        private void Updates_RadioStationDownEnd()
        {
            // When the station update finishes, the list is reloaded from the Configs copy.
            LoadRadioStations("Configs\\stations.xml");
        }

        /// <summary>
        /// Order matters: the station list loads first, which sets ListName, then the engine and
        /// stopwatch are set, since Play needs both.
        /// </summary>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            #region radiolist.xml letöltése frissítésekből
            Updates.RadioStationDownEnd += Updates_RadioStationDownEnd;
            Updates.UpdateRadio(ini.IniReadValue("Updates", "RadioStations"));
            // Looks for the station file in Stations, then Configs, then the working directory.
            if (File.Exists("Stations\\stations.xml"))
            {
                LoadRadioStations("Stations\\stations.xml");
            }
            else if (File.Exists("Configs\\stations.xml"))
            {
                LoadRadioStations("Configs\\stations.xml");
            }
            else
            {
                LoadRadioStations("stations.xml");
            }
            #endregion
            bassEngine = BassEngine.Instance;

            stopWatch = new Stopwatch();

            LoadBlueTheme();

            RecPulse.Visibility = Visibility.Collapsed;


            // stream is still 0 here, because only the poll timer copies the engine handle.
            Bass.BASS_ChannelSetAttribute(stream, BASSAttribute.BASS_ATTRIB_VOL, (float)VolumeSl.Value / 100); //set channel volume


            #region ha végigfut a dispatcherTimer akkor Lejátszás...

            // Starts the station restored from the INI at once; with no saved URL the connection
            // attempt fails and shows an error status.
            Play();
            IsPlay = true;
            StatusLb.Content = "Csatlakozás...";
            #endregion

            #region időzítő




            // The sleep timer gets its handler here but starts only when the timer dialog enables
            // it.
            RecordingScheduleTimer.Tick += RecordingTimer_Tick;

            #endregion

            #region Értesítés

            // The notification preference is read after the handlers are wired, so setting the
            // checkbox writes the same value back. A missing entry leaves notifications off.
            ToolTipEnable = Boolean.TryParse(ini.IniReadValue("Radio", "Notify"), out bool notify) && notify;
            // Setting IsChecked raises the matching checkbox handler, which writes the same value
            // back and sets ToolTipEnable again.
            tipsTray.IsChecked = ToolTipEnable;

            #endregion
        }

        #region Colors

        private void LoadBlueTheme()
        {

            // Fixed blue colours for the spectrum bars and peaks.
            spectrumAnalyzer.PeakBrush = new SolidColorBrush(Color.FromRgb(97, 180, 207));
            spectrumAnalyzer.BarBrush = new LinearGradientBrush(Color.FromRgb(2, 78, 104), Color.FromRgb(6, 121, 159), new Point(0, 1), new Point(0, 0));
        }
        #endregion

        private void Window_MouseWheel(object sender, MouseWheelEventArgs e)
        {
            // Delta is 120 per wheel notch, so with a SmallChange of 0.1 one notch moves the
            // slider by 6; the slider keeps the value within its range.
            VolumeSl.Value += VolumeSl.SmallChange * e.Delta / 2;
            e.Handled = true;
        }

        /// <summary>
        /// Stops the channel, saves station and volume, then raises TextAvailable, which is invoked
        /// without a null check and so needs a subscriber.
        /// </summary>
        private void Window_Closed(object sender, EventArgs e)
        {
            StopPlayback();
            #region Beállítások írása

            ini.IniWriteValue("Radio", "LastStation", lastStation);
            ini.IniWriteValue("Radio", "Volume", Volume.ToString());

            #endregion


            TextAvailable();
        }

        private void MuteBt_Click(object sender, RoutedEventArgs e)
        {
            MuteOnOff();
        }

        /// <summary>
        /// Starts or stops recording to a file named after the current title, in a folder named
        /// after the station.
        /// </summary>
        private void RecBt_Click(object sender, RoutedEventArgs e)
        {
            #region Felvétel

            if (IsRec == false)
            {
                // Recordings go into a subfolder named after the station in the list. When
                // ListName is empty they land directly in the CalbeRio folder.
                if (System.IO.Directory.Exists(MusicPath + "\\CalbeRio\\" + ListName + "\\") == false)
                {
                    System.IO.Directory.CreateDirectory(MusicPath + "\\CalbeRio\\" + ListName + "\\");
                }

                if (FullTitle != "")
                {
                    // FullTitle itself is overwritten with the cleaned text; the next poll
                    // re-parses it from the metadata.
                    FullTitle = FullTitle.Replace("\\", "-");
                    FullTitle = FullTitle.Replace("/", "-");
                    foreach (char invalidChar in Path.GetInvalidFileNameChars())
                    {
                        FullTitle = FullTitle.Replace(invalidChar.ToString(), "-");
                    }

                    // Existing names get a counter: if "Song.mp3" exists, "Song(1).mp3" is tried,
                    // then "Song(2).mp3", until a free name is found.
                    int Counter = 1;
                    var newFilePath = MusicPath + "\\CalbeRio\\" + ListName + "\\" + FullTitle + ".mp3";



                    string newFullPath = Path.GetFileNameWithoutExtension(newFilePath);

                    while (File.Exists(newFilePath))
                    {
                        string tempFileName = string.Format("{0}({1})", newFullPath, Counter++);
                        newFilePath = Path.Combine(MusicPath + "\\CalbeRio\\" + ListName + "\\", tempFileName + ".mp3");
                    }

                    bassEngine.RecordFileName = newFilePath;
                }
                else
                {
                    // Without a title the recording goes to one fixed file name directly in the
                    // CalbeRio folder.
                    bassEngine.RecordFileName = MusicPath + @"\CalbeRio\Nevtelen.mp3";
                }

                // The engine must have RecordFileName set before Rec(true) is called.
                bassEngine = BassEngine.Instance;
                bassEngine.Rec(true);
                IsRec = true;

                Storyboard StoryBoard = (Storyboard)FindResource("Pulse");
                StoryBoard.Begin();
                RecPulse.Visibility = Visibility.Visible;


            }
            else if (IsRec == true)
            {
                bassEngine.Rec(false);
                IsRec = false;
                Storyboard StoryBoard = (Storyboard)FindResource("Pulse");
                StoryBoard.Stop();
                RecPulse.Visibility = Visibility.Collapsed;
                RecBt.IsChecked = false;
            }
            #endregion
        }

        /// <summary>
        /// Window_Closed also raises TextAvailable, so subscribers receive it twice on this path.
        /// </summary>
        private void ExitRibbonMenu_Click(object sender, RoutedEventArgs e)
        {

            TextAvailable();
            this.Close();
        }

        private void BackScreen_Click(object sender, RoutedEventArgs e)
        {
            if (OnlyRadio == true)
            {
                this.Close();
            }
            else
            {

                TextAvailable();
            }
        }

        private void smallTray_Checked(object sender, RoutedEventArgs e)
        {
            // Stored as "true"/"false", the text that the constructor parses back.
            ini.IniWriteValue("Radio", "Tray", "true");

        }

        private void smallTray_Unchecked(object sender, RoutedEventArgs e)
        {
            ini.IniWriteValue("Radio", "Tray", "false");

        }

        private void tipsTray_Checked(object sender, RoutedEventArgs e)
        {
            ini.IniWriteValue("Radio", "Notify", "true");
            ToolTipEnable = true;
        }

        private void tipsTray_Unchecked(object sender, RoutedEventArgs e)
        {
            ini.IniWriteValue("Radio", "Notify", "false");
            ToolTipEnable = false;
        }

        /// <summary>
        /// Opens the sleep-timer dialog modally; its TimerRec event reports whether the timer was
        /// enabled.
        /// </summary>
        private void timerBt_Click(object sender, RoutedEventArgs e)
        {
            TimerFormRadio frm = new TimerFormRadio();
            frm.Owner = System.Windows.Window.GetWindow(this);

            frm.TimerRec += timerFrm_Events;

            frm.ShowDialog();


        }

        /// <summary>
        /// Uses RecordingTime as the full delay, so 00:30:00 fires after thirty minutes and that
        /// text appears on the label.
        /// </summary>
        private void timerFrm_Events(bool IsTimerRecord)
        {
            IsTimer = IsTimerRecord;
            RecordingScheduleTimer.Interval = RecordingTime;




            if (IsTimerRecord == true)
            {
                timerBt.IsChecked = true;
                TimerSettingLb.Content = RecordingScheduleTimer.Interval.ToString();
                RecordingScheduleTimer.Start();
            }
            else
            {
                timerBt.IsChecked = false;
                RecordingScheduleTimer.Stop();
            }

        }

        /// <summary>
        /// Ends recording, stops the channel and disables the sleep timer, then calls PlayStop;
        /// while playing, IsPlay is still true here, so PlayStop takes its stop branch and resets
        /// the status and icon.
        /// </summary>
        private void RecordingTimer_Tick(object sender, EventArgs e)
        {

            TimerSettingLb.Content = RecordingScheduleTimer.Interval.ToString();

            #region Felvétel

            if (IsRec == true)
            {
                bassEngine.Rec(false);
                IsRec = false;
                Storyboard StoryBoard = (Storyboard)FindResource("Pulse");
                StoryBoard.Stop();
                RecPulse.Visibility = Visibility.Collapsed;
                RecBt.IsChecked = false;
            }

            #endregion



            #region Ez Return


            StopPlayback();
            IsTimer = false;
            timerBt.IsChecked = false;
            RecordingScheduleTimer.Stop();

            PlayStop();

            #endregion

        }

        /// <summary>
        /// Subtracts one second per poll, so 00:30:00 shows 00:29:59 after the next tick; with no
        /// timer set, the label shows zero.
        /// </summary>
        private void remainTimer()
        {
            if (IsTimer == true)
            {
                RecordingTime = RecordingTime - new TimeSpan(0, 0, 1);
                TimerSettingLb.Content = RecordingTime.ToString();
            }
            else
            {
                TimerSettingLb.Content = "0:00:00";
            }

        }

        /// <summary>
        /// Hides the window when it is minimized with the tray option on; the tray icon's
        /// double-click restores it.
        /// </summary>
        private void Window_StateChanged(object sender, EventArgs e)
        {
            if (this.WindowState == WindowState.Minimized)
            {

                if (smallTray.IsChecked == true)
                {
                    notifier.Visible = true;
                    this.Visibility = Visibility.Hidden;

                }
            }
        }

        /// <summary>
        /// Restores a hidden window to normal size, or hides a visible one.
        /// </summary>
        void notifier_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            if (this.Visibility == System.Windows.Visibility.Hidden)
            {
                this.Visibility = System.Windows.Visibility.Visible;

                Show();

                this.WindowState = WindowState.Normal;
            }
            else if (this.Visibility == System.Windows.Visibility.Visible)
            {
                this.Visibility = System.Windows.Visibility.Hidden;

            }
        }


        #region Sort

        /// <summary>
        /// Last sorted header and its direction, kept so a second click on the same header reverses
        /// the order.
        /// </summary>
        GridViewColumnHeader _lastHeaderClicked = null;
        ListSortDirection _lastDirection = ListSortDirection.Ascending;

        /// <summary>
        /// The first click on a column sorts ascending and each further click on it flips the
        /// direction; padding headers are ignored.
        /// </summary>
        void GridViewColumnHeaderClickedHandler(object sender, RoutedEventArgs e)
        {
            GridViewColumnHeader headerClicked = e.OriginalSource as GridViewColumnHeader;
            ListSortDirection direction;

            if (headerClicked != null)
            {
                if (headerClicked.Role != GridViewColumnHeaderRole.Padding)
                {
                    if (headerClicked != _lastHeaderClicked)
                    {
                        direction = ListSortDirection.Ascending;
                    }
                    else
                    {
                        if (_lastDirection == ListSortDirection.Ascending)
                        {
                            direction = ListSortDirection.Descending;
                        }
                        else
                        {
                            direction = ListSortDirection.Ascending;
                        }
                    }

                    Binding columnBinding = headerClicked.Column.DisplayMemberBinding as Binding;
                    // Sorts by the column's binding path, or by its header text when the path is
                    // null.
                    string sortBy = columnBinding.Path.Path ?? headerClicked.Column.Header as string;

                    Sort(sortBy, direction);

                    if (direction == ListSortDirection.Ascending)
                    {
                        headerClicked.Column.HeaderTemplate =
                          Resources["HeaderTemplateArrowUp"] as DataTemplate;
                    }
                    else
                    {
                        headerClicked.Column.HeaderTemplate =
                          Resources["HeaderTemplateArrowDown"] as DataTemplate;
                    }

                    // Remove arrow from previously sorted header  
                    if (_lastHeaderClicked != null && _lastHeaderClicked != headerClicked)
                    {
                        // Only the current sort column keeps an arrow template.
                        _lastHeaderClicked.Column.HeaderTemplate = null;
                    }


                    _lastHeaderClicked = headerClicked;
                    _lastDirection = direction;
                }
            }
        }

        private void Sort(string sortBy, ListSortDirection direction)
        {
            ICollectionView dataView =
              CollectionViewSource.GetDefaultView(ListLv.ItemsSource);

            // Clearing first makes the clicked column the only sort key, replacing the default
            // name sort.
            dataView.SortDescriptions.Clear();
            SortDescription sd = new SortDescription(sortBy, direction);
            dataView.SortDescriptions.Add(sd);
            dataView.Refresh();
        }

        #endregion

        /// <summary>
        /// Walks the view in its sorted and filtered order, finds the playing URL and plays the
        /// item before it; at the first item, or when the URL is not listed, nothing happens.
        /// </summary>
        private void BackBt_Click(object sender, RoutedEventArgs e)
        {
            for (int i = 0; i < ListLv.Items.Count; i++)
            {
                ListviewObject = (Stations)ListLv.Items[i];

                if (server == ListviewObject.URL)
                {
                    if (i > 0)
                    {
                        ListviewObject = (Stations)ListLv.Items[i - 1];
                        PlayStation(ListviewObject);
                    }

                    break;
                }
            }

        }

        /// <summary>
        /// Same walk as BackBt_Click, playing the item after the current one; at the last item
        /// nothing happens.
        /// </summary>
        private void NextBt_Click(object sender, RoutedEventArgs e)
        {

            for (int i = 0; i < ListLv.Items.Count; i++)
            {
                ListviewObject = (Stations)ListLv.Items[i];

                if (server == ListviewObject.URL)
                {
                    if (i < ListLv.Items.Count - 1)
                    {
                        ListviewObject = (Stations)ListLv.Items[i + 1];
                        PlayStation(ListviewObject);
                    }
                    break;
                }
            }

        }
    }
}
