/*
 * Shows the growing log of one job from FFMPEG.FFMpegDict, keyed by ID, in a WPF window. Loading
 * prints the lines present so far and starts a one-second DispatcherTimer that appends only the
 * new ones, tracked by the shown counter. Closing stops the timer and raises IsLog with false.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.IO;
using System.Windows.Threading;
using ViennaConv;

namespace RensaLix
{
    /// <summary>
    /// LogWindow.xaml 的交互逻辑
    /// </summary>
    public partial class LogWindow : Window
    {
        public delegate void IsClosedEventHandler(bool IsClose);
        private IsClosedEventHandler isLogHandlers;

        public event LogWindow.IsClosedEventHandler IsLog
        {
            add
            {
                // Lock-free add: if another thread changed the handler list between the read and
                // CompareExchange, the loop retries with the fresh list so no subscriber is lost.
                LogWindow.IsClosedEventHandler IsClosedEventHandler = this.isLogHandlers;
                LogWindow.IsClosedEventHandler IsClosedEventHandler2;
                do
                {
                    IsClosedEventHandler2 = IsClosedEventHandler;
                    IsClosedEventHandler = System.Threading.Interlocked.CompareExchange<IsClosedEventHandler>(ref this.isLogHandlers, (LogWindow.IsClosedEventHandler)System.Delegate.Combine(IsClosedEventHandler2, value), IsClosedEventHandler);                   
                }
                while (IsClosedEventHandler != IsClosedEventHandler2);
            }
            remove
            {
                // Same retry loop as add, using Delegate.Remove.
                LogWindow.IsClosedEventHandler IsClosedEventHandler = this.isLogHandlers;
                LogWindow.IsClosedEventHandler IsClosedEventHandler2;
                do
                {
                    IsClosedEventHandler2 = IsClosedEventHandler;
                    IsClosedEventHandler = System.Threading.Interlocked.CompareExchange<IsClosedEventHandler>(ref this.isLogHandlers, (LogWindow.IsClosedEventHandler)System.Delegate.Remove(IsClosedEventHandler2, value), IsClosedEventHandler);         
                }
                while (IsClosedEventHandler != IsClosedEventHandler2);
            }
        }

        DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Key into FFMPEG.FFMpegDict; set it before the window loads.
        /// </summary>
        public int ID = 0;
        /// <summary>
        /// Copied into SwitchTb on load; later changes are not shown.
        /// </summary>
        public string Switch = ""; 
        // How many of the job's log lines are already shown.
        private int shown = 0;

        public LogWindow()
        {
            InitializeComponent();
        }

        private string temp = System.IO.Path.GetTempPath();//获取系统临时目录 
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            timer.Interval = TimeSpan.FromSeconds(1);
            timer.Tick += new EventHandler(timer_Tick);

            SwitchTb.Text = Switch;
            
                // The timer starts only here, so if the dictionary is empty at load the window
                // never updates.
                if (FFMPEG.FFMpegDict.Count > 0)
                {
                    for (; shown < FFMPEG.FFMpegDict[ID].Count(); shown++)
                    {
                        LogText.Inlines.Add(FFMPEG.FFMpegDict[ID][shown] + "\n");
                    }
                    timer.Start();
                }
        }

        /// <summary>
        /// DispatcherTimer ticks on the UI thread, so Inlines can be changed here directly.
        /// </summary>
        void timer_Tick(object sender, EventArgs e)
        {
            // Appends the lines that arrived since the last tick, each once.
            for (; shown < FFMPEG.FFMpegDict[ID].Count(); shown++)
                LogText.Inlines.Add(FFMPEG.FFMpegDict[ID][shown] + "\n");
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Stopping first ensures no tick touches LogText after the window starts closing.
            timer.Stop();
            // Tells subscribers the window is no longer open.
            isLogHandlers(false);
        }

    }
}
