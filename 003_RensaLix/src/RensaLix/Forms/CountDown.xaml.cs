/*
 * Shows a countdown as an arc filling in while a label counts 5 down to 0, then closes itself and
 * raises WindowClosing. The shortcut labels come from Settings.ini beside the executable. Once
 * loaded, a 90 ms timer grows the arc by 10 degrees per tick; the arc reaches 360 on the 36th tick
 * and the next tick closes the window, about 3.3 seconds after loading.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Shapes;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Threading;
using System.IO;
using System.Reflection;
using Ini;

namespace RensaLix.Forms
{
    /// <summary>
    /// Interaction logic for CountDown.xaml
    /// </summary>
    public partial class CountDown : Window
    {
        /// <summary>
        /// Directory of the executing assembly.
        /// </summary>
        static string RootPath =
            System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        public delegate void CloseEventHandler();
        public event CloseEventHandler WindowClosing;

        DispatcherTimer CounterTimer = new DispatcherTimer();
        DispatcherTimer CounterTimer2 = new DispatcherTimer();

        int time = 3;

        /// <summary>
        /// Resolved from the assembly directory rather than the working directory, so the labels
        /// read the same Settings.ini wherever the app is started from.
        /// </summary>
        Ini.IniFile ini = new IniFile(RootPath + @"\Settings.ini");
        public CountDown()
        {
            InitializeComponent();
            PauseKeyLb.Content = "Ctrl + " + ini.IniReadValue("capture_settings", "PauseKey");
            startKeyLb.Content = "Ctrl + " + ini.IniReadValue("capture_settings", "StartKey");
        }

        private void countdownwnd_Loaded(object sender, RoutedEventArgs e)
        {
            Count1.EndAngle = 0;
            CounterTimer.IsEnabled = true;
            CounterTimer.Tick += new EventHandler(CounterTimer_Tick);
            CounterTimer.Interval = new TimeSpan(0, 0, 0, 0, 90);
            CounterTimer.Start();
        }
        void CounterTimer_Tick(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new ThreadStart(delegate()
            {
                // When the arc is full, both timers stop and the arc and time are reset before the
                // window closes.
                if (Count1.EndAngle == 360)
                {
                    CounterTimer.Stop();
                    CounterTimer2.Stop();
                    Count1.EndAngle = 0;
                    time = 3;
                    this.Close();
                }


                Count1.EndAngle = Count1.EndAngle + 10;
                // The angle moves in steps of 10 from 0, so it never equals 72, 144, 216 or 288
                // exactly; each 72-degree band shows one number, so 150 lies between 144 and 216
                // and shows 3, and only 360 reaches the else branch and shows 0.
                if (Count1.EndAngle < 72)
                {
                    countLb.Content = 5;
                }
                else if (Count1.EndAngle > 72 && Count1.EndAngle < 144)
                {
                    countLb.Content = 4;
                }
                else if (Count1.EndAngle > 144 && Count1.EndAngle < 216)
                {
                    countLb.Content = 3;
                }
                else if (Count1.EndAngle > 216 && Count1.EndAngle < 288)
                {
                    countLb.Content = 2;
                }
                else if (Count1.EndAngle > 288 && Count1.EndAngle < 360)
                {
                    countLb.Content = 1;
                }
                else
                {
                    countLb.Content = 0;
                }

            }));

        }
        private void CounterTimer2_Tick(object sender, EventArgs e)
        {

        }

        private void countdownwnd_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Raised on Closing, which fires both when the countdown closes the window and when
            // the user closes it.
            WindowClosing();
        }

    }
}
