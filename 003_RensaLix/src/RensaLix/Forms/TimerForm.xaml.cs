using System;
using System.Windows;

namespace RensaLix.Forms
{
    /// <summary>
    /// The sound recorder's schedule (SoundRecWindow.timerBt): asks how long to record, puts it into
    /// RecordingTime, then answers through TimerRec: true when set, false when closed without it
    /// (Kikapcsolás), which turns the timer off.
    /// </summary>
    public partial class TimerForm : Window
    {
        public event Action<bool> TimerRec;
        private bool set;

        public TimerForm()
        {
            InitializeComponent();
        }

        protected virtual void SetRecordingTime(TimeSpan time)
        {
            SoundRecWindow.RecordingTime = time;
        }

        private void OkBt_Click(object sender, RoutedEventArgs e)
        {
            TimeSpan time;
            if (!TimeSpan.TryParse(TimeTb.Text, out time) || time <= TimeSpan.Zero)
            {
                TimeTb.SelectAll();
                TimeTb.Focus();
                return;
            }
            SetRecordingTime(time);
            set = true;
            TimerRec?.Invoke(true);
            Close();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            if (!set)
                TimerRec?.Invoke(false);
        }
    }
}
