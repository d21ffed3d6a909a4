/*
 * Holds the shared state of the MainControl user control and the per-row data model for its list
 * view. Static fields give every instance one root folder, one status value, one percentage, one
 * tray icon and one theme flag, all set when the type initializes. ListViewItemsData carries one
 * media item: text fields for labels, sizes, times and progress, plus auto-properties for
 * encoding, effect, download and output settings. Only the ID setter raises change notification
 * here; the auto-properties raise none when assigned.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Shapes;
using System.Runtime.CompilerServices;
using System.IO; // For path methods
using System.Reflection;
using NAudio.Wave;
using System.Media;
using System.Windows.Resources;
namespace RensaLix
{
    /// <summary>
    /// Logica di interazione per MainControl.xaml
    /// </summary>

    public partial class MainControl : System.Windows.Controls.UserControl
    {
        #region variables
        /// <summary>
        /// Computed once when the type initializes: GetDirectoryName strips the file name from the
        /// assembly's location, so an assembly at X\app.dll yields X.
        /// </summary>
        private static string RootPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);  
        /// <summary>
        /// Static, so every MainControl shares one value; it starts at 1, not 0.
        /// </summary>
        public static int statusprocess = 1;
        public static int TaskPercent = 0;
        /// <summary>
        /// One Windows Forms tray icon is created when the type initializes and is shared by all
        /// instances of this WPF control.
        /// </summary>
        public static System.Windows.Forms.NotifyIcon ni = new System.Windows.Forms.NotifyIcon();
        public static bool isDarkTheme = false;
        /// <summary>
        /// This attribute sits only on parameters, one per parameter, and is not inherited. It is
        /// declared here so caller-name property notification can be written on .NET Framework 4.0,
        /// whose base library does not include it.
        /// The compiler fills in the caller's name only for the framework's own attribute, so
        /// with this one OnPropertyChanged() gets null.
        /// </summary>
        [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
        public class CallerMemberNameAttribute : Attribute
        {
        }

        public partial class ListViewItemsData : INotifyPropertyChanged
        {
            /// <summary>
            /// Every per-item text field below is typed string, including file sizes, progress
            /// values and the fields named as visibility; only _IsItemSelected is bool, so any
            /// numeric or visibility conversion happens where these strings are read.
            /// </summary>
            private string _itemsName;
            private string _SourceFilePath;
            private string _ListImage_Thumbnail;
            private string _ListTimeLbl;
            private string _VidCodInfoLbl;
            private string _VidSizeInfoLbl;
            private string _VidBitrInfoLbl;
            private string _AudCodInfoLbl;
            private string _AudBitrInfoLbl;
            private string _AudChInfoLbl;
            private string _ListFileSizeLbl;
            private string _ListFileSizeLbl2;
            private string _listFileIcovis;
            private string _ListStartCutLbl;
            private string _ListEndCutLbl;
            private string _listStartIcovis;
            private string _listEndIcovis;
            private string _ListCheck;
            private string _listVidIcovis;
            private string _listAudIcovis;
            private string _ItemModify;
            private bool _IsItemSelected;
            private string _listTimerVis;
            private string _listOuttimeIcovis;
            private string _ProgressbarValue;
            private string _ProgressbarMaximumValue;
            private string _ListOutFileSizeLbl;
            private string _ListOutTimeLbl;
            private string _VidOutCodInfoLbl;
            private string _VidOutBitrInfoLbl;
            private string _AudOutCodInfoLbl;
            private string _AudOutBitrInfoLbl;
            private string _RemainTime;
            private string _ElapsedTime;
            private string _Percent;
            private string _listCutButtonVis;
            private string _StatusIcon;
            private string _CutButtonIcon;
            private string _CutButtonText;
            private string _preferredvis;
            private string _metaBtvis;

            private int _ID;
            public int ID
            {
                get
                {
                    return this._ID;
                }
                set
                {
                    this._ID = value;
                    // Passes null rather than a name, and runs on every assignment, even when the
                    // value is unchanged; if that null reaches PropertyChangedEventArgs, WPF
                    // re-reads every bound property of the item, not just ID.
                    OnPropertyChanged(null);
                }
            }
            /// <summary>
            /// The auto-properties below store values without raising PropertyChanged, so a bound
            /// view does not refresh when they are assigned unless a notification follows.
            /// </summary>
            public string FullDurationTime { get; set; }
            public bool IsEncoding { get; set; }
            public bool IsPaused { get; set; }
            public bool IsLog { get; set; }
            public string subtitleTb { get; set; }
            public string InterlaceType { get; set; }
            public string SubtitleAddLB { get; set; }
            /// <summary>
            /// Numeric settings start at zero until assigned: RotateValue is 0, and the three
            /// doubles below are 0.0.
            /// </summary>
            public int RotateValue { get; set; }
            public string EffectBWValue { get; set; }
            public string EffectSepiaValue { get; set; }
            public string EffectFadeInValue { get; set; }
            public string EffectFadeOutValue { get; set; }
            public bool EffectFadeAudio { get; set; }
            public string MusicFilePath { get; set; }
            public double Brightness_value { get; set; }
            public double Contrast_value { get; set; }
            public double Saturation_value { get; set; }
            public string MetaData { get; set; }
            public string VieoDelay { get; set; }
            public bool ProgressbarIndeterminate { get; set; }
            public bool IsCover { get; set; }
            public bool SubtitleDisable { get; set; }
            public string Username { get; set; }
            public string Password { get; set; }
            public string DownExt { get; set; }
            public string DownID { get; set; }
            public bool OnlyAudio { get; set; }
            /// <summary>
            /// OutTime defaults to TimeSpan.Zero, while FullDurationTime holds a duration as text.
            /// </summary>
            public TimeSpan OutTime { get; set; }
            public string VBitrate { get; set; }
            public string ABitrate { get; set; }
            public string VCodecs { get; set; }
            public string ACodecs { get; set; }
            public string Resolution { get; set; }
            public string resolutionOrABitrate { get; set; }
            public string Arrowvis { get; set; }
            public string OutBtvis { get; set; }

            /// <summary>
            /// Delegate field of the PropertyChanged event's type; it is null until a handler is
            /// attached, so invoking it needs a null check.
            /// </summary>
            private PropertyChangedEventHandler _PropertyChanged;
            private string _VidOutCodInfoIcovis;
            private string _ListOutFileSizeIcovis;
        }
        #endregion
    }
}
