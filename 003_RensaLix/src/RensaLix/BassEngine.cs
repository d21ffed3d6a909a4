/*
 * Wraps the BASS audio library as one shared player for internet streams, and reports play, pause
 * and stop state through property change notifications so a WPF view can bind to it. The instance
 * is built on first access, which initializes BASS against the application's main window, so that
 * window must already exist. OpenURL must run before Play: it stops and frees any earlier stream,
 * creates a new one whose downloaded bytes pass through Recording, and enables playing. Play,
 * Pause and Stop update the CanPlay, CanPause, CanStop and IsPaused flags, and a dispatcher timer
 * started by playback samples download progress.
 */
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Windows;
using Un4seen.Bass;
using System.Windows.Interop;
using System.Timers;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.IO;

namespace RensaLix
{
    public class BassEngine : INotifyPropertyChanged
    {
        #region singleton

        static BassEngine instance;
        private BassEngine()
        {
            Initialize();
        }
        /// <summary>
        /// Built lazily on the first read; because the constructor initializes BASS, that first
        /// read also needs Application.Current.MainWindow to be set.
        /// </summary>
        public static BassEngine Instance
        {
            get
            {
                if (instance == null)
                    instance = new BassEngine();
                return instance;
            }
        }

        #endregion

        #region privates

        private int streamHandle;
        private bool canPlay;
        private bool canPause;
        private bool isPaused;
        private bool canStop;
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Held in a field so the callback delegate handed to native BASS stays reachable while the
        /// stream may still call it; a delegate referenced only by native code can be garbage
        /// collected.
        /// </summary>
        public DOWNLOADPROC _myDownloadProc;
        #endregion

        #region public funcs

        /// <summary>
        /// ApplicationIdle priority means ticks are handled only after the dispatcher finishes
        /// higher-priority work such as input and rendering; playback starts it and Stop stops it.
        /// </summary>
        private DispatcherTimer streamTimer = new DispatcherTimer(DispatcherPriority.ApplicationIdle);
        private long channelLength = 0;

        /// <summary>
        /// This is to be called when user Stops item
        /// </summary>
        public void Stop()
        {
            // Progress sampling stops before the channel is halted. The flags are set even when
            // there is no stream, which leaves Play enabled and Pause and Stop disabled.
            streamTimer.Stop();
            if (ActiveStreamHandle != 0)
            {
                Bass.BASS_ChannelStop(ActiveStreamHandle);

            }
            IsPaused = true;
            CanStop = false;
            CanPlay = true;
            CanPause = false;

        }

        /// <summary>
        /// This is to be called when user Pauses item
        /// </summary>
        public void Pause()
        {
            // Does nothing unless playing and pausable, so a second Pause is ignored; Play later
            // resumes the channel from the paused position.
            if (!IsPaused && CanPause)
            {
                Bass.BASS_ChannelPause(this.ActiveStreamHandle);

                IsPaused = true;
                CanPlay = true;
                CanPause = false;
            }
        }

        /// <summary>
        /// This is to be called when user presses "Play" button
        /// </summary>
        public void Play()
        {


            // The flags below are set after PlayCurrentStream whether or not BASS started the
            // channel; a failed start only writes the BASS error code to debug output.
            if (CanPlay)
            {
                PlayCurrentStream();





                IsPaused = false;
                CanPause = true;
                CanPlay = false;
                CanStop = true;

            }
        }

        /// <summary>
        /// Holds the same handle as ActiveStreamHandle after a successful OpenURL; the progress
        /// tick and the volume setting read this field.
        /// </summary>
        public int stream = 0;
        /// <summary>
        /// Download percentage written by each timer tick.
        /// </summary>
        public float progress = 0;

        public bool OpenURL(string path)
        {
            // Stop runs first so the old channel is silent and the timer halted before the old
            // handle is freed.
            Stop();

            if (ActiveStreamHandle != 0)
                Bass.BASS_StreamFree(ActiveStreamHandle);

            _myDownloadProc = new DOWNLOADPROC(Recording);

            // Set before the stream is created so they apply to it: playlist URLs are followed by
            // BASS_StreamCreateURL, and the playback buffer is 200 ms.
            Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_NET_PLAYLIST, 1);
            Bass.BASS_SetConfig(BASSConfig.BASS_CONFIG_BUFFER, 200);

            // Offset 0 starts at the beginning and every downloaded chunk is passed to Recording;
            // a return of 0 means BASS could not open the URL.
            int s = Bass.BASS_StreamCreateURL(path, 0, BASSFlag.BASS_DEFAULT, _myDownloadProc, IntPtr.Zero);

            if (s != 0)
            {
                ActiveStreamHandle = s;
                ChannelLength = Bass.BASS_ChannelGetLength(ActiveStreamHandle);

                CanPlay = true;
                stream = s;
                return true;
            }
            else
            {
                ActiveStreamHandle = 0;
                CanPlay = false;
                return false;
            }
        }





        #endregion

        #region private
        private void Initialize()
        {

            IsPaused = true;
            Window win = Application.Current.MainWindow;
            WindowInteropHelper wih = new WindowInteropHelper(win);
            streamTimer.Tick += new EventHandler(streamTimer_Tick);
            // Device -1 selects the default output at 44100 Hz, with the main window handle given
            // to BASS as its window.
            if (Bass.BASS_Init(-1, 44100, BASSInit.BASS_DEVICE_SPEAKERS, wih.Handle))// For default device use -1
            {


                // A return of 0 means the plugin did not load.
                int aacPlugin = Bass.BASS_PluginLoad("bass_aac.dll");
                BASS_INFO info = new BASS_INFO();
                Bass.BASS_GetInfo(info);
                Debug.WriteLine(info.ToString());
                BASS_PLUGININFO plugInfo = Bass.BASS_PluginGetInfo(aacPlugin);
                // With the plugin not loaded there is no plugin info to list.
                if (plugInfo != null)
                foreach (var item in plugInfo.formats)
                {
                    Debug.WriteLine("Type={0}, Name={1}, Exts={2}", item.ctype, item.name, item.exts);
                }
            }
            else
            {
                // Without working BASS output the user is told and the main window is closed.
                MessageBox.Show(win, "Bass initialization error!");
                win.Close();
            }
        }

        void streamTimer_Tick(object sender, EventArgs e)
        {
            // Percentage of the end file position that the buffer position has reached; for
            // example, a buffer position of 50,000 with an end of 200,000 gives 100 × 50,000 /
            // 200,000 = 25, and multiplying by 100f first keeps the fraction.
            long end = Bass.BASS_StreamGetFilePosition(stream, BASSStreamFilePosition.BASS_FILEPOS_END);
            long dl = Bass.BASS_StreamGetFilePosition(stream, BASSStreamFilePosition.BASS_FILEPOS_BUFFER);
            progress = 100f * dl / end;
        }

        public float Volume = 1;
        private void PlayCurrentStream()
        {
            // Restart false continues a paused channel from its position instead of starting over.
            if (ActiveStreamHandle != 0 && Bass.BASS_ChannelPlay(ActiveStreamHandle, false))
            {
                BASS_CHANNELINFO bci = new BASS_CHANNELINFO();
                Bass.BASS_ChannelGetInfo(ActiveStreamHandle, bci);

                
                // Progress sampling starts only once the channel is actually playing.
                streamTimer.Start();

                Bass.BASS_ChannelSlideAttribute(2, BASSAttribute.BASS_ATTRIB_VOL, 0f, 1000);
                // Applies the Volume field, 1 by default, to the channel held in stream.
                Bass.BASS_ChannelSetAttribute(stream, BASSAttribute.BASS_ATTRIB_VOL, Volume);
            }
            else
            {
                Debug.WriteLine("Error={0}", Bass.BASS_ErrorGetCode());
            }
        }

        /// <summary>
        /// Raises the event only when there is at least one subscriber.
        /// </summary>
        private void NotifyPropertyChanged(String info)
        {

            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
        private void TrackEnded()
        {
            this.Stop();
        }
        #endregion
        #region public properties
        public int ActiveStreamHandle
        {
            get { return streamHandle; }
            protected set
            {
                // Notifies only on an actual change, so writing the same value again, as a second
                // Stop does, raises no event; the other properties follow the same pattern.
                int oldActiveStreamHandle = this.streamHandle;
                streamHandle = value;
                if (oldActiveStreamHandle != this.streamHandle)
                    NotifyPropertyChanged("ActiveStreamHandle");
            }
        }
        public bool CanPlay
        {
            get { return canPlay; }
            protected set
            {
                bool oldCanPlay = this.canPlay;
                canPlay = value;
                if (oldCanPlay != this.canPlay)
                    NotifyPropertyChanged("CanPlay");
            }
        }

        public bool CanPause
        {
            get { return canPause; }
            protected set
            {
                bool oldCanPause = this.canPause;
                canPause = value;
                if (oldCanPause != this.canPause)
                    NotifyPropertyChanged("CanPause");
            }
        }

        public bool CanStop
        {
            get { return canStop; }
            protected set
            {
                bool oldCanStop = this.canStop;
                canStop = value;
                if (oldCanStop != this.canStop)
                    NotifyPropertyChanged("CanStop");
            }
        }
        public bool IsPaused
        {
            get { return isPaused; }
            protected set
            {
                bool oldIsPaused = this.isPaused;
                isPaused = value;
                if (oldIsPaused != this.isPaused)
                    NotifyPropertyChanged("IsPaused");
            }
        }
        public long ChannelLength
        {
            get { return channelLength; }
            protected set
            {
                long oldChannelLength = this.channelLength;
                channelLength = value;
                if (oldChannelLength != this.channelLength)
                    NotifyPropertyChanged("ChannelLength");
            }
        }




        #endregion

        public bool Reccing = false;

        /// <summary>
        /// Only sets the flag; the file is opened or closed on the next download callback, so
        /// nothing happens until BASS delivers more data.
        /// </summary>
        public void Rec(bool StartStop)
        {
            Reccing = StartStop;
        }

        private FileStream _fs = null;
        private byte[] _data;

        public string RecordFileName = "output.mp3";
        /// <summary>
        /// Called by BASS for each downloaded chunk, and with a null buffer when the download ends;
        /// chunks are written only while Reccing is true.
        /// </summary>
        public void Recording(IntPtr buffer, int length, IntPtr user)
        {
            // start or stop
            if (Reccing)
            {
                if (_fs == null)
                {
                    // create recording file, or go on at the end of one of the same name, so an
                    // earlier recording is neither overwritten nor left with stale bytes
                    _fs = new FileStream(RecordFileName, FileMode.Append);
                }
                // A null buffer marks the end of the download, so the file is flushed and closed;
                // a later recording opens it again.
                if (buffer == IntPtr.Zero)
                {
                    _fs.Flush();
                    _fs.Close();
                    _fs = null;
                }
                else
                {

                    // copy the data
                    if (_data == null || _data.Length < length)
                        _data = new byte[length];
                    // The copy buffer only grows: a first 4,096-byte chunk allocates 4,096 bytes,
                    // and a later 2,048-byte chunk reuses that array and writes only its first
                    // 2,048 bytes.
                    Marshal.Copy(buffer, _data, 0, length);
                    _fs.Write(_data, 0, length);
                }
            }

            // Switching Reccing off closes the file at the next callback, so a recording ends on a
            // chunk boundary.
            if (!Reccing && _fs != null)
            {
                _fs.Close();
                _fs = null;
            }
        }
    }
}
