/*
 * Handles switching between the main ribbon tabs and choosing where a DVD is written, either to an
 * ISO file or to a drive. Selecting a tab rebuilds the main menu, then sets the convert button's
 * caption and icon, the start hint text and image, the preset panel and the clipboard viewer for
 * either download mode or convert mode. The DVD tab also disables the convert button and
 * recalculates the size. The chosen DVD target is shown in DVDPath, with a remove button appended
 * to DVDPathStackPanel, and the drive choice is stored in DVDCreate.BurnDVD and DvdDrive.
 */
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using RensaLix.Control;
using RensaLix.Forms;
using PelmeLix;
using Microsoft.Win32;
using System.Windows.Controls.Ribbon;
using ViennaConv;

namespace RensaLix
{
    public partial class MainControl : System.Windows.Controls.UserControl
    {
        #region ---- YouTube download process ----
        #endregion

        private void Ribbon_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            BitmapImage bitmap = new BitmapImage();
            BitmapImage bitmap2 = new BitmapImage();
            // The main menu is cleared and rebuilt only for whichever of these three tabs reports
            // itself selected.
            foreach (RibbonTab tab in new[] { ConvertTab, DVDCreateTab, DownloadTab })
            {
                if (tab.IsSelected) { ClearMainMenu(); SelectedMainMenu(tab); }
            }
            // Download mode disables presets and opens the clipboard viewer. The else branch,
            // taken for both the convert and DVD tabs, reverses these settings.
            if (DownloadTab.IsSelected)
            {
                ConvertButton.IsEnabled = true;
                ConvertBtText.Text = "Letöltés indítása";
                bitmap.BeginInit();
                bitmap.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/media_down.png", UriKind.Absolute);
                bitmap.EndInit();
                bitmap2.BeginInit();
                bitmap2.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/url_icon48.png", UriKind.Absolute);
                bitmap2.EndInit();
                ConvertBtImage.Source = bitmap;
                presetStpanel.IsEnabled = false;
                InitCBViewer();
                startText.Text = "Videó vagy zeneletöltéséhez az URL cím beillesztése gombbal adj hozzá érvényes webcímet. \r\nMegj.: Ha szürke az URL cím beillesztése gomb, akkor nem jó a webcím vagy nem támogatott!";
                startImage.Source = bitmap2;
                listView1.Cursor = null;
                // With an empty list, the border holding the start text and image is shown so the
                // hint set above is visible.
                if (!(listView1.Items.Count > 0))
                {
                    ListBorderVisible(true);
                }
            }
            else
            {
                ConvertButton.IsEnabled = true;
                bitmap.BeginInit();
                bitmap.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/Convert24.png", UriKind.Absolute);
                bitmap.EndInit();
                bitmap2.BeginInit();
                bitmap2.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/video_music.png", UriKind.Absolute);
                bitmap2.EndInit();
                ConvertBtText.Text = "Konvertálás";
                startText.Text = "Kattints vagy húzzd ide a videó, zenefájlokat.";
                startImage.Source = bitmap2;
                ConvertBtImage.Source = bitmap;
                presetStpanel.IsEnabled = true;
                CloseCBViewer();
                listView1.Cursor = Cursors.Hand;
                if (!(listView1.Items.Count > 0))
                {
                    ListBorderVisible(true);
                }
            }

            // This runs after the else branch, so the DVD tab first gets the convert-mode setup.
            // Here it overrides the convert button to disabled and passes the slider value as a
            // string to the size calculation.
            if (DVDCreateTab.IsSelected)
            {
                ConvertButton.IsEnabled = false;
                DVDSizeCalculate(DVDSizeSlide.Value.ToString());
            }
        }

        private void ISOSelectBt_Click(object sender, RoutedEventArgs e)
        {
            Microsoft.Win32.SaveFileDialog dlg = new Microsoft.Win32.SaveFileDialog();
            dlg.FileName = "";
            dlg.Filter = "ISO Fájl (*.iso)|*.iso|Minden fájl (*.*)|*.*";

            if (dlg.ShowDialog() == true)
            {
                DVDPath.Content = dlg.FileName;
                DVDPath.ToolTip = dlg.FileName;
                DVDPathDelButton();
                DVDWrite.IsEnabled = false;
                // DVDPathDelButton disables StartDVDCreate, so it must be re-enabled after that
                // call.
                StartDVDCreate.IsEnabled = true;
            }
        }

        /// <summary>
        /// Appends a remove button after the panel's first two children. Any existing third child
        /// is dropped first, so repeated selections keep a single remove button. StartDVDCreate is
        /// left disabled, and callers turn it back on.
        /// </summary>
        private void DVDPathDelButton()
        {
            System.Windows.Controls.Ribbon.RibbonButton ClearButton = new System.Windows.Controls.Ribbon.RibbonButton();
            if (DVDPathStackPanel.Children.Count > 2)
            {
                DVDPathStackPanel.Children.RemoveAt(DVDPathStackPanel.Children.Count - 1);
            }
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/remove.png", UriKind.Absolute);
            ClearButton.SmallImageSource = bitmap;
            bitmap.EndInit();
            ClearButton.Click += new RoutedEventHandler(DVDFileRemove_Click);
            ClearButton.Width = 20;
            ClearButton.Height = 16;
            DVDPathStackPanel.Children.Add(ClearButton);
            StartDVDCreate.IsEnabled = false;
        }
        private void DVDFileRemove_Click(object sender, RoutedEventArgs e)
        {
            DVDPath.Content = "";
            // Index 2 is the remove button added by DVDPathDelButton, and this handler is attached
            // only to that button.
            DVDPathStackPanel.Children.RemoveAt(2);
            DVDWrite.IsEnabled = false;
            // Resets the drive burn settings that DvdDrive_Click sets, so an earlier drive choice
            // is not kept.
            DVDCreate.BurnDVD = false;
            DVDCreate.DvdDrive = "";
            StartDVDCreate.IsEnabled = false;
        }

        private void DvdDrive_Click(object sender, RoutedEventArgs e)
        {
            RibbonMenuItem ribbonMenuItem = (sender as RibbonMenuItem);
            // Clears the previous target and its remove button before showing the new drive.
            if (DVDPathStackPanel.Children.Count > 2)
            {
                DVDPath.Content = "";
                DVDPathStackPanel.Children.RemoveAt(2);
            }
            DVDPath.Content = ribbonMenuItem.Header;
            DVDPath.ToolTip = ribbonMenuItem.Header;
            DVDPathDelButton();
            DVDWrite.IsEnabled = true;
            // Binding and then unbinding the Print command leaves DVDWriteCat with no command.
            DVDWriteCat.Command = ApplicationCommands.Print;
            DVDWriteCat.Command = null;
            DVDCreate.BurnDVD = true;
            // The drive string is read back from DVDPath, so the stored drive matches the menu
            // item's header as displayed.
            DVDCreate.DvdDrive = DVDPath.Content.ToString();
            StartDVDCreate.IsEnabled = true;
        }
    }
}
