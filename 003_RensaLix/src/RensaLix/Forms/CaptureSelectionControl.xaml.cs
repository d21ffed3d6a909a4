using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using ViennaConv;

namespace RensaLix.Forms
{
    /// <summary>
    /// Full-screen layer on which the area to record is dragged out with the mouse (a click takes
    /// the whole screen, Escape cancels). On release the area is recorded by FFMPEG.ScreenRecord
    /// into RecPath, and CaptureInfo frames and controls the recording. TextAvailable tells the
    /// main window that the capture is over.
    /// </summary>
    public partial class CaptureSelectionControl : Window
    {
        // The folder of the recordings and screenshots.
        public static string RecPath = "";

        public delegate void TextAvailableEventHandler();
        public event TextAvailableEventHandler TextAvailable;

        private Point start;

        public CaptureSelectionControl()
        {
            InitializeComponent();
            Left = SystemParameters.VirtualScreenLeft;
            Top = SystemParameters.VirtualScreenTop;
            Width = SystemParameters.VirtualScreenWidth;
            Height = SystemParameters.VirtualScreenHeight;
        }

        private void Window_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            start = e.GetPosition(this);
            CaptureMouse();
        }

        private void Window_MouseMove(object sender, MouseEventArgs e)
        {
            if (IsMouseCaptured)
            {
                Rect area = new Rect(start, e.GetPosition(this));
                Canvas.SetLeft(selRect, area.X);
                Canvas.SetTop(selRect, area.Y);
                selRect.Width = area.Width;
                selRect.Height = area.Height;
            }
        }

        private void Window_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            ReleaseMouseCapture();
            Rect area = new Rect(start, e.GetPosition(this));
            if (area.Width < 16 || area.Height < 16)
            {
                area = new Rect(0, 0, ActualWidth, ActualHeight);
            }
            // ffmpeg takes the area in screen pixels, and H.264 needs even sizes.
            Point topLeft = PointToScreen(area.TopLeft);
            Point bottomRight = PointToScreen(area.BottomRight);
            FFMPEG.CaptureSize_X = (int)topLeft.X;
            FFMPEG.CaptureSize_Y = (int)topLeft.Y;
            FFMPEG.CaptureSize_Width = (int)(bottomRight.X - topLeft.X) & ~1;
            FFMPEG.CaptureSize_Height = (int)(bottomRight.Y - topLeft.Y) & ~1;
            Hide();

            string file = RecPath + "\\Képernyővideó" + DateTime.Now.ToString("yyyy-MM-dd-HH_mm_ss") + ".mp4";
            new FFMPEG().ScreenRecord(file, "selection", "virtual-audio-capturer", "30");

            // CaptureInfo frames the area from 3 pixels outside, with its control panel above it
            // where the screen has room for it.
            double up = Math.Min(40, area.Y);
            CaptureInfo info = new CaptureInfo();
            info.filename = file;
            info.PointX = FFMPEG.CaptureSize_X;
            info.PointY = FFMPEG.CaptureSize_Y;
            info.WndWidth = FFMPEG.CaptureSize_Width;
            info.WndHeight = FFMPEG.CaptureSize_Height;
            info.selection.Width = area.Width + 6;
            info.selection.Height = area.Height + 6;
            info.selection.Margin = new Thickness(0, up, 0, 0);
            info.Left = Left + area.X - 3;
            info.Top = Top + area.Y - 3 - up;
            info.ThisFormEvent += () => TextAvailable();
            info.Show();
            Close();
        }

        private void Window_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Escape)
            {
                Close();
                TextAvailable();
            }
        }
    }
}
