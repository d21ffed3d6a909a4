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
	public class CaptureInfo : Window, IComponentConnector
	{
		public string filename = "";

		public DispatcherTimer RecordingTimer = new DispatcherTimer();

		public double PointX;

		public double PointY;

		public double WndHeight;

		public double WndWidth;

		private DoubleAnimation flash;

		public Storyboard myStoryboard;

		internal CaptureInfo capinfoMain;

		internal Border ControlPanel;

		internal StackPanel ControlPanel1;

		internal Label RecordingSizeText;

		internal Label RecordingLenghtText;

		internal Button stopBt;

		internal Button pauseBt;

		internal Image PauseBtI;

		internal Button delRec;

		internal Button snapshot;

		internal Grid selection;

		internal Path p1;

		internal Path p2;

		internal Path p3;

		internal Path p4;

		private bool _contentLoaded;

		public event ThisFormEventHandler ThisFormEvent;

		public CaptureInfo()
		{
			InitializeComponent();
			flash = new DoubleAnimation
			{
				From = 1.0,
				To = 0.1,
				Duration = TimeSpan.FromSeconds(0.5),
				AutoReverse = true,
				RepeatBehavior = RepeatBehavior.Forever
			};
		}

		private void RecordingTimer_Tick(object sender, EventArgs e)
		{
			RecordingLenghtText.Content = FFMPEG.AudioRecordLenght;
			RecordingSizeText.Content = FFMPEG.AudioRecordFileSize;
		}

		private void stopBt_Click(object sender, RoutedEventArgs e)
		{
			FFMPEG fFMPEG = new FFMPEG();
			fFMPEG.VideoRecPause(status: false);
			fFMPEG.VideoRecStop();
			RecordingTimer.Stop();
			this.ThisFormEvent();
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
			myStoryboard.Begin(p1, isControllable: true);
			myStoryboard.Begin(p2, isControllable: true);
			myStoryboard.Begin(p3, isControllable: true);
			myStoryboard.Begin(p4, isControllable: true);
			RecordingTimer.Tick += RecordingTimer_Tick;
			RecordingTimer.Interval = new TimeSpan(0, 0, 0, 0, 200);
			RecordingTimer.Start();
		}

		public void Pause()
		{
			FFMPEG fFMPEG = new FFMPEG();
			if (pauseBt.Tag.ToString() == "pause")
			{
				fFMPEG.VideoRecPause(status: false);
				pauseBt.Tag = "remuse";
				BitmapImage bitmapImage = new BitmapImage();
				bitmapImage.BeginInit();
				bitmapImage.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/remuseIcon.png");
				bitmapImage.EndInit();
				PauseBtI.Source = bitmapImage;
			}
			else if (pauseBt.Tag.ToString() == "remuse")
			{
				fFMPEG.VideoRecPause(status: true);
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
			Screenshot(CaptureSelectionControl.RecPath + "\\Képernyőmentés" + DateTime.Now.ToString("yyyy-MM-dd-HH_mm_ss") + ".png", ImageFormat.Png, (int)WndWidth, (int)WndHeight, (int)PointX, (int)PointY);
		}

		private void delRec_Click(object sender, RoutedEventArgs e)
		{
			FFMPEG fFMPEG = new FFMPEG();
			fFMPEG.VideoRecPause(status: false);
			fFMPEG.VideoRecStop();
			File.Delete(filename);
			this.ThisFormEvent();
			myStoryboard.Stop(p1);
			myStoryboard.Stop(p2);
			myStoryboard.Stop(p3);
			myStoryboard.Stop(p4);
			Close();
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		public void InitializeComponent()
		{
			if (!_contentLoaded)
			{
				_contentLoaded = true;
				Application.LoadComponent(this, new Uri("/RensaLix;component/forms/captureinfo.xaml", UriKind.Relative));
			}
		}

		[DebuggerNonUserCode]
		[GeneratedCode("PresentationBuildTasks", "4.0.0.0")]
		[EditorBrowsable(EditorBrowsableState.Never)]
		void IComponentConnector.Connect(int connectionId, object target)
		{
			switch (connectionId)
			{
			case 1:
				capinfoMain = (CaptureInfo)target;
				capinfoMain.Loaded += capinfoMain_Loaded;
				break;
			case 2:
				ControlPanel = (Border)target;
				break;
			case 3:
				ControlPanel1 = (StackPanel)target;
				break;
			case 4:
				RecordingSizeText = (Label)target;
				break;
			case 5:
				RecordingLenghtText = (Label)target;
				break;
			case 6:
				stopBt = (Button)target;
				stopBt.Click += stopBt_Click;
				break;
			case 7:
				pauseBt = (Button)target;
				pauseBt.Click += pauseBt_Click;
				break;
			case 8:
				PauseBtI = (Image)target;
				break;
			case 9:
				delRec = (Button)target;
				delRec.Click += delRec_Click;
				break;
			case 10:
				snapshot = (Button)target;
				snapshot.Click += snapshot_Click;
				break;
			case 11:
				selection = (Grid)target;
				break;
			case 12:
				p1 = (Path)target;
				break;
			case 13:
				p2 = (Path)target;
				break;
			case 14:
				p3 = (Path)target;
				break;
			case 15:
				p4 = (Path)target;
				break;
			default:
				_contentLoaded = true;
				break;
			}
		}

		public delegate void ThisFormEventHandler();
	}
}
