/*
 * Dialog that lets the user lower a video bitrate with a slider, see an estimated output size and
 * pick a resolution, then hand the choice back. Before showing it, the caller sets FSizeText,
 * VBitrateText, ABitrateText, DurationText and ID, and subscribes to PreferredAvailable. The
 * Loaded handler copies these into the controls, sets the slider's maximum to the source bitrate,
 * styles it and fills the resolution list from codecs_list.ini. Each slider move recomputes the
 * size from duration times combined bitrate. The OK button raises PreferredAvailable with the
 * current values and closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Ini;
using System.Linq;
namespace RensaLix.Forms
{
    /// <summary>
    /// Interaction logic for MyCompress.xaml
    /// </summary>
    public partial class MyCompress : Window
    {
        /// <summary>
        /// Arguments in order: video bitrate text, audio bitrate, resolution command, size text,
        /// and the caller's ID.
        /// </summary>
        public delegate void TextAvailableEventHandler(string VBitrateData, string ABitrateData, string ResolutionData, string FSize, int ID);
        /// <summary>
        /// Invoked directly on OK, so a handler must be attached before that button is clicked.
        /// </summary>
        public event TextAvailableEventHandler PreferredAvailable;
        public string FileNameText = "";
        public string VBitrateText = "";
        public string ABitrateText = "";
        public string FSizeText = "";
        public string DurationText = "";
        /// <summary>
        /// Passed back unchanged so the caller can match the result to its own item.
        /// </summary>
        public int ID = 0;
        /// <summary>
        /// The ini file is looked up under Configs beside the running assembly.
        /// </summary>
        private static string RootPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        private IniFile codecsini = new IniFile(RootPath + "\\Configs\\" + "codecs_list.ini");
        public MyCompress()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            string ResolutionData="";
            // SelectedValue comes from the Tag of the chosen item, which holds the "Command" entry
            // rather than the shown name; with no items nothing is chosen.
            if (resCB.SelectedValue != null && resCB.SelectedValue.ToString() != "") { ResolutionData = resCB.SelectedValue.ToString(); }
            // VBitrateTB holds e.g. "800k" once the slider has moved; the audio bitrate is
            // returned exactly as supplied.
            PreferredAvailable(VBitrateTB.Text,ABitrateText, ResolutionData, fileSizeTB.Text, ID);
            this.Close();
        }

        private void preferredOutput_Loaded(object sender, RoutedEventArgs e)
        {
            this.fileSizeTB.Text = this.FSizeText;
            this.VBitrateTB.Text = this.VBitrateText;

            // VBitrateText must be a plain integer string with no "k", or int.Parse throws. Moving
            // Value off its old value raises VBSL_ValueChanged, which can rewrite both text boxes.
            VBSL.Maximum = int.Parse(VBitrateText);
            VBSL.Value = VBSL.Maximum;
            // The slider template must already be applied, which it is by Loaded.
            TrackBarStyle(VBSL);

            // Name and Command are comma lists paired by position, so "A,B" with "a,b" shows A and
            // B with Tags a and b. If the counts differ, no items are added.
            if (codecsini.IniReadValue("Resolution", "Name") != "")
            {
                List<string> strList = codecsini.IniReadValue("Resolution", "Name").Split(',').ToList();
                List<string> strList2 = codecsini.IniReadValue("Resolution", "Command").Split(',').ToList();
                if (strList.Count == strList2.Count)
                {
                    for (int ResolutionIndex = 0; ResolutionIndex < strList.Count; ResolutionIndex++)
                    {
                        System.Windows.Controls.ComboBoxItem rItems = new System.Windows.Controls.ComboBoxItem();
                        rItems.Content = strList[ResolutionIndex];
                        rItems.Tag = strList2[ResolutionIndex];
                        resCB.Items.Add(rItems);
                    }
                }
            }
            resCB.SelectedIndex = 0;
        }

        private void VBSL_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Guards against the handler running before the text box exists.
            if (VBitrateTB != null)
            {
                double FullBIitrateValue=0;
                VBitrateTB.Text = VBSL.Value.ToString() + "k";
                if (DurationText != "" && DurationText != "N/A")
                {
                    // DurationText must be in a TimeSpan-parsable form such as "00:01:30.000", or
                    // Parse throws.
                    TimeSpan FDuration = TimeSpan.Parse(DurationText);
                    // Expects the audio bitrate as a number with an optional trailing "k", for
                    // example "128k" or "1411.2" (a dot decimal, read in any culture).
                    double ABitrateValue = double.Parse(ABitrateText.TrimEnd('k'), System.Globalization.CultureInfo.InvariantCulture);
                    FullBIitrateValue = ABitrateValue + double.Parse(VBSL.Value.ToString());
                    // Example: 90 s with 128 audio and 800 video gives 928; 928 × 90 / 8 / 1024 /
                    // 1.048 ≈ 9.73, shown as "9.73MB".
                    fileSizeTB.Text = CalculateSize(FDuration.TotalSeconds, FullBIitrateValue, false).ToString()+"MB";
                }
            }
        }
        /// <summary>
        /// Restyles a slider in code: it fills the selection range with a vertical blue gradient
        /// and replaces the thumb with an image that swaps on mouse-over. The template must contain
        /// a Rectangle named PART_SelectionRange and a PART_Track, or the casts or member access
        /// fail.
        /// </summary>
        public void TrackBarStyle(Slider sl)
        {
            LinearGradientBrush gradient = new LinearGradientBrush();
            gradient.StartPoint = new Point(0.5, 0);
            gradient.EndPoint = new Point(0.5, 1);

            GradientStop stop1 = new GradientStop();
            stop1.Offset = 0;
            stop1.Color = Color.FromRgb(143, 188, 247);

            GradientStop stop2 = new GradientStop();
            stop2.Color = Color.FromRgb(86, 156, 247);
            stop2.Offset = 1;

            // Stops are placed by Offset, not insertion order, so light sits at the top and darker
            // at the bottom.
            gradient.GradientStops.Add(stop2);
            gradient.GradientStops.Add(stop1);

            Rectangle Range = (Rectangle)sl.Template.FindName("PART_SelectionRange", sl);
            Range.RadiusX = 1;
            Range.Height = 6;
            Range.Margin = new Thickness(0, -1, 0, 0);
            Range.Fill = gradient;

            BitmapImage ThumbBitmapImage = new BitmapImage();
            ThumbBitmapImage.BeginInit();
            ThumbBitmapImage.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/slNB.png");
            ThumbBitmapImage.EndInit();
            BitmapImage ChekedThumbBitmapImage = new BitmapImage();
            ChekedThumbBitmapImage.BeginInit();
            ChekedThumbBitmapImage.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/slHB.png");
            ChekedThumbBitmapImage.EndInit();
            double ThumbHeight = 20;
            double ThumbWidth = 20;

            // TargetName ties the hover swap to the Image named "ThumbImage" inside the thumb
            // template.
            Trigger t = new Trigger();
            t.Property = Thumb.IsMouseOverProperty;
            t.Value = true;
            Setter setter = new Setter();
            setter.TargetName = "ThumbImage";
            setter.Property = Image.SourceProperty;
            setter.Value = ChekedThumbBitmapImage;
            t.Setters.Add(setter);

            Style _TransparentStyle = new Style(typeof(Thumb));
            ControlTemplate ct = new ControlTemplate(typeof(Thumb));
            FrameworkElementFactory ImageFactory = new FrameworkElementFactory(typeof(Image));
            ImageFactory.Name = "ThumbImage";
            ImageFactory.SetValue(Image.SourceProperty, ThumbBitmapImage);
            ImageFactory.SetValue(WidthProperty, ThumbWidth);
            ImageFactory.SetValue(HeightProperty, ThumbHeight);
            ImageFactory.SetValue(Image.StretchProperty, Stretch.Fill);

            ImageFactory.SetValue(Image.UseLayoutRoundingProperty, true);
            ct.VisualTree = ImageFactory;
            ct.Triggers.Add(t);
            _TransparentStyle.Setters.Add(new Setter(System.Windows.Controls.Control.TemplateProperty, ct));
            var dictionary = this.Resources;
            // The Contains check stops a second call from throwing on the duplicate Thumb-type
            // key.
            if (!dictionary.Contains(typeof(Thumb)))
            {
                dictionary.Add(typeof(Thumb), _TransparentStyle);
            }
            // sl must have a Name registered in this window's name scope; the style is also
            // applied directly to that slider's thumb.
            Slider slidertemp = (Slider)this.FindName(sl.Name);
            Track t1 = (Track)slidertemp.Template.FindName("PART_Track", slidertemp);
            t1.Thumb.Style = _TransparentStyle;
        }
        private string CalcFileSize;
        /// <summary>
        /// Bitrate is in kbit/s and duration in seconds. Dividing by 8 and by 1024 turns kbit into
        /// MB, and the video branch also divides by 1.048. Example for audio: 128 × 180 / 1024 / 8
        /// = 2.8125, returned as "2.81". The last result is also kept in CalcFileSize.
        /// </summary>
        private string CalculateSize(double fullduration, double bitrate, bool IsAudio)
        {
            double FileSizeCalc = 0;
            if (!IsAudio)
            {
                FileSizeCalc = (bitrate * fullduration / 8 / 1024) / 1.048;
                CalcFileSize = (Math.Round(FileSizeCalc,2)).ToString();
                return CalcFileSize;
            }
            else if (IsAudio)
            {
                FileSizeCalc = bitrate * fullduration / 1024 / 8;
                CalcFileSize = (Math.Round(FileSizeCalc,2)).ToString();
                return CalcFileSize;
            }
            else return CalcFileSize;
        }
    }
}
