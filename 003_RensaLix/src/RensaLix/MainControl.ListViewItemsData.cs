/*
 * Holds the bindable data for one row of a list, and declares native interop types inside
 * MainControl. ListViewItemsData keeps almost every value as a string, including progress numbers
 * and visibility flags. Most setters store the value and then raise PropertyChanged through
 * OnPropertyChanged. The PropertyChanged accessors keep the handler list in the _PropertyChanged
 * field and update it with a lock-free compare-and-swap loop, so handlers can be added or removed
 * from several threads. NativeMethods, RECT, SHFILEINFO and ShellAddRecentDocs mirror Win32
 * declarations for a thread's power-request state, rectangles, shell file information and the
 * recent-documents list.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Markup;

namespace RensaLix
{
	public partial class MainControl : System.Windows.Controls.UserControl
	{
		public partial class ListViewItemsData : INotifyPropertyChanged
		{
			/// <summary>
			/// Each property wraps a backing field declared in another part of this partial class.
			/// The setters do not compare values, so assigning the value a property already holds
			/// still raises PropertyChanged.
			/// </summary>
			public string ItemsName
			{
				get
				{
					return _itemsName;
				}
				set
				{
					_itemsName = value;
					OnPropertyChanged();
				}
			}

			public string SourceFilePath
			{
				get
				{
					return _SourceFilePath;
				}
				set
				{
					_SourceFilePath = value;
					OnPropertyChanged();
				}
			}

			public string ListImage_Thumbnail
			{
				get
				{
					return _ListImage_Thumbnail;
				}
				set
				{
					_ListImage_Thumbnail = value;
					OnPropertyChanged();
				}
			}

			/// <summary>
			/// The time, codec, size, bitrate and channel labels hold text that is already
			/// formatted for display. Nothing here parses or checks it.
			/// </summary>
			public string ListTimeLbl
			{
				get
				{
					return _ListTimeLbl;
				}
				set
				{
					_ListTimeLbl = value;
					OnPropertyChanged();
				}
			}

			public string VidCodInfoLbl
			{
				get
				{
					return _VidCodInfoLbl;
				}
				set
				{
					_VidCodInfoLbl = value;
					OnPropertyChanged();
				}
			}

			public string VidSizeInfoLbl
			{
				get
				{
					return _VidSizeInfoLbl;
				}
				set
				{
					_VidSizeInfoLbl = value;
					OnPropertyChanged();
				}
			}

			public string VidBitrInfoLbl
			{
				get
				{
					return _VidBitrInfoLbl;
				}
				set
				{
					_VidBitrInfoLbl = value;
					OnPropertyChanged();
				}
			}

			public string AudCodInfoLbl
			{
				get
				{
					return _AudCodInfoLbl;
				}
				set
				{
					_AudCodInfoLbl = value;
					OnPropertyChanged();
				}
			}

			public string AudBitrInfoLbl
			{
				get
				{
					return _AudBitrInfoLbl;
				}
				set
				{
					_AudBitrInfoLbl = value;
					OnPropertyChanged();
				}
			}

			public string AudChInfoLbl
			{
				get
				{
					return _AudChInfoLbl;
				}
				set
				{
					_AudChInfoLbl = value;
					OnPropertyChanged();
				}
			}

			public string ListFileSizeLbl
			{
				get
				{
					return _ListFileSizeLbl;
				}
				set
				{
					_ListFileSizeLbl = value;
					OnPropertyChanged();
				}
			}

			/// <summary>
			/// Holds a second file-size text, kept apart from ListFileSizeLbl and from
			/// ListOutFileSizeLbl.
			/// </summary>
			public string ListFileSizeLbl2
			{
				get
				{
					return _ListFileSizeLbl2;
				}
				set
				{
					_ListFileSizeLbl2 = value;
					OnPropertyChanged();
				}
			}

			public string ListStartCutLbl
			{
				get
				{
					return _ListStartCutLbl;
				}
				set
				{
					_ListStartCutLbl = value;
					OnPropertyChanged();
				}
			}

			public string ListEndCutLbl
			{
				get
				{
					return _ListEndCutLbl;
				}
				set
				{
					_ListEndCutLbl = value;
					OnPropertyChanged();
				}
			}

			/// <summary>
			/// Properties whose names end in "vis" or "Icovis" hold visibility as strings, not as
			/// Visibility values, so any text can be stored and the bindings decide what it means.
			/// </summary>
			public string listCutButtonVis
			{
				get
				{
					return _listCutButtonVis;
				}
				set
				{
					_listCutButtonVis = value;
					OnPropertyChanged();
				}
			}

			public string listFileIcovis
			{
				get
				{
					return _listFileIcovis;
				}
				set
				{
					_listFileIcovis = value;
					OnPropertyChanged();
				}
			}

			/// <summary>
			/// Unlike most of its neighbours, this setter and the ListOutFileSizeIcovis setter only
			/// store the value.
			/// </summary>
			public string VidOutCodInfoIcovis
			{
				get
				{
					return _VidOutCodInfoIcovis;
				}
				set
				{
					_VidOutCodInfoIcovis = value;
				}
			}

			public string ListOutFileSizeIcovis
			{
				get
				{
					return _ListOutFileSizeIcovis;
				}
				set
				{
					_ListOutFileSizeIcovis = value;
				}
			}

			public string listOuttimeIcovis
			{
				get
				{
					return _listOuttimeIcovis;
				}
				set
				{
					_listOuttimeIcovis = value;
					OnPropertyChanged();
				}
			}

			public string listStartIcovis
			{
				get
				{
					return _listStartIcovis;
				}
				set
				{
					_listStartIcovis = value;
					OnPropertyChanged();
				}
			}

			public string listEndIcovis
			{
				get
				{
					return _listEndIcovis;
				}
				set
				{
					_listEndIcovis = value;
					OnPropertyChanged();
				}
			}

			/// <summary>
			/// Holds the checked state as a string rather than a bool.
			/// </summary>
			public string ListCheck
			{
				get
				{
					return _ListCheck;
				}
				set
				{
					_ListCheck = value;
					OnPropertyChanged();
				}
			}

			public string listVidIcovis
			{
				get
				{
					return _listVidIcovis;
				}
				set
				{
					_listVidIcovis = value;
					OnPropertyChanged();
				}
			}

			public string listAudIcovis
			{
				get
				{
					return _listAudIcovis;
				}
				set
				{
					_listAudIcovis = value;
					OnPropertyChanged();
				}
			}

			public string ItemModify
			{
				get
				{
					return _ItemModify;
				}
				set
				{
					_ItemModify = value;
					OnPropertyChanged();
				}
			}

			/// <summary>
			/// The only bool property. Its setter stores the value and raises nothing.
			/// </summary>
			public bool IsItemSelected
			{
				get
				{
					return _IsItemSelected;
				}
				set
				{
					_IsItemSelected = value;
				}
			}

			public string listTimerVis
			{
				get
				{
					return _listTimerVis;
				}
				set
				{
					_listTimerVis = value;
					OnPropertyChanged();
				}
			}

			/// <summary>
			/// The progress value and maximum are strings, so any numeric binding target has to
			/// convert them. An empty or non-numeric string cannot become a number.
			/// </summary>
			public string ProgressbarValue
			{
				get
				{
					return _ProgressbarValue;
				}
				set
				{
					_ProgressbarValue = value;
					OnPropertyChanged();
				}
			}

			public string ProgressbarMaximumValue
			{
				get
				{
					return _ProgressbarMaximumValue;
				}
				set
				{
					_ProgressbarMaximumValue = value;
					OnPropertyChanged();
				}
			}

			public string ListOutFileSizeLbl
			{
				get
				{
					return _ListOutFileSizeLbl;
				}
				set
				{
					_ListOutFileSizeLbl = value;
					OnPropertyChanged();
				}
			}

			public string ListOutTimeLbl
			{
				get
				{
					return _ListOutTimeLbl;
				}
				set
				{
					_ListOutTimeLbl = value;
					OnPropertyChanged();
				}
			}

			public string VidOutCodInfoLbl
			{
				get
				{
					return _VidOutCodInfoLbl;
				}
				set
				{
					_VidOutCodInfoLbl = value;
					OnPropertyChanged();
				}
			}

			public string VidOutBitrInfoLbl
			{
				get
				{
					return _VidOutBitrInfoLbl;
				}
				set
				{
					_VidOutBitrInfoLbl = value;
					OnPropertyChanged();
				}
			}

			public string AudOutCodInfoLbl
			{
				get
				{
					return _AudOutCodInfoLbl;
				}
				set
				{
					_AudOutCodInfoLbl = value;
					OnPropertyChanged();
				}
			}

			public string AudOutBitrInfoLbl
			{
				get
				{
					return _AudOutBitrInfoLbl;
				}
				set
				{
					_AudOutBitrInfoLbl = value;
					OnPropertyChanged();
				}
			}

			/// <summary>
			/// The remaining time, elapsed time and percent are stored as display text, so no
			/// arithmetic is done with them here.
			/// </summary>
			public string RemainTime
			{
				get
				{
					return _RemainTime;
				}
				set
				{
					_RemainTime = value;
					OnPropertyChanged();
				}
			}

			public string ElapsedTime
			{
				get
				{
					return _ElapsedTime;
				}
				set
				{
					_ElapsedTime = value;
					OnPropertyChanged();
				}
			}

			public string Percent
			{
				get
				{
					return _Percent;
				}
				set
				{
					_Percent = value;
					OnPropertyChanged();
				}
			}

			public string preferredvis
			{
				get
				{
					return _preferredvis;
				}
				set
				{
					_preferredvis = value;
					OnPropertyChanged();
				}
			}

			public string metaBtvis
			{
				get
				{
					return _metaBtvis;
				}
				set
				{
					_metaBtvis = value;
					OnPropertyChanged();
				}
			}

			/// <summary>
			/// The icon properties hold strings, and what they refer to is up to the bindings that
			/// use them.
			/// </summary>
			public string StatusIcon
			{
				get
				{
					return _StatusIcon;
				}
				set
				{
					_StatusIcon = value;
					OnPropertyChanged();
				}
			}

			public string CutButtonIcon
			{
				get
				{
					return _CutButtonIcon;
				}
				set
				{
					_CutButtonIcon = value;
					OnPropertyChanged();
				}
			}

			public string CutButtonText
			{
				get
				{
					return _CutButtonText;
				}
				set
				{
					_CutButtonText = value;
					OnPropertyChanged();
				}
			}

			/// <summary>
			/// Reads the current delegate, builds a combined delegate, and publishes it only if
			/// _PropertyChanged still holds the delegate that was read. If another thread changed
			/// it in between, CompareExchange returns the newer value and the loop tries again from
			/// there. For example, if both A and B subscribe at once, one of them retries and the
			/// list ends up holding both.
			/// </summary>
			public event PropertyChangedEventHandler PropertyChanged
			{
				add
				{
					PropertyChangedEventHandler propertyChangedEventHandler = _PropertyChanged;
					PropertyChangedEventHandler propertyChangedEventHandler2;
					do
					{
						propertyChangedEventHandler2 = propertyChangedEventHandler;
						PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Combine(propertyChangedEventHandler2, value);
						propertyChangedEventHandler = Interlocked.CompareExchange(ref _PropertyChanged, value2, propertyChangedEventHandler2);
					}
					while (propertyChangedEventHandler != propertyChangedEventHandler2);
				}
				remove
				{
					PropertyChangedEventHandler propertyChangedEventHandler = _PropertyChanged;
					PropertyChangedEventHandler propertyChangedEventHandler2;
					do
					{
						propertyChangedEventHandler2 = propertyChangedEventHandler;
						// Delegate.Remove removes the last matching entry and leaves the list
						// unchanged if the handler is not in it. Removing the only handler leaves
						// null.
						PropertyChangedEventHandler value2 = (PropertyChangedEventHandler)Delegate.Remove(propertyChangedEventHandler2, value);
						propertyChangedEventHandler = Interlocked.CompareExchange(ref _PropertyChanged, value2, propertyChangedEventHandler2);
					}
					while (propertyChangedEventHandler != propertyChangedEventHandler2);
				}
			}

			/// <summary>
			/// The CallerMemberName here is the stand-in declared in MainControl.Variables.cs, which
			/// the compiler does not fill in: every setter raises with a null name, so bindings
			/// refresh every property of the item, the ones set without notification too.
			/// </summary>
			protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
			{
				// Raises only when at least one handler is attached. With no subscribers, a setter
				// only stores its value.
				if (_PropertyChanged != null)
				{
					_PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
				}
			}
		}

		/// <summary>
		/// SetThreadExecutionState returns the thread's previous state flags, or 0 if the call
		/// fails.
		/// </summary>
		internal static class NativeMethods
		{
			/// <summary>
			/// ES_CONTINUOUS makes the state last until the next call that also passes it. Combined
			/// with ES_SYSTEM_REQUIRED (0x80000001), it keeps the system from sleeping, and
			/// ES_CONTINUOUS on its own clears that request.
			/// </summary>
			public const uint ES_CONTINUOUS = 2147483648u;

			public const uint ES_SYSTEM_REQUIRED = 1u;

			[DllImport("kernel32.dll", EntryPoint = "SetThreadExecutionState")]
			public static extern uint SetThreadExecutionState(uint esFlags);
		}

		/// <summary>
		/// Edges in Win32 RECT field order, so width is Right minus Left: Left 100 and Right 740
		/// give 640.
		/// </summary>
		public struct RECT
		{
			public int Left;

			public int Top;

			public int Right;

			public int Bottom;
		}

		/// <summary>
		/// Sequential layout keeps the fields in the native SHFILEINFO order. CharSet.Auto picks
		/// the wide-character form on current Windows.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
		private struct SHFILEINFO
		{
			public IntPtr hIcon;

			public int iIcon;

			public uint dwAttrs;

			/// <summary>
			/// Inline buffer of 260 characters, the Win32 path limit. Marshalling cuts longer text
			/// off at that size.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
			public string displayName;

			/// <summary>
			/// Inline buffer of 80 characters for the file type description.
			/// </summary>
			[MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
			public string typeName;
		}

		/// <summary>
		/// Values for the flags argument of SHAddToRecentDocs: the item is passed as an item ID
		/// list, an ANSI path or a wide-character path.
		/// </summary>
		private enum ShellAddRecentDocs
		{
			SHARD_PIDL = 1,
			SHARD_PATHA = 2,
			SHARD_PATHW = 3
		}
	}
}
