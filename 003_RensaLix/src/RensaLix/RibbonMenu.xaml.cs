using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using Ini;
using WForms = System.Windows.Forms;


namespace RensaLix
{
    /// <summary>
    /// RibbonMenu.xaml etkileşim mantığı
    /// </summary>
    public partial class RibbonMenu : Window
    {
        static string RootPath = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        private string ErrorLOGpath = System.IO.Path.GetTempPath();
        public static bool isDark;

        private IniFile ini = new IniFile(RootPath + "\\" + "Settings.ini");
        public static WForms.NotifyIcon ni = new WForms.NotifyIcon();
        public delegate void TextAvailableEventHandler(int ID, string paths);
        public event TextAvailableEventHandler MenuEvents;
        private bool IsClose = false;
        public RibbonMenu()
        {
            InitializeComponent();
            RecentFilesAdd();
        }

        public void Theme(bool IsDark)
        {
            if (IsDark)
            {
                leftPanel.Background = (LinearGradientBrush)Application.Current.Resources["Dark_RibbonMenuLeft"];
                OpenLb.Foreground = (SolidColorBrush)Application.Current.Resources["Dark_RibbonMenuTextColor"];
                SaveLb.Foreground = (SolidColorBrush)Application.Current.Resources["Dark_RibbonMenuTextColor"];
                ExpLb.Foreground = (SolidColorBrush)Application.Current.Resources["Dark_RibbonMenuTextColor"];
                ImpLb.Foreground = (SolidColorBrush)Application.Current.Resources["Dark_RibbonMenuTextColor"];
                SetLb.Foreground = (SolidColorBrush)Application.Current.Resources["Dark_RibbonMenuTextColor"];
                LangLb.Foreground = (SolidColorBrush)Application.Current.Resources["Dark_RibbonMenuTextColor"];
                EventLb.Foreground = (SolidColorBrush)Application.Current.Resources["Dark_RibbonMenuTextColor"];
                AboutLb.Foreground = (SolidColorBrush)Application.Current.Resources["Dark_RibbonMenuTextColor"];
                ExitLb.Foreground = (SolidColorBrush)Application.Current.Resources["Dark_RibbonMenuTextColor"];
                rightPanel.Background = (LinearGradientBrush)Application.Current.Resources["Dark_RibbonMenuRight"];
                RecentFilesLabel.Foreground = (SolidColorBrush)Application.Current.Resources["Dark_RibbonMenuTextColor"];
                footerPanel.Background = (LinearGradientBrush)Application.Current.Resources["Dark_RibbonFooter"];
                footerPanelBrd.BorderBrush = (SolidColorBrush)Application.Current.Resources["Dark_RibbonFooterBrd"];
                topPanel.Background = (LinearGradientBrush)Application.Current.Resources["Dark_RibbonTop"];
                topBrd.BorderBrush = (SolidColorBrush)Application.Current.Resources["Dark_RibbonFooterBrd"];
                mainBrd.BorderBrush = (SolidColorBrush)Application.Current.Resources["Dark_RibbonMainBrd"];
            }
        }
        private void wind1_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            IsClose = true;
        }

        private void wind1_Deactivated(object sender, EventArgs e)
        {
            if (IsClose == false)
            {
                this.Close();
            }
        }

        private void wind1_Unloaded(object sender, RoutedEventArgs e)
        {
#if DEBUG
            MainWindow mw = (MainWindow)this.Owner;
            mw.Link2.Text = "Debug info->Method:Wind1_Unloaded close";

            mw.Link2.Text = "Debug info->Method:Wind1_Unloaded (new implementation for close ?Focusable?) ";
            var bc = new BrushConverter();
            mw.Link2.Foreground = (Brush)bc.ConvertFrom("#FFFFE75C");
#endif
        }

        private void wind1_FocusableChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
#if DEBUG
            MainWindow mw = (MainWindow)this.Owner;
            mw.Link2.Text = "Debug info->Method:wind1_FocusableChanged(new implementation for close !Focusable?) ";
            var bc = new BrushConverter();
            mw.Link2.Foreground = (Brush)bc.ConvertFrom("#FFFFE75C");
#endif
        }

        #region Entegrate Things

        [DllImport("Shell32.dll", CharSet = CharSet.Auto)]
        private static extern IntPtr SHGetFileInfo(
                    string path,
                    uint attrs,
                    ref SHFILEINFO info,
                    uint size,
                    uint flags);
        [DllImport("User32.dll")]
        private static extern bool DestroyIcon(IntPtr hIcon);
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Auto)]
        private struct SHFILEINFO
        {
            public IntPtr hIcon;
            public int iIcon;
            public uint dwAttrs;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 260)]
            public string displayName;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = 80)]
            public string typeName;
        }
        private void RecentFilesAdd()
        {
            recentFileItems.Items.Clear();
            try
            {
                #region GetRecentFiles

                if (System.IO.File.Exists(RootPath + "\\Configs\\" + "FileHistory.txt"))
                {
                    List<string> RecentFiles = System.IO.File.ReadLines(RootPath + "\\Configs\\" + "FileHistory.txt").ToList();
                    for (int n = 0; n < RecentFiles.Count; n++)
                    {
                        StackPanel source = new StackPanel();
                        source.Orientation = Orientation.Horizontal;
                        StackPanel stackPanel = new StackPanel();
                        stackPanel.Orientation = Orientation.Horizontal;
                        Button button = new Button();
                        button.Style = (Style)Application.Current.Resources["RibbonStyleButton"];
                        Image image = new Image();
                        image.Height = 16.0;
                        image.Width = 16.0;
                        Label label = new Label();
                        label.Padding = new Thickness(0.0);
                        label.Foreground = System.Windows.Media.Brushes.MediumBlue;
                        if (RibbonMenu.isDark == true)
                        {
                            label.Foreground = System.Windows.Media.Brushes.WhiteSmoke;
                        }
                        label.Content = System.IO.Path.GetFileName(RecentFiles[n]);
                        if (System.IO.File.Exists(RecentFiles[n]))
                        {
                            SHFILEINFO psfi = default(SHFILEINFO);
                            IntPtr intPtr = SHGetFileInfo(RecentFiles[n], 0u, ref psfi, (uint)Marshal.SizeOf((object)psfi), 257u);
                            ImageSource imageSource2 = Imaging.CreateBitmapSourceFromHIcon(psfi.hIcon, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                            DestroyIcon(psfi.hIcon);
                            image.BeginInit();
                            image.Source = imageSource2;
                            image.EndInit();
                        }
                        else
                        {
                            if (RecentFiles[n] != "" && RecentFiles[n] != "http://" && RecentFiles[n] != "https://")
                            {
                                BitmapImage bitmapImage = new BitmapImage();
                                bitmapImage.BeginInit();
                                bitmapImage.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/" + "remove.png");
                                bitmapImage.EndInit();
                                image.Source = bitmapImage;
                                button.IsEnabled = false;
                            }
                            if (RecentFiles[n].StartsWith("http://") || RecentFiles[n].StartsWith("https://"))
                            {
                                BitmapImage bitmapImage2 = new BitmapImage();
                                bitmapImage2.BeginInit();
                                bitmapImage2.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/" + "url_link-icon.png");
                                bitmapImage2.EndInit();
                                image.Source = bitmapImage2;
                                button.IsEnabled = true;
                            }
                        }
                        stackPanel.Children.Add(image);
                        stackPanel.Children.Add(label);
                        button.Click += recentItem_Click;
                        button.Content = stackPanel;
                        button.Tag = RecentFiles[n];
                        button.Height = 21.0;
                        button.ToolTip = button.Tag.ToString();
                        button.Padding = new Thickness(0.0);
                        button.Width = 220.0;
                        Button button2 = new Button();
                        Image image2 = new Image();
                        image2.Height = 16.0;
                        image2.Width = 16.0;
                        button2.Style = (Style)Application.Current.Resources["RibbonStyleButton"];
                        BitmapImage bitmapImage3 = new BitmapImage();
                        bitmapImage3.BeginInit();
                        bitmapImage3.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/" + "historyRemoveMenuIcon.png");
                        image2.Source = bitmapImage3;
                        bitmapImage3.EndInit();
                        button2.Content = image2;
                        button2.Width = 24.0;
                        button2.Height = 21.0;
                        button2.Tag = n;
                        button2.ToolTip = RecentFiles[n];
                        button2.Click += recentItemRemove_Click;
                        source.Children.Add(button);
                        source.Children.Add(button2);
                        recentFileItems.Items.Add(source);
                    }
                }
                else
                {
                    System.IO.File.Create(RootPath + "\\Configs\\" + "FileHistory.txt").Dispose();
                }

                #endregion GetRecentFiles
            }
            catch (Exception ex)
            {
#if DEBUG
                MainWindow mw = (MainWindow)System.Windows.Application.Current.MainWindow;
                mw.Link2.Text = "Debug info->Method:RecentFilesAdd(); message:" + ex.Message;
                var bc = new BrushConverter();
                mw.Link2.Foreground = (Brush)bc.ConvertFrom("#FFC31111");
#endif
                if (System.IO.Directory.Exists(ErrorLOGpath))
                {
                    string Logpath = ErrorLOGpath + "\\Error_RensaLix_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm") + ".txt";
                    System.IO.File.AppendAllText(Logpath, ("Message :" + ex.Message) + Environment.NewLine + ("StackTrace :" + ex.StackTrace) +
                                    "" + Environment.NewLine + ("Date :" + DateTime.Now.ToString()));
                    string Error = Environment.NewLine + "-----------------------------------------------------------------------------" + Environment.NewLine;
                    System.IO.File.AppendAllText(Logpath, Error);
                }
            }
        }
        private void recentItem_Click(object sender, EventArgs e)
        {
            string[] paths = new string[] { ((Button)sender).Tag.ToString() };
            if (paths[0].StartsWith("https://") || paths[0].StartsWith("http://")) { MenuEvents.Invoke(9, paths[0]); }
            else { MenuEvents.Invoke(0, paths[0]); }
            this.Close();
        }
        private void recentItemRemove_Click(object sender, EventArgs e)
        {
            if (File.Exists(RootPath + "\\Configs\\" + "FileHistory.txt"))
            {
                string[] lines = System.IO.File.ReadAllLines(RootPath + "\\Configs\\" + "FileHistory.txt");
                var newlines = lines.Where(line => line != ((Button)sender).ToolTip.ToString());
                System.IO.File.WriteAllLines(RootPath + "\\Configs\\" + "FileHistory.txt", newlines);
                RecentFilesAdd();
            }
        }
        #endregion Entegrate Things

        #region MenuButtons

        private void FileAddRibbonMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuEvents.Invoke(0, "");
            this.Close();
        }

        private void SettingsRibbonMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuEvents.Invoke(4, "");
            this.Close();
        }

        private void AboutRibbonMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuEvents.Invoke(7, "");
            this.Close();
        }

        #endregion MenuButtons

        #region ClipBoardCustomSaveImplementation

        private void CustSaveRibbonMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuEvents.Invoke(1, "");
            this.Close();
        }
        #endregion ClipBoardCustomSaveImplementation

        #region Get_set implementation

        private void SetExportRibbonMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuEvents.Invoke(2, "");
            this.Close();
        }

        private void SetImportRibbonMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuEvents.Invoke(3, "");
            this.Close();
        }

        #endregion Get_set implementation

        private void ExitRibbonMenu_Click(object sender, RoutedEventArgs e)
        {
            MenuEvents.Invoke(8, "");
            this.Close();
        }

        private void EventsRibbonMenu_MouseEnter(object sender, MouseEventArgs e)
        {
            this.menuItemsPanel.Visibility = Visibility.Visible;
        }

        private void EventsRibbonMenu_MouseLeave(object sender, MouseEventArgs e)
        {
            this.menuItemsPanel.Visibility = Visibility.Hidden;
        }

        #region FooterMenuButtonEvents
        private void MenuShutdown_Click(object sender, RoutedEventArgs e)
        {
            MenuEvents.Invoke(11, "");
        }

        private void MenuReboot_Click(object sender, RoutedEventArgs e)
        {
            MenuEvents.Invoke(12, "");
        }

        private void MenuLogout_Click(object sender, RoutedEventArgs e)
        {
            MenuEvents.Invoke(13, "");
        }

        private void MenuHibernate_Click(object sender, RoutedEventArgs e)
        {
            MenuEvents.Invoke(14, "");
        }

        private void MenuSleep_Click(object sender, RoutedEventArgs e)
        {
            MenuEvents.Invoke(15, "");
        }

        private void MenuExit_Click(object sender, RoutedEventArgs e)
        {
            MenuEvents.Invoke(16, "");
        }

        private void MenuNothing_Click(object sender, RoutedEventArgs e)
        {
            MenuEvents.Invoke(10, "");
        }

        private void menuItemsPanel_MouseEnter(object sender, MouseEventArgs e)
        {
            this.menuItemsPanel.Visibility = Visibility.Visible;
        }

        #endregion FooterMenuButtonEvents
    }
}
