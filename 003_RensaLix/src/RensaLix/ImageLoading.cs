using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media.Imaging;
using System.Windows.Threading;

namespace RensaLix
{
    /// <summary>
    /// Loading animation: ImagePath is a strip of square frames (widthIMG wide, heightIMG tall,
    /// stacked top to bottom) shown one after the other in AnimationImageDestination.
    /// </summary>
    public class ImageLoading
    {
        public string ImagePath = "";
        public Image AnimationImageDestination;
        public int heightIMG;
        public int widthIMG;

        private DispatcherTimer timer;
        private BitmapImage strip;
        private int frame;
        private int frames;

        public void StartLoading()
        {
            strip = new BitmapImage(new Uri(ImagePath));
            frames = Math.Max(1, Math.Min(heightIMG / widthIMG, strip.PixelHeight));
            frame = 0;
            timer = new DispatcherTimer(DispatcherPriority.Normal, AnimationImageDestination.Dispatcher);
            timer.Interval = TimeSpan.FromMilliseconds(100);
            timer.Tick += (s, e) =>
            {
                int frameHeight = strip.PixelHeight / frames;
                AnimationImageDestination.Source = new CroppedBitmap(strip, new Int32Rect(0, frame * frameHeight, strip.PixelWidth, frameHeight));
                frame = (frame + 1) % frames;
            };
            timer.Start();
        }

        // May be called from a worker thread: the timer is stopped on the image's thread.
        public void StopLoading()
        {
            AnimationImageDestination.Dispatcher.BeginInvoke(new Action(() => timer.Stop()));
        }
    }
}
