/*
 * Shows a small always-open recording panel that reports the length and size of the current
 * recording and lets the user pause, resume, stop or discard it, or save a screenshot of a screen
 * area. When the window loads, one blinking opacity storyboard starts on four elements and a 200
 * ms timer starts copying the recorder's static length and size values into two labels. Stop and
 * discard both pause and stop the recorder, stop the timer, raise ThisFormEvent, stop the blinking
 * and close the window. Discard also deletes the file named in filename. The caller sets PointX,
 * PointY, WndWidth and WndHeight to choose the area that snapshot captures.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using ViennaConv;
using Image = System.Windows.Controls.Image;
using Path = System.Windows.Shapes.Path;

namespace RensaLix.Forms
{
	/// <summary>
	/// Interaction logic for CaptureInfo.xaml
	/// </summary>
	public partial class CaptureInfo : Window
	{
		/// <summary>
		/// Path of the file that delRec_Click deletes. It starts empty, and File.Delete throws on
		/// an empty path, so the caller must set it before the discard button is used.
		/// </summary>
		public string filename = "";

		public DispatcherTimer RecordingTimer = new DispatcherTimer();

		public double PointX;

		public double PointY;

		public double WndHeight;

		public double WndWidth;

		private DoubleAnimation flash;

		public Storyboard myStoryboard;

		public event ThisFormEventHandler ThisFormEvent;

		public CaptureInfo()
		{
			InitializeComponent();
			// Fades opacity from 1.0 to 0.1 in 0.5 s and back again, so each blink lasts 1 s and
			// repeats until the storyboard is stopped.
			flash = new DoubleAnimation
			{
				From = 1.0,
				To = 0.1,
				Duration = TimeSpan.FromSeconds(0.5),
				AutoReverse = true,
				RepeatBehavior = RepeatBehavior.Forever
			};
		}

		/// <summary>
		/// Runs every 200 ms, about five refreshes a second, once capinfoMain_Loaded has started
		/// the timer.
		/// </summary>
		private void RecordingTimer_Tick(object sender, EventArgs e)
		{
			RecordingLenghtText.Content = FFMPEG.AudioRecordLength;
			RecordingSizeText.Content = FFMPEG.AudioRecordFileSize;
		}

		private void stopBt_Click(object sender, RoutedEventArgs e)
		{
			// Pausing before stopping gives the same two-call stop sequence that delRec_Click
			// uses.
			FFMPEG fFMPEG = new FFMPEG();
			fFMPEG.VideoRecPause(resume: false);
			fFMPEG.VideoRecStop();
			RecordingTimer.Stop();
			// Invoked without a null check, so a handler must be attached before this button is
			// pressed.
			this.ThisFormEvent();
			// Stop only works per element because Begin was called with isControllable true.
			// myStoryboard is created in capinfoMain_Loaded, so it is null before the window has
			// loaded.
			myStoryboard.Stop(p1);
			myStoryboard.Stop(p2);
			myStoryboard.Stop(p3);
			myStoryboard.Stop(p4);
			Close();
		}

		private void capinfoMain_Loaded(object sender, RoutedEventArgs e)
		{
			Storyboard.SetTargetProperty(flash, new PropertyPath(UIElement.OpacityProperty));
			myStoryboard = new Storyboard();
			myStoryboard.Children.Add(flash);
			// The same storyboard is started on each element separately, and each one gets its own
			// clock, which stopBt_Click and delRec_Click stop one by one.
			myStoryboard.Begin(p1, isControllable: true);
			myStoryboard.Begin(p2, isControllable: true);
			myStoryboard.Begin(p3, isControllable: true);
			myStoryboard.Begin(p4, isControllable: true);
			// The handler is attached here rather than in the constructor, so a second Loaded
			// event would attach it twice.
			RecordingTimer.Tick += RecordingTimer_Tick;
			RecordingTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
			RecordingTimer.Start();
		}

		public void Pause()
		{
			FFMPEG fFMPEG = new FFMPEG();
			// The button's Tag holds the state and switches between "pause" and "remuse". Any
			// other value makes the method do nothing, and a null Tag throws.
			if (pauseBt.Tag.ToString() == "pause")
			{
				fFMPEG.VideoRecPause(resume: false);
				pauseBt.Tag = "remuse";
				BitmapImage bitmapImage = new BitmapImage();
				bitmapImage.BeginInit();
				// Pack URI into the ViennaResources assembly. The icon shown is the action that
				// the next click will perform.
				bitmapImage.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/remuseIcon.png");
				bitmapImage.EndInit();
				PauseBtI.Source = bitmapImage;
			}
			else if (pauseBt.Tag.ToString() == "remuse")
			{
				fFMPEG.VideoRecPause(resume: true);
				pauseBt.Tag = "pause";
				BitmapImage bitmapImage2 = new BitmapImage();
				bitmapImage2.BeginInit();
				bitmapImage2.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/PauseIcon.png");
				bitmapImage2.EndInit();
				PauseBtI.Source = bitmapImage2;
			}
		}

		private void pauseBt_Click(object sender, RoutedEventArgs e)
		{
			Pause();
		}

		/// <summary>
		/// Copies a width-by-height block of the screen, starting at screen point (sourceX,
		/// sourceY), into the top-left corner of a new bitmap, and saves it in imageFormat. A zero
		/// width or height makes the Bitmap constructor throw.
		/// </summary>
		public void Screenshot(string filename, ImageFormat imageFormat, int width, int height, int sourceX, int sourceY)
		{
			using (Bitmap bitmap = new Bitmap(width, height))
			{
				using (Graphics graphics = Graphics.FromImage(bitmap))
				{
					graphics.CopyFromScreen(sourceX, sourceY, 0, 0, bitmap.Size);
					bitmap.Save(filename, imageFormat);
				}
			}
		}

		private void snapshot_Click(object sender, RoutedEventArgs e)
		{
			// Casting truncates the double fields, so PointX 100.7 becomes 100. The timestamp only
			// goes down to the second, so two snapshots taken in the same second get the same
			// name.
			Screenshot(CaptureSelectionControl.RecPath + "\\Képernyőmentés" + DateTime.Now.ToString("yyyy-MM-dd-HH_mm_ss") + ".png", ImageFormat.Png, (int)WndWidth, (int)WndHeight, (int)PointX, (int)PointY);
		}

		private void delRec_Click(object sender, RoutedEventArgs e)
		{
			FFMPEG fFMPEG = new FFMPEG();
			fFMPEG.VideoRecPause(resume: false);
			fFMPEG.VideoRecStop();
			// File.Delete does nothing if the file does not exist, but it throws if the path is
			// empty.
			File.Delete(filename);
			this.ThisFormEvent();
			myStoryboard.Stop(p1);
			myStoryboard.Stop(p2);
			myStoryboard.Stop(p3);
			myStoryboard.Stop(p4);
			Close();
		}

		/// <summary>
		/// Takes no arguments, so subscribers learn only that the panel is closing, not whether the
		/// recording was kept or deleted.
		/// </summary>
		public delegate void ThisFormEventHandler();
	}
}
