/*
 * Menu, ribbon and context-menu handlers of MainControl act on the items of listView1 and on view,
 * sort, power-action and preset settings. Most item handlers first store the clicked or selected
 * ListViewItemsData in the shared ListviewObject field and then work on that object. Removing
 * items also stops the item's encoding process by its ID, refreshes the counters and recalculates
 * the DVD size when DVDCreateTab is selected. The Sort* handlers only choose the SortBy property
 * name, and the ascending and descending handlers later apply it to the list's default collection
 * view. Preset export writes the preset name and icon tag to XML, while import goes through
 * SettingsPreload and then refreshes the labels with CodecsLabels.
 */
using Ini;
using Microsoft.Win32;
using System.Windows.Controls.Ribbon;
using NAudio.Wave;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Automation.Peers;
using System.Windows.Automation.Provider;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using System.Xml.Linq;
using RensaLix.Forms;
using PelmeLix;
using ListBox = System.Windows.Controls.ListBox;
using MouseEventArgs = System.Windows.Input.MouseEventArgs;



namespace RensaLix
{
    /// <summary>
    /// Interaction logic for MainControl.xaml
    /// </summary>
    public partial class MainControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Click event delete item from the list
        /// </summary>
        private void RemoveListItem(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Get the position of the cursor when the user clicked the mouse.
            DependencyObject obj = (DependencyObject)e.OriginalSource;

            // Moving up the chain of elements from the original source
            // until the ListViewItem is found.
            while (obj != null && !(obj is System.Windows.Controls.ListViewItem))
            {
                // GetParent climbs one visual level per pass and returns null above the root, so a
                // click outside any row ends the loop with obj null.
                obj = System.Windows.Media.VisualTreeHelper.GetParent(obj);
            }

            // A ListViewItem was not among the elements clicked.
            if (obj == null)
                return;

            // Find the data behind the ListViewItem.
            int index = listView1.ItemContainerGenerator.IndexFromContainer(obj);
            // IndexFromContainer returns -1 when the found ListViewItem was not generated by
            // listView1, so nothing is removed in that case.
            if (index == -1)
                return;

            // The item goes into the shared ListviewObject field, and it stays there after the row
            // is removed so its ID and IsEncoding flag can still be read below.
            ListviewObject = (ListViewItemsData)listView1.Items[index];

            // If the click command is successful and the image is not default image, remove image from the Cache
            if (ListviewObject.ListImage_Thumbnail != "pack://application:,,,/ViennaResources;Component/Images/onlyAudioIcon.png" && ListviewObject.ListImage_Thumbnail != "pack://application:,,,/ViennaResources;Component/Images/NoAvailableThumbnail.png")
            {
                Uri uriResult;
                // Only a thumbnail that is not an absolute http or https URI is treated as a local
                // cache file. For example, an https address gives result true and is left alone,
                // while an absolute local path parses with the file scheme, gives result false and
                // is deleted.
                bool result = Uri.TryCreate(ListviewObject.ListImage_Thumbnail, UriKind.Absolute, out uriResult)
                         && (uriResult.Scheme == Uri.UriSchemeHttp || uriResult.Scheme == Uri.UriSchemeHttps);

                if (!result)
                {
                    try
                    {
                        // Any failure to delete the thumbnail file, such as a missing or locked
                        // file, is swallowed so that the row is still removed.
                        System.IO.File.Delete(ListviewObject.ListImage_Thumbnail);
                    }
                    catch (Exception)
                    { }
                }
            }


            listView1.Items.RemoveAt(index);
            // DeleteIDInfo and StopProgram both run after the row is gone, and they get the ID
            // from ListviewObject rather than from the list.
            Youtube.DeleteIDInfo(ListviewObject.ID);
            if (ListviewObject.IsEncoding)
            {
                // Only an item flagged IsEncoding has a process to stop, and the item's ID is
                // passed to identify it.
                ViennaConv.FFMpegStop.StopProgram(ListviewObject.ID);
            }
            // Both counters are refreshed after the removal, so they already reflect the smaller
            // item count.
            ListViewItemsCounter();
            this.CheckedCounter();

            // When the last item is removed, the empty-list start message returns. On the download
            // tab, the button caption, its icon, the help text and the background icon are also
            // reset to the download-start state.
            if (listView1.Items.Count <= 0)
            {
                // ListBorderVisible(true) sets the hand cursor, which the download-tab branch
                // below clears again, because clicking the empty list on that tab does not open
                // the file dialog.
                ListBorderVisible(true);
                this.CloseCBViewer();
                BitmapImage BT_BITMAPImage = new BitmapImage();
                BitmapImage listBG_BITMAPImage = new BitmapImage();
                if (DownloadTab.IsSelected)
                {
                    ConvertBtText.Text = "Letöltés indítása";
                    // BitmapImage properties such as UriSource must be set between BeginInit and
                    // EndInit, and the image loads from the pack URI when EndInit runs.
                    BT_BITMAPImage.BeginInit();
                    BT_BITMAPImage.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/media_down.png");
                    BT_BITMAPImage.EndInit();

                    listBG_BITMAPImage.BeginInit();
                    listBG_BITMAPImage.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/url_icon48.png");
                    listBG_BITMAPImage.EndInit();

                    ConvertBtImage.Source = BT_BITMAPImage;
                    presetStpanel.IsEnabled = false;
                    // CloseCBViewer ran above for every empty-list case, but InitCBViewer runs
                    // again only when the download tab is selected.
                    this.InitCBViewer();
                    startText.Text = "Videó vagy zeneletöltéséhez az URL cím beillesztése gombbal adj hozzá érvényes webcímet. \r\nMegj.: Ha szürke az URL cím beillesztése gomb, akkor nem jó a webcím vagy nem támogatott!";
                    startImage.Source = listBG_BITMAPImage;
                    listView1.Cursor = null;
                }
            }
            // If the item is read_only and deleted from the list, the size should be changed
            if (DVDCreateTab.IsSelected)
            {
                // This path passes "5000" to DVDSizeCalculate, while the context-menu and
                // clear-all paths pass an empty string.
                this.DVDSizeCalculate("5000");
            }
        }

        /// <summary>
        /// Remove item from list with ContexMenu
        /// </summary>
        private void RemoveListItemContexMenu(object sender, RoutedEventArgs e)
        {
            // This handler needs a selected row, because it indexes Items with SelectedIndex
            // directly.
            ListviewObject = ((ListViewItemsData)listView1.Items[listView1.SelectedIndex]);
            if (ListviewObject.IsEncoding)
            {
                ViennaConv.FFMpegStop.StopProgram(ListviewObject.ID);
            }

            // Unlike RemoveListItem, this path does not delete the thumbnail, call
            // Youtube.DeleteIDInfo or CheckedCounter, or restore the empty-list panel.
            listView1.Items.Remove(listView1.SelectedItem);
            ListViewItemsCounter();
            // If the item is read_only and deleted from the list, the size should be changed
            if (DVDCreateTab.IsSelected)
            {
                this.DVDSizeCalculate("");
            }
        }

        /// <summary>
        /// Remove all Items from list
        /// </summary>
        private void MClearAll_Click(object sender, RoutedEventArgs e)
        {
            pass = 0;
            // GetProcesses lists every process on the machine. Each one is kept only if its name
            // is ffmpeg and its Id equals the ID of a list item that is currently encoding.
            Process[] processList = Process.GetProcesses();
            foreach (Process theprocess in processList)
            {
                // Only the ffmpeg processes of the list's running items are matched, not other
                // ffmpeg processes on the machine.
                if (theprocess.ProcessName == "ffmpeg" && listView1.Items.Cast<ListViewItemsData>().Any(item => item.IsEncoding && item.ID == theprocess.Id))
                {
                    // For each matched process, it is killed, statusprocess is set to 1, and the
                    // progress bar is reset to 0 out of 100.
                    theprocess.Kill();
                    statusprocess = 1;

                    progressBar1.Maximum = 100;
                    progressBar1.Value = 0;
                }
            }

            // The list is cleared only after the process scan, because the scan reads the items'
            // IDs and IsEncoding flags.
            listView1.Items.Clear();
            ListViewItemsCounter();
            // If the item is read_only and deleted from the list, the size should be changed
            if (DVDCreateTab.IsSelected)
            {
                this.DVDSizeCalculate("");
            }
        }

        /// <summary>
        /// This handler needs a selected item. It opens the properties window modeless with Show,
        /// passing the item's source file path in ReturnedText.
        /// </summary>
        private void FilePropertiesContextmenu_Click(object sender, RoutedEventArgs e)
        {
            ListviewObject = (ListViewItemsData)listView1.SelectedItem;
            // The object initializer sets ReturnedText before Show is called.
            FilePropertiesForm frmx = new FilePropertiesForm() { ReturnedText = ListviewObject.SourceFilePath };
            frmx.Show();
        }

        /// <summary>
        /// The rename dialog is modal and owned by this control's window. Its TextAvailable event
        /// delivers the new name to FileRename_TextAvailable.
        /// </summary>
        private void MRename_Click(object sender, RoutedEventArgs e)
        {
            ListviewObject = (ListViewItemsData)listView1.SelectedItem;
            FileRename frmx = new FileRename(ListviewObject.ItemsName);
            frmx.Owner = Window.GetWindow(this);
            frmx.TextAvailable += new FileRename.TextAvailableEventHandler(FileRename_TextAvailable);
            frmx.ShowDialog();
        }

        //Rename the ListViewItem
        void FileRename_TextAvailable(string T)
        {
            // The new name is applied to whichever item is selected when the event is raised, not
            // to a reference taken when the dialog opened.
            ListviewObject = (ListViewItemsData)listView1.SelectedItem;
            ListviewObject.ItemsName = T;
            // Items.Refresh regenerates the item views so the changed ItemsName appears in the
            // list.
            listView1.Items.Refresh();
        }

        /// <summary>
        /// Double-clicking the name opens the same rename flow as MRename_Click.
        /// </summary>
        private void listnameLB_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            ListviewObject = (ListViewItemsData)listView1.SelectedItem;
            FileRename frmx = new FileRename(ListviewObject.ItemsName);
            frmx.Owner = Window.GetWindow(this);
            frmx.TextAvailable += new FileRename.TextAvailableEventHandler(FileRename_TextAvailable);
            frmx.ShowDialog();
        }

        // ABC Listazas
        private void SortAscending_Click(object sender, RoutedEventArgs e)
        {
            // This does nothing until one of the Sort* handlers has set SortBy to a property name.
            if (SortBy != "")
            {
                // The existing sort descriptions are cleared first, so only one sort key applies.
                // SortBy must name a ListViewItemsData property, such as ItemsName.
                CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(listView1.Items);
                view.SortDescriptions.Clear();
                view.SortDescriptions.Add(new SortDescription(SortBy, ListSortDirection.Ascending));
            }
        }

        private void SortDescending_Click(object sender, RoutedEventArgs e)
        {
            if (SortBy != "")
            {
                // This mirrors SortAscending_Click, with Descending as the only difference.
                CollectionView view = (CollectionView)CollectionViewSource.GetDefaultView(listView1.Items);
                view.SortDescriptions.Clear();
                view.SortDescriptions.Add(new SortDescription(SortBy, ListSortDirection.Descending));
            }
        }

        /// <summary>
        /// An item is moved by removing it and inserting it one slot earlier, then selecting it
        /// again. For example, index 3 ends up at index 2 and stays selected, while index 0 is left
        /// unchanged.
        /// </summary>
        private void MoveUp_Click(object sender, RoutedEventArgs e)
        {
            if (listView1.SelectedItem != null)
            {
                var index = listView1.SelectedIndex;
                if (index > 0)
                {
                    var itemToMove = listView1.Items[index];
                    listView1.Items.RemoveAt(index);
                    listView1.Items.Insert(index - 1, itemToMove);
                    listView1.SelectedIndex = (index - 1);
                }
            }
        }

        /// <summary>
        /// The guard keeps the last item in place. For example, with 5 items, index 4 is not moved,
        /// while index 2 is moved to 3 and selected there.
        /// </summary>
        private void MoveDown_Click(object sender, RoutedEventArgs e)
        {
            if (listView1.SelectedItem != null)
            {
                var index = listView1.SelectedIndex;
                if (index < listView1.Items.Count - 1 && index > -1)
                {
                    var itemToMove = listView1.Items[index];
                    listView1.Items.RemoveAt(index);
                    listView1.Items.Insert(index + 1, itemToMove);
                    listView1.SelectedIndex = (index + 1);
                }
            }
        }

        /// <summary>
        /// shortcut ribbonmenu: Open file dialog to add files to list
        /// </summary>
        private void FileAddRibbonMenu_Click(object sender, RoutedEventArgs e)
        {
            // Open file dialog to add files to list
            OpenFiles();
        }

        /// <summary>
        /// shortcut ribbonmenu: Open file dialog to add files to list
        /// </summary>
        private void MFileAdd_Click(object sender, RoutedEventArgs e)
        {
            // Open file dialog to add files to list
            OpenFiles();
        }

        /// <summary>
        /// Visible-hide the statusbar
        /// </summary>
        public void statusBarHideShow()
        {
            // IsChecked is a bool?, so comparing it with true treats both null and false as
            // hidden.
            if (ShowStatusBar.IsChecked == true)
            {
                Statusbar.Visibility = Visibility.Visible;
            }
            else
            {
                Statusbar.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Switch to compact view
        /// </summary>
        public void CompactMode()
        {
            // NormalView and CompactView act as a pair, so one of them is kept checked as the opposite of the
            // other.
            if (CompactView.IsChecked == true)
            {
                // CompactView and NormalView are kept as opposite states of each other. NormalMode
                // applies the same rule from the other side.
                NormalView.IsChecked = false;
            }
            else
            {
                NormalView.IsChecked = true;
            }
            // The custom aspect button is collapsed in compact mode, and NormalMode shows it
            // again.
            aspectcusBt.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Switch to normal view
        /// </summary>
        public void NormalMode()
        {
            if (NormalView.IsChecked == true)
            {
                CompactView.IsChecked = false;
            }
            else
            {
                CompactView.IsChecked = true;
            }
            aspectcusBt.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Ribbonview: Show or Hide the StatusBar
        /// </summary>
        private void ShowStatusBar_Click(object sender, RoutedEventArgs e)
        {
            statusBarHideShow();
        }

        /// <summary>
        /// Ribbonview: Compact View
        /// </summary>
        private void CompactView_Click(object sender, RoutedEventArgs e)
        {
            CompactMode();
        }

        /// <summary>
        /// Ribbonview: Normal View
        /// </summary>
        private void NormalView_Click(object sender, RoutedEventArgs e)
        {
            NormalMode();
        }

        /// <summary>
        /// BackgroundColor: Default color
        /// </summary>
        private void ColorDefault_Click(object sender, RoutedEventArgs e)
        {
            // BackgroundColors receives 0 from this handler and 1 from ColorGray_Click.
            BackgroundColors(0);
        }

        /// <summary>
        /// BackgroundColor: Gray color
        /// </summary>
        private void ColorGray_Click(object sender, RoutedEventArgs e)
        {
            BackgroundColors(1);
        }

        /// <summary>
        /// Open settingsWindow with write settings.
        /// </summary>
        private void SettingsRibbonMenu_Click(object sender, RoutedEventArgs e)
        {
            // Open settings window for write settings
            SettingsWindow frmx = new SettingsWindow();
            // The settings window is modal, and its ClearRecent event is routed to
            // ClearRecentItemsEvent so the recent-file list empties while the dialog is open.
            frmx.Owner = Window.GetWindow(this);
            frmx.ClearRecent += new SettingsWindow.ClearRecentEventHandler(ClearRecentItemsEvent);
            frmx.ShowDialog();
        }

        private void ClearRecentItemsEvent()
        {
            //Clear recent items clearButton
            recentFileItems.Items.Clear();
            // Items.Refresh runs after the clear so the recent list redraws empty.
            recentFileItems.Items.Refresh();
        }

        private void CheckAll_Click(object sender, RoutedEventArgs e)
        {
            // SelectAll keeps the toggle state. Each click either sets every item's ListCheck to
            // "True" or sets every item's ListCheck to "False", then flips SelectAll.
            listView1.Focusable = true;
            if (SelectAll == false)
            {
                for (int i = 0; i < listView1.Items.Count; i++)
                {
                    // Each item is selected in turn before it is changed. When the loop ends, the
                    // last item is left selected.
                    listView1.SelectedIndex = i;
                    listView1.SelectedItem = listView1.Items[i];
                    ListviewObject = (ListViewItemsData)listView1.SelectedItem;
                    ListviewObject.IsItemSelected = true;
                    ListviewObject.ListCheck = "True";
                    // Items.Refresh runs once for each item so that each changed ListCheck
                    // appears.
                    listView1.Items.Refresh();
                }
                SelectAll = true;
            }
            else
            {
                for (int i = 0; i < listView1.Items.Count; i++)
                {
                    listView1.SelectedIndex = i;
                    listView1.SelectedItem = listView1.Items[i];
                    ListviewObject = (ListViewItemsData)listView1.SelectedItem;
                    ListviewObject.IsItemSelected = true;
                    ListviewObject.ListCheck = "False";
                    listView1.Items.Refresh();
                }
                SelectAll = false;
            }
        }




        /// <summary>
        /// This opens the same modal settings window as SettingsRibbonMenu_Click, but AboutShow is
        /// called before ShowDialog.
        /// </summary>
        private void AboutRibbonMenu_Click(object sender, RoutedEventArgs e)
        {
            // Open settings window for write settings
            SettingsWindow frmx = new SettingsWindow();
            frmx.Owner = Window.GetWindow(this);
            frmx.ClearRecent += new SettingsWindow.ClearRecentEventHandler(ClearRecentItemsEvent);
            frmx.AboutShow();
            frmx.ShowDialog();
        }

        private void screenCustomBt_Selected(object sender, RoutedEventArgs e)
        {
            // Capture is set to true before ScreenResolution opens as a modal dialog.
            ScreenResolution frmx = new ScreenResolution();
            frmx.Owner = Window.GetWindow(this);
            frmx.Capture = true;
            frmx.ShowDialog();
        }

        public void CustomScreenEvent(object sender, EventArgs e)
        {
        }

        private void MenuShutdown_Click(object sender, RoutedEventArgs e)
        {
            // Each Menu* handler stores its own value in shutcommand, from 1 to 6, and shows the
            // matching icon in EventIcon. MenuNothing_Click stores 0 and removes the icon.
            shutcommand = 1;
            BitmapImage shutbtSmallIcon = new BitmapImage();
            shutbtSmallIcon.BeginInit();
            shutbtSmallIcon.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/shutdown-icon.png");
            shutbtSmallIcon.EndInit();
            EventIcon.Source = shutbtSmallIcon;
        }

        private void MenuReboot_Click(object sender, RoutedEventArgs e)
        {
            shutcommand = 2;
            BitmapImage shutbtSmallIcon = new BitmapImage();
            shutbtSmallIcon.BeginInit();
            shutbtSmallIcon.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/reboot-icon.png");
            shutbtSmallIcon.EndInit();
            EventIcon.Source = shutbtSmallIcon;
        }

        private void MenuLogout_Click(object sender, RoutedEventArgs e)
        {
            shutcommand = 3;
            BitmapImage shutbtSmallIcon = new BitmapImage();
            shutbtSmallIcon.BeginInit();
            shutbtSmallIcon.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/logout-icon.png");
            shutbtSmallIcon.EndInit();
            EventIcon.Source = shutbtSmallIcon;
        }

        private void MenuHibernate_Click(object sender, RoutedEventArgs e)
        {
            shutcommand = 4;
            BitmapImage shutbtSmallIcon = new BitmapImage();
            shutbtSmallIcon.BeginInit();
            shutbtSmallIcon.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/hibernate-icon.png");
            shutbtSmallIcon.EndInit();
            EventIcon.Source = shutbtSmallIcon;
        }

        private void MenuSleep_Click(object sender, RoutedEventArgs e)
        {
            shutcommand = 5;
            BitmapImage shutbtSmallIcon = new BitmapImage();
            shutbtSmallIcon.BeginInit();
            shutbtSmallIcon.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/sleep-icon16.png");
            shutbtSmallIcon.EndInit();
            EventIcon.Source = shutbtSmallIcon;
        }

        private void MenuExit_Click(object sender, RoutedEventArgs e)
        {
            shutcommand = 6;
            BitmapImage shutbtSmallIcon = new BitmapImage();
            shutbtSmallIcon.BeginInit();
            shutbtSmallIcon.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/Close.SmallImage.png");
            shutbtSmallIcon.EndInit();
            EventIcon.Source = shutbtSmallIcon;
        }

        private void MenuNothing_Click(object sender, RoutedEventArgs e)
        {
            // Setting EventIcon.Source to null leaves no icon shown.
            shutcommand = 0;
            EventIcon.Source = null;
        }
        /// <summary>
        /// Open FileProperties window when the file must be checked
        /// </summary>
        private void FileProperties_Click(object sender, RoutedEventArgs e)
        {
            // Unlike FilePropertiesContextmenu_Click, this handler checks for a selection before
            // casting it.
            if (listView1.SelectedItem != null)
            {
                ListviewObject = (ListViewItemsData)listView1.SelectedItem;
                FilePropertiesForm frmx = new FilePropertiesForm()
                {
                    ReturnedText = ListviewObject.SourceFilePath
                };
                frmx.Show();
            }
        }
        /// <summary>
        /// The four sort toggles behave like a radio group. An index from 1 to 4 checks exactly one
        /// toggle and unchecks the rest, and any other value leaves them all unchanged.
        /// </summary>
        private void CheckSortButton(int index)
        {
            if (index == 1)
            {
                SortName.IsChecked = true;
            }
            switch (index)
            {
                case 1:
                    SortName.IsChecked = true;
                    SortDate.IsChecked = false;
                    SortTime.IsChecked = false;
                    SortSize.IsChecked = false;
                    break;

                case 2:
                    SortName.IsChecked = false;
                    SortDate.IsChecked = true;
                    SortTime.IsChecked = false;
                    SortSize.IsChecked = false;
                    break;

                case 3:
                    SortName.IsChecked = false;
                    SortDate.IsChecked = false;
                    SortTime.IsChecked = true;
                    SortSize.IsChecked = false;
                    break;

                case 4:
                    SortName.IsChecked = false;
                    SortDate.IsChecked = false;
                    SortTime.IsChecked = false;
                    SortSize.IsChecked = true;
                    break;
            }
        }

        /// <summary>
        /// Choosing a sort field only updates the toggles and SortBy, and the sort is applied later
        /// by SortAscending_Click or SortDescending_Click.
        /// </summary>
        private void SortName_Click(object sender, RoutedEventArgs e)
        {
            CheckSortButton(1);
            SortBy = "ItemsName";
        }

        private void SortDate_Click(object sender, RoutedEventArgs e)
        {
            CheckSortButton(2);
            SortBy = "ItemModify";
        }

        private void SortTime_Click(object sender, RoutedEventArgs e)
        {
            CheckSortButton(3);
            SortBy = "ListTimeLbl";
        }

        private void SortSize_Click(object sender, RoutedEventArgs e)
        {
            CheckSortButton(4);
            // Size sorting uses the ListFileSizeLbl2 property.
            SortBy = "ListFileSizeLbl2";
        }

        /// <summary>
        /// Open Custom preset window
        /// </summary>
        private void CustSaveRibbonMenu_Click(object sender, RoutedEventArgs e)
        {
            // The custom preset window is modeless. The lambda reads textBox1 when button1 is
            // clicked, so the name saved is whatever was typed at that moment, together with the
            // current SelectedPresetIcon.
            CustomPreset frm = new CustomPreset();     // instantiate form
            frm.Owner = Window.GetWindow(this);
            frm.button1.Click += (s, a) => SettingsPreload.CustomPresetSave(SelectedPresetIcon, frm.textBox1.Text);
            frm.Show();
        }

        /// <summary>
        /// Visible-hide the GetStareMessage
        /// </summary>
        private void ListBorderVisible(bool visible)
        {
            // isListborderVisible mirrors the state. The thicker border moves to ListViewBorder
            // while the start message is visible, and back to listView1 when items are present.
            isListborderVisible = visible;
            if (visible == true)
            {
                ListViewBorder.BorderThickness = new Thickness(2);
                listView1.BorderThickness = new Thickness(0);
                GetStart.Visibility = Visibility.Visible;
                listView1.Cursor = System.Windows.Input.Cursors.Hand;
            }
            else
            {
                ListViewBorder.BorderThickness = new Thickness(0);
                listView1.BorderThickness = new Thickness(1);
                GetStart.Visibility = Visibility.Collapsed;
                listView1.Cursor = null;
            }
        }

        /// <summary>
        /// GetStartMessage visible when no item is in the list
        /// </summary>
        private void listView1_MouseClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // A click on the empty list while the start message is visible opens the file dialog,
            // except on the download tab, where items are added by URL instead.
            if ((listView1.Items.Count == 0) && GetStart.Visibility == Visibility.Visible)
            {
                if (!DownloadTab.IsSelected)
                {
                    // Open file dialog to add files to list
                    OpenFiles();
                }
            }
        }

        /// <summary>
        /// Open the source folder
        /// </summary>
        private void MSourceFolder_Click(object sender, RoutedEventArgs e)
        {
            ListviewObject = (ListViewItemsData)listView1.SelectedItem;
            // GetDirectoryName yields the folder of the source file, and explorer.exe is started
            // with that folder as its argument.
            string path = System.IO.Path.GetDirectoryName(ListviewObject.SourceFilePath);
            if (path != "" || path != null)
            {
                Process.Start("explorer.exe", path);
            }
        }

        private void videodisabledCb_Checked(object sender, RoutedEventArgs e)
        {
            // While video is disabled, both video labels show "Letiltva". Unchecking restores them
            // from SettingsPreload.
            MusicFiles(true);
            SVCodecsLb.Content = "Letiltva";
            SVBitrateLb.Content = "Letiltva";
        }

        private void videodisabledCb_Unchecked(object sender, RoutedEventArgs e)
        {
            MusicFiles(false);
            SVCodecsLb.Content = SettingsPreload.VcodecsName;
            SVBitrateLb.Content = SettingsPreload.VBitrateName;
        }

        /// <summary>
        /// Video resizem AspectRatio 16:9
        /// </summary>
        private void aspectwBt_Checked(object sender, RoutedEventArgs e)
        {
            // The LoadedWindow guard skips this work when LoadedWindow is false. The three aspect
            // toggles act as mutually exclusive, and videoaspect is assigned only after the others
            // are cleared, because clearing aspectwBt can raise its Unchecked handler, which
            // blanks videoaspect.
            if (LoadedWindow)
            {
                aspectsBt.IsChecked = false;
                aspectcusBt.IsChecked = false;
                ViennaConv.FFMPEG.videoaspect = "16:9";
            }
        }

        /// <summary>
        /// Video resizem AspectRatio 4:3
        /// </summary>
        private void aspectsBt_Checked(object sender, RoutedEventArgs e)
        {
            // This handler keeps the same order as aspectwBt_Checked: it unchecks the other
            // toggles first, then sets videoaspect to "4:3".
            if (LoadedWindow)
            {
                aspectwBt.IsChecked = false;
                aspectcusBt.IsChecked = false;
                ViennaConv.FFMPEG.videoaspect = "4:3";
            }
        }

        /// <summary>
        /// Open resolution windows --> Video resizem Custom AspectRatio
        /// </summary>
        private void aspectcusBt_Checked(object sender, RoutedEventArgs e)
        {
            if (LoadedWindow)
            {
                // The resolution dialog is shown modally before the other two toggles are
                // unchecked. Unchecking aspectwBt afterwards can blank videoaspect through
                // aspectwBt_Unchecked.
                ScreenResolution frm = new ScreenResolution();
                frm.Owner = Window.GetWindow(this);
                frm.ShowDialog();
                aspectwBt.IsChecked = false;
                aspectsBt.IsChecked = false;
            }
        }

        /// <summary>
        /// Video resizem AspectRatio clear
        /// </summary>
        private void aspectwBt_Unchecked(object sender, RoutedEventArgs e)
        {
            if (LoadedWindow)
            {
                // Clearing videoaspect to an empty string removes the 16:9 value, and this also
                // runs when another aspect handler unchecks aspectwBt.
                ViennaConv.FFMPEG.videoaspect = "";
            }
        }

        /// <summary>
        /// CodecsLabels copies five codec, bitrate and container names from SettingsPreload into
        /// their labels. When presetButtonChanged is false, it also marks the preset as a custom
        /// setting with a fixed icon.
        /// </summary>
        private void CodecsLabels()
        {
            //Labels Read
            SVCodecsLb.Content = SettingsPreload.VcodecsName;
            SVBitrateLb.Content = SettingsPreload.VBitrateName;
            SVContainerLb.Content = SettingsPreload.ContainerName;
            SACodecsLb.Content = SettingsPreload.AcodecsName;
            SABitrateLb.Content = SettingsPreload.ABitrateName;
            if (presetButtonChanged == false)
            {
                presetsText.Content = "Egyéni beállítás";
                var custsettingsbitmap = new BitmapImage();
                custsettingsbitmap.BeginInit();
                // The single-string Uri constructor requires an absolute URI, so RootPath plus the
                // relative icon path must form one, or a UriFormatException is thrown.
                custsettingsbitmap.UriSource = new Uri(RootPath + "/Configs/PresetsImage/IconWindowsMovieMaker.png");
                custsettingsbitmap.EndInit();
                SelectedPresetIcon.Source = custsettingsbitmap;
                // Tag keeps the relative icon path. ExportPresets writes that path, and import
                // joins it with RootPath again.
                SelectedPresetIcon.Tag = "/Configs/PresetsImage/IconWindowsMovieMaker.png";
            }
        }

        /// <summary>
        /// Export Presets file for save settings in xml file for share other user
        /// </summary>
        /// <param name="fileName">Xml Filename</param>
        /// <param name="NamePreset">Add preset name</param>
        private void ExportPresets(string fileName, string NamePreset)
        {
            // The saved document has a CustomSettings root with a PresetName element and, only
            // when an icon source is set, a PresetIcon element that holds the Tag path.
            // XDocument.Save replaces an existing file of the same name.
            XDocument xmldoc = new XDocument();
            XElement custsettings = new XElement("CustomSettings");
            custsettings.Add(new XElement("PresetName", NamePreset));
            if (SelectedPresetIcon.Source != null) custsettings.Add(new XElement("PresetIcon", SelectedPresetIcon.Tag.ToString()));
            XElement root = new XElement("Root", new XElement("Child", "content"));
            xmldoc.Add(custsettings);
            xmldoc.Save(fileName);
        }

        private void SetExportRibbonMenu_Click(object sender, RoutedEventArgs e)
        {
            // Create a new save file dialog
            Microsoft.Win32.SaveFileDialog saveFileDialog1 = new Microsoft.Win32.SaveFileDialog();

            // Sets the current file name filter string, which determines
            // the choices that appear in the "Save as file type"
            // or "Files of type" box in the dialog box.
            saveFileDialog1.FileName = "";
            // The filter alternates between a display label and a pattern, so the XML filter
            // appears first.
            saveFileDialog1.Filter = "Xml Fájl|*.xml|Minden fájl (*.*)|*.*";

            // null check because 'showDialog()' returns an object of type 'bool?'
            // This happens if user presses save or cancel button
            if (saveFileDialog1.ShowDialog() == true)
            {
                // Write the contents of the file to disk.
                ExportPresets(saveFileDialog1.FileName, presetsText.Content.ToString());
            }
        }

        /// <summary>
        /// Import Presets file to load custom settings in "settings.ini" file
        /// </summary>
        private void SetInportRibbonMenu_Click(object sender, RoutedEventArgs e)
        {
            // Create a new open file dialog
            Microsoft.Win32.OpenFileDialog openFileDialog = new Microsoft.Win32.OpenFileDialog();

            // FilterIndex is 1-based, so the XML filter is preselected. RestoreDirectory puts the
            // current directory back after the dialog closes.
            openFileDialog.Filter = "Xml Fájl|*.xml|Minden fájl (*.*)|*.*";
            openFileDialog.FilterIndex = 1;
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Multiselect = true;

            //Nullcheck openfilename and Load Settings File
            //If cancel not load file.
            if (openFileDialog.ShowDialog() == true)
            {
                // With several files picked, FileName holds the first of them, and only that file
                // is passed to SettingsImport.
                SettingsPreload.SettingsImport(openFileDialog.FileName);
                //Load to labels!
                CodecsLabels();
                // CodecsLabels runs after the import so the labels show the imported values. A
                // non-null imported name and icon then replace the custom-setting name and icon
                // that CodecsLabels may have set.
                if (SettingsPreload.PresetName != null)
                {
                    presetsText.Content = SettingsPreload.PresetName;
                }
                if (SettingsPreload.PresetIcon != null)
                {
                    BitmapImage custsettingsbitmap = new BitmapImage();
                    custsettingsbitmap.BeginInit();
                    // The imported icon path is joined with RootPath in the same way as in
                    // CodecsLabels, and Tag keeps the relative form so that a later export writes
                    // the same path.
                    custsettingsbitmap.UriSource = new Uri(RootPath + SettingsPreload.PresetIcon);
                    custsettingsbitmap.EndInit();
                    SelectedPresetIcon.Source = custsettingsbitmap;
                    SelectedPresetIcon.Tag = SettingsPreload.PresetIcon;
                }
            }
        }
    }
}
