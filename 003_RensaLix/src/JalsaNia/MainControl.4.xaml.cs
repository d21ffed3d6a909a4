using System;
using System.Reflection;
using System.ComponentModel;
using System.IO;
using System.Runtime.InteropServices;

namespace JalsaNia
{
        public partial class MainControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Resolved from the executing assembly's location rather than the working directory, so it
        /// stays right when the program is started from another folder. It is computed once, when
        /// the class is first used.
        /// </summary>
        private static string RootPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        /// <summary>
        /// Both fields are static, so every MainControl instance shares one value.
        /// </summary>
        public static int statusprocess = 1;
        public static int TaskPercent = 0;
        
        /// <summary>
        /// This lets the CallerMemberName attribute compile on .NET Framework 4.0. No setter here
        /// relies on it, because each one passes null explicitly.
        /// </summary>
        [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = false, Inherited = false)]
        public class CallerMemberNameAttribute : Attribute
        {
        }
        
        /// <summary>
        /// One queue entry. Most members are display strings for the list's bindings, and the rest
        /// hold the encoding settings for this file.
        /// </summary>
        public class ListViewItemsData : INotifyPropertyChanged
        {
            private int _ID;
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

            private System.Windows.Media.ImageSource _loadingCircle;

            /// <summary>
            /// These auto-properties raise no PropertyChanged, so a binding only sees a new value
            /// when some other property of the item is set.
            /// </summary>
            public string FullDurationTime { get; set; }
            /// <summary>
            /// Passing null tells WPF that every property changed, so each set re-reads all
            /// bindings on this item, not just the one named.
            /// </summary>
            public int ID { get => _ID; set { _ID = value; OnPropertyChanged(null); } }
            public bool IsEncoding { get; set; }
            public bool IsPaused { get; set; }
            public bool IsLog { get; set; }
            public string subtitleTb { get; set; }
            public string InterlaceType { get; set; }
            public string SubtitleAddLB { get; set; }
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
            public TimeSpan OutTime { get; set; }
            public string VBitrate { get; set; }
            public string ABitrate { get; set; }
            public string VCodecs { get; set; }
            public string ACodecs { get; set; }
            public string Resolution { get; set; }

            /// <summary>
            /// Every notifying setter below uses the same null refresh. Setting several values in a
            /// row repeats the full refresh once per assignment.
            /// </summary>
            public System.Windows.Media.ImageSource loadingCircle { get => _loadingCircle; set { _loadingCircle = value; OnPropertyChanged(null); } } 
            public string ItemsName { get => _itemsName; set { _itemsName = value; OnPropertyChanged(null); } }
            public string SourceFilePath { get => _SourceFilePath; set { _SourceFilePath = value; OnPropertyChanged(null); } }
            public string ListImage_Thumbnail { get => _ListImage_Thumbnail; set { _ListImage_Thumbnail = value; OnPropertyChanged(null); } }
            public string ListTimeLbl { get => _ListTimeLbl; set { _ListTimeLbl = value; OnPropertyChanged(null); } }
            public string VidCodInfoLbl { get => _VidCodInfoLbl; set { _VidCodInfoLbl = value; OnPropertyChanged(null); } }
            public string VidSizeInfoLbl { get => _VidSizeInfoLbl; set { _VidSizeInfoLbl = value; OnPropertyChanged(null); } }
            public string VidBitrInfoLbl { get => _VidBitrInfoLbl; set { _VidBitrInfoLbl = value; OnPropertyChanged(null); } }
            public string AudCodInfoLbl { get => _AudCodInfoLbl; set { _AudCodInfoLbl = value; OnPropertyChanged(null); } }
            public string AudBitrInfoLbl { get => _AudBitrInfoLbl; set { _AudBitrInfoLbl = value; OnPropertyChanged(null); } }
            public string AudChInfoLbl { get => _AudChInfoLbl; set { _AudChInfoLbl = value; OnPropertyChanged(null); } }
            public string ListFileSizeLbl { get => _ListFileSizeLbl; set { _ListFileSizeLbl = value; OnPropertyChanged(null); } }
            public string ListFileSizeLbl2 { get => _ListFileSizeLbl2; set { _ListFileSizeLbl2 = value; OnPropertyChanged(null); } }
            public string ListStartCutLbl { get => _ListStartCutLbl; set { _ListStartCutLbl = value; OnPropertyChanged(null); } }
            public string ListEndCutLbl { get => _ListEndCutLbl; set { _ListEndCutLbl = value; OnPropertyChanged(null); } }
            public string listCutButtonVis { get => _listCutButtonVis; set { _listCutButtonVis = value; OnPropertyChanged(null); } }
            public string listFileIcovis { get => _listFileIcovis; set { _listFileIcovis = value; OnPropertyChanged(null); } }
            public string listOuttimeIcovis { get => _listOuttimeIcovis; set { _listOuttimeIcovis = value; OnPropertyChanged(null); } }
            public string listStartIcovis { get => _listStartIcovis; set { _listStartIcovis = value; OnPropertyChanged(null); } }
            public string listEndIcovis { get => _listEndIcovis; set { _listEndIcovis = value; OnPropertyChanged(null); } }
            public string ListCheck { get => _ListCheck; set { _ListCheck = value; OnPropertyChanged(null); } }
            public string listVidIcovis { get => _listVidIcovis; set { _listVidIcovis = value; OnPropertyChanged(null); } }
            public string listAudIcovis { get => _listAudIcovis; set { _listAudIcovis = value; OnPropertyChanged(null); } }
            public string ItemModify { get => _ItemModify; set { _ItemModify = value; OnPropertyChanged(null); } }
            /// <summary>
            /// Unlike its neighbours, this property raises no change notification, so changes made
            /// in code are not announced to bindings.
            /// </summary>
            public bool IsItemSelected { get; set; }
            public string listTimerVis { get => _listTimerVis; set { _listTimerVis = value; OnPropertyChanged(null); } }
            public string ProgressbarValue { get => _ProgressbarValue; set { _ProgressbarValue = value; OnPropertyChanged(null); } }
            public string ProgressbarMaximumValue { get => _ProgressbarMaximumValue; set { _ProgressbarMaximumValue = value; OnPropertyChanged(null); } }
            public string ListOutFileSizeLbl { get => _ListOutFileSizeLbl; set { _ListOutFileSizeLbl = value; OnPropertyChanged(null); } }
            public string ListOutTimeLbl { get => _ListOutTimeLbl; set { _ListOutTimeLbl = value; OnPropertyChanged(null); } }
            public string VidOutCodInfoLbl { get => _VidOutCodInfoLbl; set { _VidOutCodInfoLbl = value; OnPropertyChanged(null); } }
            public string VidOutBitrInfoLbl { get => _VidOutBitrInfoLbl; set { _VidOutBitrInfoLbl = value; OnPropertyChanged(null); } }
            public string AudOutCodInfoLbl { get => _AudOutCodInfoLbl; set { _AudOutCodInfoLbl = value; OnPropertyChanged(null); } }
            public string AudOutBitrInfoLbl { get => _AudOutBitrInfoLbl; set { _AudOutBitrInfoLbl = value; OnPropertyChanged(null); } }
            public string RemainTime { get => _RemainTime; set { _RemainTime = value; OnPropertyChanged(null); } }
            public string ElapsedTime { get => _ElapsedTime; set { _ElapsedTime = value; OnPropertyChanged(null); } }
            public string Percent { get => _Percent; set { _Percent = value; OnPropertyChanged(null); } }
            public string preferredvis { get => _preferredvis; set { _preferredvis = value; OnPropertyChanged(null); } }
            public string StatusIcon { get => _StatusIcon; set { _StatusIcon = value; OnPropertyChanged(null); } }
            public string CutButtonIcon { get => _CutButtonIcon; set { _CutButtonIcon = value; OnPropertyChanged(null); } }
            public string CutButtonText { get => _CutButtonText; set { _CutButtonText = value; OnPropertyChanged(null); } }

            public event PropertyChangedEventHandler PropertyChanged;

            protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
            {
                // The null-conditional call reads the handler list once, so a subscriber leaving
                // between the check and the call cannot cause a null reference.
                PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #region 解決 SLEEP MODE
        /// <summary>
        /// Call SetThreadExecutionState with ES_CONTINUOUS | ES_SYSTEM_REQUIRED to hold off idle
        /// sleep. The hold lasts until a call with ES_CONTINUOUS alone. Without ES_CONTINUOUS, a
        /// call only resets the idle timer once. The return value is the previous state, or 0 on
        /// failure.
        /// </summary>
        internal static class NativeMethods
        {
            // Import SetThreadExecutionState Win32 API and necessary flags
            [DllImport("kernel32.dll")]
            public static extern uint SetThreadExecutionState(uint esFlags);
            /// <summary>
            /// These values must match the Win32 constants, since they are passed straight to
            /// kernel32.
            /// </summary>
            public const uint ES_CONTINUOUS = 0x80000000;
            public const uint ES_SYSTEM_REQUIRED = 0x00000001;
        }
        #endregion 解決 SLEEP MODE

        #region 查看系統目錄
        /// <summary>
        /// Field order, types and string sizes must match the native SHFILEINFO, or the shell
        /// writes past or into the wrong fields. With CharSet.Auto the strings marshal as UTF-16.
        /// 260 is MAX_PATH and 80 is the fixed type-name length.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttrs;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)] public string displayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]  public string typeName;
        };

        /// <summary>
        /// These are the uFlags values of SHAddToRecentDocs. They state whether the pointer passed
        /// is an item ID list, an ANSI path or a UTF-16 path.
        /// </summary>
        private enum ShellAddRecentDocs
        {
            SHARD_PIDL = 0x00000001,
            SHARD_PATHA = 0x00000002,
            SHARD_PATHW = 0x00000003
        }
        #endregion 查看系統目錄
    }
}
