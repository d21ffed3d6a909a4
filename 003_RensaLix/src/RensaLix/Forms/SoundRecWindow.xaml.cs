/*
 * Records audio from a chosen WASAPI endpoint into a temporary MP3 file, then lets the user save
 * it under a chosen name. The constructor and Window_Loaded read Settings.ini, list the active
 * endpoints into its Devices section and pick RecDevice, while a 10 ms dispatcher timer drives the
 * two peak meters. A recording start wires each captured buffer through a BufferedWaveProvider,
 * channel multiplexer and resampler into a LameMP3FileWriter. A later record click, once data has
 * been written, opens the save dialog. Pausing detaches the DataAvailable handler while capture
 * keeps running, a scheduled timer can stop and save on its own, and a tray icon can hide or show
 * the window.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using Ini;
using NAudio.Lame;
using NAudio.CoreAudioApi;
using NAudio.Wave;
using NAudio.Wave.SampleProviders;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using SaveFileDialog = Microsoft.Win32.SaveFileDialog;
using Reflection = System.Reflection;
using Diagnostics = System.Diagnostics;
using Microsoft.Win32;
using System.Threading;

namespace RensaLix.Forms
{
    public partial class SoundRecWindow : Window
    {
        public SoundRecWindow()
        {
            InitializeComponent();
            // An empty or non-integer Bitrate entry leaves the default of 192, because the parse
            // error is swallowed.
            try
            {
                if (ini.IniReadValue("SoundRec", "Bitrate") != "")
                    Bitrate = int.Parse(ini.IniReadValue("SoundRec", "Bitrate"));
            }
            catch (Exception)
            {
                
            }
            // Start VolumeMeter Timer
            VolumeMeter.Tick += VolumeMeterTimer_Tick;
            // DispatcherTimer ticks on the UI thread, so the handler can set the meters directly;
            // it starts before any device is chosen and falls back to the default render endpoint
            // meanwhile.
            VolumeMeter.Interval = new TimeSpan(0, 0, 0, 0, 10);
            VolumeMeter.Start();

            // A double-click on the tray icon toggles the window between hidden and visible.
            notifier.MouseDoubleClick += notifier_MouseDown;

            #region Icon
            var Image2 = new BitmapImage();
            Image2.BeginInit();
            Image2.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/soundrec.png");
            Image2.EndInit();

            // NotifyIcon needs a GDI+ icon, so the WPF image is converted and shrunk to 16x16
            // before taking its HICON.
            System.Drawing.Bitmap bitmap = BitmapImage2Bitmap(Image2);
            System.Drawing.Bitmap smallImage = (System.Drawing.Bitmap)bitmap.GetThumbnailImage(16, 16, null, System.IntPtr.Zero);
            smallImage.MakeTransparent();

            var NotifierIcon = System.Drawing.Icon.FromHandle(smallImage.GetHicon());
            notifier.Icon = NotifierIcon;
            #endregion

            // Timer Tick
            RecordingScheduleTimer.Tick += StoppingTimer_Tick;
        }

        private System.Drawing.Bitmap BitmapImage2Bitmap(BitmapImage bitmapImage)
        {
            // BitmapImage -> memory stream -> BitmapEncoder -> System.Drawing.Image
            using (MemoryStream outStream = new MemoryStream())
            {
                BitmapEncoder enc = new BmpBitmapEncoder();
                enc.Frames.Add(BitmapFrame.Create(bitmapImage));
                enc.Save(outStream);
                // A GDI+ Bitmap built from a stream needs that stream kept open; copying it
                // detaches the result before the using block disposes the MemoryStream.
                System.Drawing.Bitmap TempImg = new System.Drawing.Bitmap(outStream);
                return new System.Drawing.Bitmap(TempImg);
            }
        }

        private void notifier_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
        {
            // Only Hidden and Visible are toggled; a Collapsed window is left as it is.
            if (Visibility == Visibility.Hidden)
            {
                Visibility = Visibility.Visible;
            }
            else if (Visibility == Visibility.Visible)
            {
                Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Raised from Window_Closed after the window has closed.
        /// </summary>
        public event ThisWindowEventHandler EventAvailable;

        public delegate void ThisWindowEventHandler();

        // Rec Variables
        MMDeviceEnumerator devEnum = new MMDeviceEnumerator();
        DispatcherTimer VolumeMeter = new DispatcherTimer();
        DispatcherTimer RecordingTimer = new DispatcherTimer();
        /// <summary>
        /// Set only in waveSource_DataAvailable once a buffer has been written; recBt_Click uses it
        /// to choose between starting and saving.
        /// </summary>
        Boolean isStartRec = false;
		/// <summary>
		/// True while waveSource_DataAvailable is detached, so captured audio is dropped.
		/// </summary>
		Boolean isPauseRec = false;
        string temp = System.IO.Path.GetTempPath();
        string TempRecordFile = "";
        string Extension = ".mp3";
        string docs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        int Bitrate = 192;

        /// <summary>
        /// Folder of the running assembly; Settings.ini is read and written there.
        /// </summary>
        private static string RootPath =
            System.IO.Path.GetDirectoryName(Reflection.Assembly.GetExecutingAssembly().Location);

        Ini.IniFile ini = new Ini.IniFile(RootPath + @"\Settings.ini");

        NotifyIcon notifier = new NotifyIcon();

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // ProgressBar 0 selects the W7Progressbar style and 1 the VolumeMeter style for both
            // meters; any other value leaves their styles unchanged.
            if (ini.IniReadValue("SoundRec", "ProgressBar") != "")
            {
                int ProgressBarID = int.Parse(ini.IniReadValue("SoundRec", "ProgressBar"));
                var W7ProgressBar = FindResource("W7Progressbar") as Style;
            	// This local shadows the VolumeMeter timer field inside this block.
            	var VolumeMeter = FindResource("VolumeMeter") as Style;
                if (ProgressBarID == 0)
             	{
                     VolumeL.ClearValue(StyleProperty);
                     VolumeR.ClearValue(StyleProperty);
                     
                     VolumeR.Style = W7ProgressBar;
                     VolumeL.Style = W7ProgressBar;

                } else
                if (ProgressBarID == 1)
                {
                	VolumeL.ClearValue(StyleProperty);
                    VolumeL.Style = VolumeMeter;
                        
                    VolumeR.ClearValue(StyleProperty);
                    VolumeR.Style = VolumeMeter;
                } 
            	
            }
            #region Devices
            // The Devices section is rewritten on every load so Dev0, Dev1 and so on match the
            // indices of devices, which Settings_Text later indexes with SelectedId; three active
            // endpoints give Dev0 to Dev2.
            ini.DeleteSection("Devices");
            // DataFlow.All lists capture and render endpoints alike; render endpoints are later
            // recorded through loopback.
            devices = devEnum.EnumerateAudioEndPoints(DataFlow.All, DeviceState.Active);
            List<string> names = new List<string>();
            for (int i = 0; i < devices.Count; i++)
            {
                var device = devices[i].FriendlyName;
                ini.IniWriteValue("Devices", "Dev" + i, device);
                names.Add(device);
            }
            #endregion
            #region Get Default Dev ID
            // With no DefaultDevID entry RecDevice stays null until the meter timer picks the
            // default render endpoint.
            if (ini.IniReadValue("SoundRec", "DefaultDevID") != "")
            {
                int id = 0;

                try
                {
                    // A non-numeric value or an index beyond the device list both land in the
                    // catch and fall back to the default render endpoint.
                    id = int.Parse(ini.IniReadValue("SoundRec", "DefaultDevID"));
                    RecDevice = devices[id];
                }
                catch (System.Exception)
                {
                    try
                    {
                        RecDevice = devEnum.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);
                    }
                    catch (System.Exception)
                    {
                    }
                }
            }
            #endregion
        }
        /// <summary>
        /// Capture chain state: the device stream, its raw byte buffer, the converted provider, and
        /// a scratch array sized to one second of converted audio.
        /// </summary>
        private NAudio.Wave.IWaveIn _captureInstance;
        private BufferedWaveProvider captureBuffer;
        private IWaveProvider captureConverted;
        private byte[] convertedData;
        private MMDevice RecDevice;

		/// <summary>
		/// Null until the first recording starts; waveSource_DataAvailable checks it before
		/// writing.
		/// </summary>
		private LameMP3FileWriter wtr;
		private MediaFoundationEncoder wtr2;

		private Stopwatch stopWatch;
        /// <summary>
        /// IDs 0 and 1 set the record button to its stop or record look, 2 and 3 set the pause
        /// button to pause or resume; any other ID loads the images but changes nothing.
        /// </summary>
        private void RecImage(int ID)
        {
            var RecLight = new BitmapImage();
            var StopLight = new BitmapImage();
            var PauseLight= new BitmapImage();
            var PlayLight = new BitmapImage();

            RecLight.BeginInit();
            RecLight.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/rec24_icon.png");
            RecLight.EndInit();

            StopLight.BeginInit();
            StopLight.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/StopIcon.png");
            StopLight.EndInit();

			PauseLight.BeginInit();
            PauseLight.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/PauseIcon.png");
            PauseLight.EndInit();

            PlayLight.BeginInit();
            PlayLight.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/PlayIcon.png");
            PlayLight.EndInit();

            if (ID == 0)
            {
                recimg.Source = StopLight;
                Reclabel.Text = "Leállítás";
            }
            if (ID == 1)
            {
                Reclabel.Text = "Felvétel";
                recimg.Source = RecLight;
            }

			if (ID == 2)
			{
				pauseImg.Source = PauseLight;
			    pauseTxt.Text = "Szünet";
			}
			if (ID == 3)
			{
				pauseImg.Source = PlayLight;
			    pauseTxt.Text = "Folytatás";
			}
				
        }

		private void recBt_Click(object sender, RoutedEventArgs e)
		{
            // In the paused state, including after a cancelled save dialog, a record click resumes
            // by reattaching the handler and restarting the clocks.
            if (isPauseRec)
            {
				_captureInstance.DataAvailable += waveSource_DataAvailable;

				isPauseRec = false;
				VolumeMeter.Start();
				stopWatch.Start();
				RecordingTimer.Start();
				RecImage(0);
            }
            else
            {
                if (!isStartRec)
                {
                    RecImage(0);

					var mediaType = MediaFoundationEncoder.SelectMediaType(
						NAudio.MediaFoundation.AudioSubtypes.MFAudioFormat_MP3, new WaveFormat(16000, 196, 2), 16000);

					var caps = WaveIn.DeviceCount > 0 ? WaveIn.GetCapabilities(0) : new WaveInCapabilities();
					string captureExtractorID = caps.ProductName;
					// Writes each WaveIn device's index and product name to the console.
					for (int i = 0; i < WaveIn.DeviceCount; i++)
					{
						var caps2 = WaveIn.GetCapabilities(i);
						Console.WriteLine("{0}: {1}", i, caps2.ProductName);
					}

					// Capture endpoints use WasapiCapture; a render endpoint is recorded through
					// WasapiLoopbackCapture, capturing what it plays.
					_captureInstance = RecDevice.DataFlow != DataFlow.Render ? new WasapiCapture(RecDevice) { } :
						new WasapiLoopbackCapture(RecDevice);
					var format = _captureInstance.WaveFormat;
					int sampleRate = format.SampleRate;
					int channels = format.Channels;

					// The output rate is clamped to 8000 to 48000 Hz: 96000 becomes 48000, 44100
					// stays as it is.
					if (sampleRate > 48000)
					{
						sampleRate = 48000;
					}
					else if (sampleRate < 8000)
					{
						sampleRate = 8000;
					}
					// More than two device channels are cut down to stereo.
					if (channels > 2)
					{
						channels = 2;
					}

					// The device's samples (32 bits are float) are turned into that format: the first
					// channels kept and the rate converted, e.g. 6 channels at 96000 Hz into 2 at 48000.
					captureBuffer = new BufferedWaveProvider(format.BitsPerSample == 32 ? WaveFormat.CreateIeeeFloatWaveFormat(format.SampleRate, format.Channels) :
						new WaveFormat(format.SampleRate, format.BitsPerSample, format.Channels)) { ReadFully = false };
					// ReadFully = false on the buffer lets this chain return 0 once the buffered
					// bytes are used up, which ends the read loop in waveSource_DataAvailable.
					captureConverted = new SampleToWaveProvider(new WdlResamplingSampleProvider(
						new MultiplexingSampleProvider(new[] { captureBuffer.ToSampleProvider() }, channels), sampleRate));
					format = captureConverted.WaveFormat;
					// One second of converted 32-bit float audio, e.g. 48000 Hz stereo gives 48000
					// × 2 × 4 = 384000 bytes.
					convertedData = new byte[format.AverageBytesPerSecond];

					_captureInstance.DataAvailable += waveSource_DataAvailable;
					
                    _captureInstance.RecordingStopped += audio_Stopped;

                    RecordingTimer.Tick += RecordingTimer_Tick;
                    // A 200 ms tick refreshes the elapsed-time label from stopWatch.
                    RecordingTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
                    Random random = new Random();
                    // Random.Next excludes its upper bound, so the file name number is 1000 to
                    // 9998.
                    int randomID = random.Next(1000, 9999);

                    stopWatch = new Stopwatch();
                    TempRecordFile = temp + "ART" + randomID + ".tmp";

                    // The MP3 writer takes the converted format, not the device's, and Bitrate in
                    // kbps.
                    wtr = new LameMP3FileWriter(TempRecordFile, format, Bitrate);

                    // Capture starts only after the handlers and writer exist, since DataAvailable
                    // writes into wtr.
                    _captureInstance.StartRecording();
                    stopWatch.Start();
                    RecordingTimer.Start();
                    // The scheduled-stop timer runs only if the timer dialog enabled it; its
                    // interval was set in timerFrm_Events.
                    if (IsTimer)
                    {
                        RecordingScheduleTimer.Start();
                    }
                    // HiddenMode "1" sends the window to the tray for the whole recording.
                    if (ini.IniReadValue("SoundRec", "HiddenMode") == "1")
                    {
                        notifier.Visible = true;
                        Visibility = Visibility.Hidden;
                    }
                }
                // isStartRec is set only by waveSource_DataAvailable, so this save branch is
                // reached on a later click after captured data has been written.
                if (isStartRec)
                {
                    SaveFile();
                }
				// The red time label and disabled timer button mark a running recording; SaveFile
				// restores them after a save.
				timeLB.Foreground = Brushes.Red;
				timerBt.IsEnabled = false;
            }
		}

        /// <summary>
        /// Stopping capture before closing the writer flushes the last MP3 frames into the temp
        /// file, and only then is the capture device disposed.
        /// </summary>
        private void AudioRecStop()
        {
            RecImage(1);
            _captureInstance.StopRecording();
            wtr.Close();
            _captureInstance.Dispose();

            notifier.Visible = false;
        }
        
        private void audio_Stopped(object sender, StoppedEventArgs e)
        {
			// The record button returns to its record look only once a writer exists.
			if (wtr != null) 
				RecImage(1);
		}

        private void SaveFile()
        {
            #region GenerateName
            int i = 1;
            string temp = "";
            // The stopwatch is halted while the dialog is open; a cancel leaves it stopped until
            // the user resumes.
            stopWatch.Stop();

            SaveFileDialog sfd = new SaveFileDialog();

            sfd.FileName = "Hangrögzítés";
            sfd.Filter = "MP3 fájlok | *.mp3";
            sfd.DefaultExt = "mp3";
            sfd.InitialDirectory = docs;

            // This local temp shadows the temp-folder field; it holds the default name's full path
            // in Documents.
            temp = System.IO.Path.GetFullPath(sfd.InitialDirectory + "\\" + sfd.FileName + Extension);
            sfd.OverwritePrompt = true;

            var filenameWithoutPath = Path.GetFileNameWithoutExtension(temp);
            var suffixOfPath = temp;
            // If the default name exists, name(1), name(2) and so on are tried in Documents until
            // one is free, and that becomes the suggested name.
            while (File.Exists(suffixOfPath))
            {
                var suffix = String.Format("{0}({1})", filenameWithoutPath, i++);
                suffixOfPath = Path.Combine(docs, suffix + Extension);
                sfd.FileName = suffix;
            }
            #endregion

            // On OK the recording ends and the temp file is copied to the chosen path; on cancel
            // recording is paused instead of stopped.
            if (sfd.ShowDialog() == true)
            {
                AudioRecStop();
                // Saved by hand: the scheduled stop no longer applies to this recording.
                RecordingScheduleTimer.Stop();

                // A chosen file that exists is replaced once the dialog's prompt confirms it.
                File.Copy(TempRecordFile, sfd.FileName, true);
                File.Delete(TempRecordFile);

                isStartRec = false;
                stopWatch.Reset();
                RecImage(1);
                // The label and button reset is queued on the dispatcher rather than run inline.
                Dispatcher.BeginInvoke(
                    (ThreadStart)(() =>
                        {
                            timeLB.Foreground = new SolidColorBrush(Colors.Black);
                            timerBt.IsEnabled = true;
                        }
                        )
                    );
            }
            else
            {
				// Detaching the handler pauses the recording; the record or pause button resumes
				// it.
				_captureInstance.DataAvailable -= waveSource_DataAvailable;
				isPauseRec = true;
				RecImage(2);
			}
        }

        /// <summary>
        /// Each capture block is pushed into captureBuffer, then the converted chain is drained in
        /// chunks of up to one second into the MP3 writer until Read returns 0.
        /// </summary>
        private void waveSource_DataAvailable(object sender, WaveInEventArgs e)
        {
			if (wtr != null)
        	{
        		captureBuffer.AddSamples(e.Buffer, 0, e.BytesRecorded);
        		int converted;
        		while ((converted = captureConverted.Read(convertedData, 0, convertedData.Length)) > 0)
        			wtr.Write(convertedData, 0, converted);
        		isStartRec = true;
        	}
        }

        private void RecordingTimer_Tick(object sender, EventArgs e)
        {
            TimeSpan ts = stopWatch.Elapsed;
            // Elapsed time is shown as hours, minutes and seconds, e.g. 3725 s gives 01:02:05.
            String actTimeStr = String.Format("{0:00}:{1:00}:{2:00}", ts.Hours, ts.Minutes, ts.Seconds);
            timeLB.Content = actTimeStr;

        }

        // VolumeMeter Timer Tick
        private void VolumeMeterTimer_Tick(object sender, EventArgs e)
        {
            // PeakValues are per channel in the 0..1 range.
            if (RecDevice != null)
            {
                // Peak values range 0..1 and are scaled to the 0..100 meter range; a mono device
                // shows its one channel on both meters.
                VolumeL.Value = (int)Math.Round(RecDevice.AudioMeterInformation.PeakValues[0] * 100.0f);
                VolumeR.Value = (int)Math.Round(RecDevice.AudioMeterInformation.PeakValues[Math.Min(1, RecDevice.AudioMeterInformation.PeakValues.Count - 1)] * 100.0f);
                
            }
            else
            {
                try
                {
                    // Failures are ignored, so the default endpoint is tried again on the next
                    // tick.
                    RecDevice = devEnum.GetDefaultAudioEndpoint(DataFlow.Render, Role.Multimedia);

                    VolumeL.Value = (int)Math.Round(RecDevice.AudioMeterInformation.PeakValues[0] * 100.0f);
                    VolumeR.Value = (int)Math.Round(RecDevice.AudioMeterInformation.PeakValues[Math.Min(1, RecDevice.AudioMeterInformation.PeakValues.Count - 1)] * 100.0f);
                }
                catch (System.Exception)
                {
                }
            }
        }
        #region Window Events
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_captureInstance != null)
            {
            // The save prompt appears only while a capture exists and its writer can still write.
            if (wtr.CanWrite)
                {
                    System.Media.SystemSounds.Exclamation.Play();
                    _captureInstance.StopRecording();
                    // The window closes, so the scheduled stop must not fire after it.
                    RecordingScheduleTimer.Stop();

                    // Yes goes through SaveFile, where a cancelled dialog leaves the recording
                    // paused; No closes the writer and deletes the temp file.
                    if (CustomMessageBox.ShowCustomMessageBox("Kívánja menteni a hangfájlon végzett módosításokat?",
                                                             "Hangrögzítő", true) ==
                        System.Windows.Forms.DialogResult.Yes)
                    {
                        SaveFile();
                    }
                    else
                    {
                        wtr.Close();
                        File.Delete(TempRecordFile);
                    }
				}
            }
        }
        #endregion
        #region Btn Clicks

        private void settingsBt_Click(object sender, RoutedEventArgs e)
        {
            var settings = new SoundRecSetting();
            settings.Owner = this;

            // The settings window reports the bitrate text and the selected device index through
            // SettingsChange.
            settings.SettingsChange += Settings_Text;
            settings.Show();
        }

        void Settings_Text(string BitrateText, int SelectedId)
        {
            // SelectedId indexes the devices list built in Window_Loaded; the meter style is then
            // reapplied exactly as at load.
            Bitrate = int.Parse(BitrateText);
            ini.IniWriteValue("SoundRec", "Bitrate", BitrateText);
            RecDevice = devices[SelectedId];
            if (ini.IniReadValue("SoundRec", "ProgressBar") != "")
            {
                int ProgressBarID = int.Parse(ini.IniReadValue("SoundRec", "ProgressBar"));
                var W7ProgressBar = FindResource("W7Progressbar") as Style;
                var VolumeMeter = FindResource("VolumeMeter") as Style;
                if (ProgressBarID == 0)
                {
                    VolumeL.ClearValue(StyleProperty);
                    VolumeR.ClearValue(StyleProperty);

                    VolumeR.Style = W7ProgressBar;
                    VolumeL.Style = W7ProgressBar;

                }
                else
                    if (ProgressBarID == 1)
                    {
                        VolumeL.ClearValue(StyleProperty);
                        VolumeL.Style = VolumeMeter;

                        VolumeR.ClearValue(StyleProperty);
                        VolumeR.Style = VolumeMeter;
                    } 
            }
        }

		private void pauseBt_Click(object sender, RoutedEventArgs e)
		{
			// The stopwatch stops first on both paths and restarts only when resuming; capture
			// itself keeps running while paused.
			stopWatch.Stop();
			if (isPauseRec)
			{
				_captureInstance.DataAvailable += waveSource_DataAvailable;
				isPauseRec = false;
				VolumeMeter.Start();
				stopWatch.Start();
				RecordingTimer.Start();
				RecImage(2);
			} else
			{
				_captureInstance.DataAvailable -= waveSource_DataAvailable;
				isPauseRec = true;
				RecImage(3);
			}
				
		}

        private void timerBt_Click(object sender, RoutedEventArgs e)
        {
            var timerFrm = new TimerForm();
            // The modal timer dialog reports through TimerRec whether the scheduled stop is
            // enabled.
            timerFrm.Owner = GetWindow(this);

            timerFrm.TimerRec += timerFrm_Events;
            timerFrm.ShowDialog();
        }
        /// <summary>
        /// Read as the scheduled-stop interval each time the timer dialog reports.
        /// </summary>
        public static TimeSpan RecordingTime;
        private bool IsTimer = false;

        private void timerFrm_Events(bool IsTimerRecord)
        {
            IsTimer = IsTimerRecord;
            // The interval is copied each time, but the timer only starts when a recording starts
            // with IsTimer set.
            RecordingScheduleTimer.Interval = RecordingTime;
            if (IsTimerRecord)
            {
                timerBt.IsChecked = true;
            }
            else
            {
                timerBt.IsChecked = false;
            }
        }

        DispatcherTimer RecordingScheduleTimer = new DispatcherTimer();

        /// <summary>
        /// Stops the recording, copies the temp file into Documents under a timestamped name, then
        /// closes the window.
        /// </summary>
        private void StoppingTimer_Tick(object sender, EventArgs e)
        {
            // "hh" is the 12-hour clock, so 13:05:09 appears as 01-05-09.
            var thisdate = (DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss"));
            string TempRecFile = docs + "\\IdőzítettFelvétel_" + thisdate + Extension;
            AudioRecStop();

            File.Copy(TempRecordFile, TempRecFile);
            File.Delete(TempRecordFile);

            isStartRec = false;
            stopWatch.Reset();
            RecImage(1);
            RecordingScheduleTimer.Stop();

            Close();
        }
        #endregion

        /// <summary>
        /// Active endpoints filled in Window_Loaded and indexed by DefaultDevID and Settings_Text.
        /// </summary>
        private NAudio.CoreAudioApi.MMDeviceCollection devices;

        private void Window_Closed(object sender, EventArgs e)
        {
            EventAvailable();
        }

        protected override void OnStateChanged(EventArgs e)
        {
            // Minimizing with HiddenMode "1" hides the window and shows the tray icon in its
            // place.
            if (WindowState == WindowState.Minimized)
                if (ini.IniReadValue("SoundRec", "HiddenMode") == "1") 
                { 
                        notifier.Visible = true;
                        Visibility = Visibility.Hidden;
                }
            base.OnStateChanged(e);
        }
    }
}
