using System;
using System.Windows;

namespace RensaLix.Forms
{
    /// <summary>
    /// Picks the time the queued downloads start at; SendTime hands it to the main window.
    /// </summary>
    public partial class DownSchedule : Window
    {
        public delegate void SendTimeEventHandler(DateTime time);
        public event SendTimeEventHandler SendTime;

        public DownSchedule()
        {
            InitializeComponent();
            dateDp.SelectedDate = DateTime.Today;
            timeTb.Text = DateTime.Now.AddHours(1).ToString("HH:mm");
        }

        private void okBt_Click(object sender, RoutedEventArgs e)
        {
            TimeSpan time;
            if (dateDp.SelectedDate != null && TimeSpan.TryParse(timeTb.Text, out time))
            {
                SendTime(dateDp.SelectedDate.Value + time);
                Close();
            }
        }
    }
}
