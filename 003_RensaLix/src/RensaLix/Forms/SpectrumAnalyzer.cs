/*
 * A 40 ms DispatcherTimer, running only while the element is loaded, copies an FFT of
 * BassEngine.Instance.stream into a 1024-value buffer and folds it into 24 levels from 0 to 1,
 * with peaks. It then requests a redraw, and OnRender paints each level as a bar from the bottom
 * and each peak as a 2-pixel line. The bars and peaks arrays carry the levels from one tick to the
 * next, so both fall gradually.
 */
using System;
using System.Windows;
using System.Windows.Media;
using System.Windows.Threading;
using Un4seen.Bass;

namespace RensaLix.Forms
{
    /// <summary>
    /// The radio's spectrum display (CalbeRio's spectrumAnalyzer): bars of the FFT of the channel
    /// that BassEngine plays, read from BASS 25 times a second, each with a slowly falling peak.
    /// </summary>
    public class SpectrumAnalyzer : FrameworkElement
    {
        public static readonly DependencyProperty BarBrushProperty = DependencyProperty.Register("BarBrush", typeof(Brush),
            typeof(SpectrumAnalyzer), new FrameworkPropertyMetadata(Brushes.SteelBlue, FrameworkPropertyMetadataOptions.AffectsRender));
        public static readonly DependencyProperty PeakBrushProperty = DependencyProperty.Register("PeakBrush", typeof(Brush),
            typeof(SpectrumAnalyzer), new FrameworkPropertyMetadata(Brushes.LightBlue, FrameworkPropertyMetadataOptions.AffectsRender));

        public Brush BarBrush { get { return (Brush)GetValue(BarBrushProperty); } set { SetValue(BarBrushProperty, value); } }
        public Brush PeakBrush { get { return (Brush)GetValue(PeakBrushProperty); } set { SetValue(PeakBrushProperty, value); } }

        private const int BarCount = 24;
        private readonly float[] fft = new float[1024];
        private readonly double[] bars = new double[BarCount];
        private readonly double[] peaks = new double[BarCount];
        private readonly DispatcherTimer timer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(40) };

        public SpectrumAnalyzer()
        {
            timer.Tick += Timer_Tick;
            Loaded += (s, e) => timer.Start();
            Unloaded += (s, e) => timer.Stop();
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // BASS_DATA_FFT2048 yields 1024 values, the size of fft; a result of 0 or -1 leaves
            // data false, so no bin is read this tick.
            bool data = Bass.BASS_ChannelGetData(BassEngine.Instance.stream, fft, (int)BASSData.BASS_DATA_FFT2048) > 0;
            for (int i = 0; i < BarCount; i++)
            {
                // Bar i shows the loudest FFT bin of a band that widens with frequency, on a
                // -60..0 dB scale; without data the bars fall.
                int from = (int)Math.Pow(1023, (double)i / BarCount);
                // Bars 0 and 1 both read only bin 1, bar 12 reads bins 31 to 41, and bar 23 reads
                // bins 766 to 1022; Math.Max keeps a band at least one bin wide where the low
                // powers round to the same integer.
                int to = Math.Max(from + 1, (int)Math.Pow(1023, (double)(i + 1) / BarCount));
                float max = 0;
                for (int b = from; data && b < to; b++)
                    max = Math.Max(max, fft[b]);
                // Example: a bin value of 1 gives level 1, 0.1 gives 0.67, and 0.001 gives 0.
                double level = max > 0 ? Math.Max(0, 1 + Math.Log10(max) / 3) : 0;
                // A bar drops at most 0.05 per tick, so full to empty takes 20 ticks (0.8 s); a
                // peak drops 0.01 per tick (4 s) and never sits below its bar.
                bars[i] = Math.Max(level, bars[i] - 0.05);
                peaks[i] = Math.Max(bars[i], peaks[i] - 0.01);
            }
            InvalidateVisual();
        }

        protected override void OnRender(DrawingContext dc)
        {
            double w = ActualWidth / BarCount, h = ActualHeight;
            for (int i = 0; i < BarCount; i++)
            {
                dc.DrawRectangle(BarBrush, null, new Rect(i * w, h * (1 - bars[i]), Math.Max(w - 1, 1), h * bars[i]));
                // Min keeps the peak line inside the element when the peak is 0.
                dc.DrawRectangle(PeakBrush, null, new Rect(i * w, Math.Min(h * (1 - peaks[i]), h - 2), Math.Max(w - 1, 1), 2));
            }
        }
    }
}
