/*
 * Plays a list item's media file in a window and, when cut points are set, seeks to the start once
 * the media opens and pauses when a 200 ms position poll reaches the end. Window_Loaded reads the
 * public fields to set the title, the cut label and the source, so they must be filled before the
 * window loads. Closing stops the poll and closes the player.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Threading;

namespace RensaLix.Forms
{
    /// <summary>
    /// Plays a list item's file. An item with cut points plays from ExistCutStart and stops at
    /// ExistCutEnd (ExistCutTotal is the full length they are part of).
    /// </summary>
    public partial class VideoPlayer : Window
    {
        public string FileNameText = "";
        public string ExistCutTotal = "";
        public string ExistCutStart = "";
        public string ExistCutEnd = "";

        private DispatcherTimer PositionTimer = new DispatcherTimer();

        public VideoPlayer()
        {
            InitializeComponent();
            // Five polls per second also set how far past ExistCutEnd playback can run before the
            // pause, at most about 200 ms.
            PositionTimer.Interval = TimeSpan.FromMilliseconds(200);
            PositionTimer.Tick += PositionTimer_Tick;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = Path.GetFileName(FileNameText);
            if (ExistCutStart != "" || ExistCutEnd != "")
            {
                cutLb.Content = ExistCutStart + " - " + ExistCutEnd + " / " + ExistCutTotal;
            }
            // GetFullPath turns a relative file name into the absolute path that the Uri
            // constructor needs.
            player.Source = new Uri(Path.GetFullPath(FileNameText));
            player.Play();
            PositionTimer.Start();
        }

        private void player_MediaOpened(object sender, RoutedEventArgs e)
        {
            if (ExistCutStart != "")
            {
                // The start cut is applied on MediaOpened rather than in Window_Loaded, so the
                // seek is made on media that is already open.
                player.Position = TimeSpan.Parse(ExistCutStart);
            }
        }

        private void PositionTimer_Tick(object sender, EventArgs e)
        {
            timeLb.Content = player.Position.ToString(@"hh\:mm\:ss");
            // The end time is parsed on every tick. Pressing play after the end keeps pausing on
            // the next tick, because the position stays at or past ExistCutEnd.
            if (ExistCutEnd != "" && player.Position >= TimeSpan.Parse(ExistCutEnd))
            {
                player.Pause();
            }
        }

        private void playBt_Click(object sender, RoutedEventArgs e)
        {
            player.Play();
        }

        private void pauseBt_Click(object sender, RoutedEventArgs e)
        {
            player.Pause();
        }

        private void stopBt_Click(object sender, RoutedEventArgs e)
        {
            player.Stop();
        }

        private void Window_Closed(object sender, EventArgs e)
        {
            PositionTimer.Stop();
            player.Close();
        }
    }
}
