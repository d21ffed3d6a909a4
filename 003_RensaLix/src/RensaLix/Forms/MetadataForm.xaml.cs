/*
 * A WPF dialog that collects title, artist, composer, comment and year plus an optional cover
 * image, and returns them as a string of -metadata key="value" arguments through the
 * MetaDataAvailable event. The caller sets FileNameText, IDv3, CoverPath and ID before showing it,
 * and metafrm_Loaded copies those into the controls. The cover buttons replace or clear CoverPath.
 * The confirm button passes the string, CoverPath and the unchanged ID to subscribers, then closes
 * the window.
 */
using System;
using System.IO;
using System.Windows;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;

namespace RensaLix.Forms
{
	public partial class MetadataForm : Window
	{
		/// <summary>
		/// Callback signature: the assembled argument string, the chosen cover path (empty when
		/// none), and the caller-supplied ID.
		/// </summary>
		public delegate void TextAvailableEventHandler(string MetaData, string CoverPath, Int32 ID);

		/// <summary>
		/// Backing delegate for MetaDataAvailable; button1_Click invokes it directly.
		/// </summary>
		private TextAvailableEventHandler metaDataAvailableHandlers;

		public string FileNameText = "";

		/// <summary>
		/// When true at load, the checkbox starts checked and the text fields start disabled.
		/// </summary>
		public bool IDv3 = false;

		/// <summary>
		/// Cover image path; shown on load, replaced by the picker, and cleared by the restore
		/// button or when loading fails.
		/// </summary>
		public string CoverPath = "";

		/// <summary>
		/// Wraps each value in double quotes so a value containing spaces stays a single argument.
		/// </summary>
		string quote = "\"";

		public Int32 ID = 0;

		public MetadataForm() { InitializeComponent(); }

		private void button2_Click(object sender, RoutedEventArgs e) => this.Close();

		/// <summary>
		/// Explicit accessors route subscriptions to the backing delegate.
		/// </summary>
		public event TextAvailableEventHandler MetaDataAvailable { add { metaDataAvailableHandlers += value; } remove { metaDataAvailableHandlers -= value; } }

		private void metafrm_Loaded(object sender, RoutedEventArgs e)
		{
			// Shows only the name, without directory or extension.
			filenameTB.Text = Path.GetFileNameWithoutExtension(FileNameText);
			idv3Cb.IsChecked = IDv3;
			if (IDv3 == true)
				ControlsEnabler(false);

			try
			{
				BitmapImage bimg = new BitmapImage();
				bimg.BeginInit();
				// OnLoad reads the whole image during EndInit, so a bad or missing file throws
				// inside this try and the file is not held open afterwards.
				bimg.CacheOption = BitmapCacheOption.OnLoad;
				bimg.UriSource = new Uri(CoverPath, UriKind.RelativeOrAbsolute);
				bimg.EndInit();
				this.coverImage.Source = bimg;
				this.coverImage.Stretch = System.Windows.Media.Stretch.Uniform;
				// Gray shadow offset toward the lower right (310 degrees, depth 2).
				var dropShdaow = new System.Windows.Media.Effects.DropShadowEffect() { Color = new System.Windows.Media.Color { R = 128, G = 128, B = 128 }, Direction = 310, ShadowDepth = 2, BlurRadius = 3, };
				coverImage.Effect = dropShdaow;
			}
			catch (Exception)
			{ CoverPath = ""; }
		}

		/// <summary>
		/// Enables or disables the five editable tag fields together; load and the checkbox
		/// handlers use it.
		/// </summary>
		private void ControlsEnabler(Boolean IsEnable)
		{
			yearTB.IsEnabled = IsEnable;
			titleTB.IsEnabled = IsEnable;
			actorsTB.IsEnabled = IsEnable;
			composerTB.IsEnabled = IsEnable;
			commentsTB.IsEnabled = IsEnable;
		}

		private void idv3Cb_Checked(object sender, RoutedEventArgs e) => ControlsEnabler(false);

		private void idv3Cb_Unchecked(object sender, RoutedEventArgs e) => ControlsEnabler(true);

		private void CoverBt_Click(object sender, RoutedEventArgs e)
		{
			// Single-file picker that starts on the jpg/png/bmp filter, with an all-files
			// fallback.
			var openFileDialog1 = new Microsoft.Win32.OpenFileDialog() { Filter = "Kép Fájlok|*.jpg;*.png;*.bmp|Minden fájl (*.*)|*.*", FilterIndex = 1, RestoreDirectory = true, Multiselect = false };
			BitmapImage bimg;

			if (openFileDialog1.ShowDialog() == true)
			{
				// The path changes only when the user confirms; cancelling leaves the cover as it
				// was.
				CoverPath = openFileDialog1.FileName;
				bimg = new BitmapImage();
				bimg.BeginInit();
				bimg.UriSource = new Uri(openFileDialog1.FileName);
				bimg.EndInit();
				coverImage.Source = bimg;
			}
		}

		private void CoverRestoreBt_Click(object sender, RoutedEventArgs e)
		{
			// Clearing the path means no cover is reported; the placeholder image is only for
			// display.
			CoverPath = "";
			BitmapImage bimg = new BitmapImage();
			bimg.BeginInit();
			bimg.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/pictureNo.png");
			bimg.EndInit();
			coverImage.Source = bimg;
		}

		/// <summary>
		/// Appends a -metadata key="value" pair with a trailing space for each non-empty field, in
		/// the order title, artist, composer, comment, year. Disabled fields still count if they
		/// hold text. For example, title "A B" and year "1999" give -metadata title="A B" -metadata
		/// year="1999" followed by a space.
		/// </summary>
		private void button1_Click(object sender, RoutedEventArgs e)
		{
			string textboxtext = "";
			if (titleTB.Text != "")
				textboxtext = textboxtext + "-metadata title=" + quote + titleTB.Text + quote + " ";

			if (actorsTB.Text != "")
				textboxtext = textboxtext + "-metadata artist=" + quote + actorsTB.Text + quote + " ";

			if (composerTB.Text != "")
				textboxtext = textboxtext + "-metadata composer=" + quote + composerTB.Text + quote + " ";

			if (commentsTB.Text != "")
				textboxtext = textboxtext + "-metadata comment=" + quote + commentsTB.Text + quote + " ";

			if (yearTB.Text != "")
				textboxtext = textboxtext + "-metadata year=" + quote + yearTB.Text + quote + " ";

			// Subscribers receive the data before the window closes.
			metaDataAvailableHandlers.Invoke(textboxtext, CoverPath, ID);

			this.Close();
		}

		private void button2_Click_1(object sender, RoutedEventArgs e) => this.Close();
	}
}
