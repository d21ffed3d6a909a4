/*
 * Shows a pop-up notification. Once loaded, it copies MoreText into its text block, places itself
 * 10 units left of the bottom-right corner of the primary screen's working area, and closes itself
 * after 12 seconds.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Forms;

namespace RensaLix.Forms
{
    public partial class NotificationWindow
    {
        /// <summary>
        /// Read only in the Loaded handler, so it must be set before the window is shown.
        /// </summary>
        public string MoreText = "";
        public NotificationWindow()
        {
            InitializeComponent();
        }

        void notifyWnd_Loaded(object sender, RoutedEventArgs e)
        {
            moreTextTB.Text = MoreText;
            System.Drawing.Rectangle r = Screen.PrimaryScreen.WorkingArea;
            // WorkingArea is in device pixels; TransformFromDevice converts it to WPF units, so
            // 1920 px at 150% scaling becomes 1280.
            Matrix matrix = PresentationSource.FromVisual(this).CompositionTarget.TransformFromDevice;
            var corner = matrix.Transform(new System.Windows.Point(r.Right, r.Bottom));

            Left = corner.X - ActualWidth - 10;
            Top = corner.Y - ActualHeight;

            var timer = new DispatcherTimer();
            timer.Tick += timer_Tick;
            timer.Interval = new TimeSpan(0, 0, 12);
            timer.Start();
        }

        protected void timer_Tick(object sender, object e)
        {
            Close();
        }
    }
}
