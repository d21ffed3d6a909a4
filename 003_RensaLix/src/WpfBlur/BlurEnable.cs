/*
 * Puts a blurred, translucent backdrop behind a WPF window through Windows native calls.
 * Windows7_11Blur first checks that DWM composition is on, then makes the window and its
 * composition target transparent. It builds a rounded GDI region from a Border's corner radii
 * using RoundedRect2. It then applies both DwmEnableBlurBehindWindow with that region and
 * SetWindowCompositionAttribute with a blur-behind accent policy. Because it reads the window
 * handle and ActualWidth/ActualHeight, it needs the window to be created and laid out first.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Runtime.InteropServices;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Interop;
using System.Windows.Media;

namespace WpfBlur
{
	class BlurEnable
	{
		/// <summary>
		/// Values for AccentPolicy.AccentState; only ACCENT_ENABLE_BLURBEHIND is used here.
		/// </summary>
		internal enum AccentState
		{
			ACCENT_DISABLED = 1,
			ACCENT_ENABLE_GRADIENT = 0,
			ACCENT_ENABLE_TRANSPARENTGRADIENT = 2,
			ACCENT_ENABLE_BLURBEHIND = 3,
			ACCENT_INVALID_STATE = 4
		}

		internal enum WindowCompositionAttribute
		{
			/// <summary>
			/// Attribute id that selects the accent policy in SetWindowCompositionAttribute.
			/// </summary>
			WCA_ACCENT_POLICY = 19
		}

		/// <summary>
		/// Sequential layout so the struct marshals as attribute id, then payload pointer, then
		/// payload size in bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct WindowCompositionAttributeData
		{
			public WindowCompositionAttribute Attribute;
			public System.IntPtr Data;
			public int SizeOfData;
		}

		/// <summary>
		/// Payload copied to unmanaged memory and referenced by
		/// WindowCompositionAttributeData.Data.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		internal struct AccentPolicy
		{
			public AccentState AccentState;
			public int AccentFlags;
			public int GradientColor;
			public int AnimationId;
		}

		[SuppressUnmanagedCodeSecurity]
		static class NativeMethods
		{
			/// <summary>
			/// PreserveSig = false makes the marshaler throw on a failing HRESULT and return the
			/// out value as the result.
			/// </summary>
			[DllImport("dwmapi.dll", PreserveSig = false)]
			public static extern bool DwmIsCompositionEnabled();

			[DllImport("dwmapi.dll", PreserveSig = false)]
            public static extern void DwmEnableBlurBehindWindow(System.IntPtr hwnd, ref DWM_BLURBEHIND blurBehind);

			[Flags]
			public enum DWM_BB
			{
                DWM_BB_ENABLE = 1,
                DWM_BB_BLURREGION = 2,

				/// <summary>
				/// Makes the window's background transition to the new settings when the window is maximized. 
				/// </summary>
                DWM_BB_TRANSITIONONMAXIMIZED = 4
			}

			/// <summary>
			/// Native blur-behind settings; dwFlags marks which of the other fields apply.
			/// </summary>
			public struct DWM_BLURBEHIND
			{
				public DWM_BB dwFlags;
				public bool fEnable;
				public System.IntPtr hRgnBlur;
				public bool fTransitionOnMaximized;
			}
		}  

		[DllImport("user32.dll")]
		internal static extern int SetWindowCompositionAttribute(System.IntPtr hwnd, ref WindowCompositionAttributeData data);
		/// <summary>
		/// Builds a closed path with a quarter-circle arc at each corner, clockwise from top-left.
		/// Each radius is doubled because an arc's bounding box spans its diameter. A zero radius
		/// adds a zero-length line at the corner point, so the figure still passes through that
		/// corner. Example: bounds (0,0,100,50) with all radii 5 give 10x10 boxes at (0,0), (90,0),
		/// (90,40) and (0,40).
		/// </summary>
		public static GraphicsPath RoundedRect2(Rectangle bounds, int TopLeft, int TopRight, int BottomLeft, int BottomRight)
		{
			int TL = TopLeft * 2;
			int TR = TopRight * 2;
			int BL = BottomLeft * 2;
			int BR = BottomRight * 2;

			Rectangle TLa = new Rectangle(bounds.Location, new System.Drawing.Size(TL, TL));
			Rectangle TRa = new Rectangle(bounds.Location, new System.Drawing.Size(TR, TR));
			Rectangle BLa = new Rectangle(bounds.Location, new System.Drawing.Size(BL, BL));
			Rectangle BRa = new Rectangle(bounds.Location, new System.Drawing.Size(BR, BR));

			GraphicsPath path = new GraphicsPath();
			
			if (TopLeft == 0)
				path.AddLine(TLa.Location, TLa.Location);
			else path.AddArc(TLa, 180, 90);

			// Right-aligns the top-right box.
			TRa.X = bounds.Right - TR;
			if (TopRight == 0)
				path.AddLine(TRa.Location, TRa.Location);
			else path.AddArc(TRa, 270, 90);

			BRa.X = bounds.Right - BR;
			BRa.Y = bounds.Bottom - BR;
			if (BottomRight == 0)
				path.AddLine(BRa.Location, BRa.Location);
			else path.AddArc(BRa, 0, 90);

			// The bottom-left box ends at the left edge and the bottom.
			BLa.X = bounds.Right - BL;
			BLa.Y = bounds.Bottom - BL;
			BLa.X = bounds.Left;
			if (BottomLeft == 0)
				path.AddLine(BLa.Location, BLa.Location);
			else path.AddArc(BLa, 90, 90);
			path.CloseFigure();
			return path;
		}

		/// <summary>
		/// Turn the blur on for <paramref name="window"/>
		/// </summary>
		/// <param name="window">The window to turn blur on</param>
		public static void Windows7_11Blur(Border mainB, Window window)
		{
			// Without desktop composition nothing is changed.
			if (!NativeMethods.DwmIsCompositionEnabled()) 
				return;

			IntPtr hwnd = new WindowInteropHelper(window).Handle;
			var src = HwndSource.FromHwnd(hwnd);
			// Device pixels per DIP on each axis, for example (1.25, 1.25) at 120 DPI.
			var scale = src.CompositionTarget.TransformToDevice.Transform(new Vector(1, 1));
			// A transparent WPF background and composition target let the blurred backdrop show
			// through.
			window.Background = System.Windows.Media.Brushes.Transparent;
            src.CompositionTarget.BackgroundColor = System.Windows.Media.Colors.Transparent;
			using (GraphicsPath p = new GraphicsPath())
			{
				// Inset area starting at (2,2). Width is ActualWidth minus 4 scaled pixels minus
				// 4, so 400 at scale 1.25 gives 400 - 5 - 4 = 391.
				Rectangle rect = new Rectangle(2, 2, (int)(window.ActualWidth-(4 * scale.X )-4), (int)(window.ActualHeight - (4 * scale.Y ) -4));
				using(GraphicsPath path = RoundedRect2(rect,(int)mainB.CornerRadius.TopLeft,(int)mainB.CornerRadius.TopRight,(int)mainB.CornerRadius.BottomLeft,(int)mainB.CornerRadius.BottomRight))
				using (Region region = new Region(path))
				using(Graphics g = Graphics.FromHwnd(hwnd))
				{
					// GDI region handle for the blur area; released after both native calls.
					IntPtr hRgn = region.GetHrgn(g);
					{
						p.AddRectangle(rect);
						
						// Create and populate the blur-behind structure
						var blurBehind = new NativeMethods.DWM_BLURBEHIND()
						{
                            dwFlags = NativeMethods.DWM_BB.DWM_BB_ENABLE | NativeMethods.DWM_BB.DWM_BB_BLURREGION | NativeMethods.DWM_BB.DWM_BB_TRANSITIONONMAXIMIZED,
							fEnable = true,
							hRgnBlur = hRgn,
							fTransitionOnMaximized = true
						};
						// Blur-behind accent with AnimationId 2; every other field stays zero.
						var accent = new AccentPolicy();
						accent.AnimationId = 2;
						accent.AccentState = AccentState.ACCENT_ENABLE_BLURBEHIND;

						int accentStructSize = Marshal.SizeOf(accent);
						// Unmanaged copy of the policy, freed once SetWindowCompositionAttribute
						// returns.
						IntPtr accentPtr = Marshal.AllocHGlobal(accentStructSize);
						Marshal.StructureToPtr(accent, accentPtr, false);

						var data = new WindowCompositionAttributeData();
						data.Attribute = WindowCompositionAttribute.WCA_ACCENT_POLICY;
						data.SizeOfData = accentStructSize;
						data.Data = accentPtr;

						// Applies DWM blur-behind limited to the rounded region, then the accent
						// policy.
						NativeMethods.DwmEnableBlurBehindWindow(hwnd, ref blurBehind);
						SetWindowCompositionAttribute(hwnd, ref data);
						Marshal.FreeHGlobal(accentPtr);
						region.ReleaseHrgn(hRgn);
					}
				}			
			}
		}
	}
}
