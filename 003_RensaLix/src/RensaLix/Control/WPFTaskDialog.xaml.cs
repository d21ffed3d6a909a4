/*
 * Builds a WPF task-dialog window. Every constructor first runs Init, which loads the XAML, hides
 * the progress bar, percent label and custom buttons, and shrinks the window. The constructor then
 * fills in the title, instruction and content, and optionally a header icon and expandable
 * details. MainImage picks the header picture and background, and TitleImage sets the window icon.
 * The details toggle grows or shrinks the window by the height saved in ExpandHeight, also showing
 * the progress bar and label when the bar is visible. Button clicks close the window only while
 * AutoClose or CancelBt is true.
 */
using System;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows;
using System.Windows.Controls;

namespace RensaLix.Control
{
    public partial class WPFTaskDialog : Window
    {
        /// <summary>
        /// Header styles applied by MainImage. None only recolours the instruction, and every other
        /// value loads an image and sets a background on stackPanel1.
        /// </summary>
        public enum Icons
        {
            None,
            SecuritySuccess,
            SecurityWarning,
            SecurityError,
            SecurityShield,
            SecurityShieldBlue,
            SecurityShieldGray,
            ShieldQuestion,
            URLIcon
        }

        /// <summary>
        /// Title-bar icon choices for TitleImage; None leaves the current window icon in place.
        /// </summary>
        public enum TitleIcons
        {
            None,
            Warning,
            Info,
            Question
        }
        /// <summary>
        /// Natural height of the expanded-details text, captured by Init before that element is
        /// collapsed to 0, so the details toggle can restore it and add it to the window height.
        /// </summary>
        double ExpandHeight = 0;

        /// <summary>
        /// Read at click time: while true, either custom button closes the dialog.
        /// </summary>
        public bool AutoClose = true;
        /// <summary>
        /// Read at click time: while true, the cancel button closes the dialog.
        /// </summary>
        public bool CancelBt = true;
        /// <summary>
        /// When true, the details are expanded as soon as the toggle button has loaded.
        /// </summary>
        public bool AutoShowDetails = false;
        /// <summary>
        /// Label the toggle shows while the details are collapsed; HideDetails is shown while they
        /// are expanded.
        /// </summary>
        public string ShowDetails = "Show Details";
        public string HideDetails = "Hide Details";

        /// <summary>
        /// Every constructor calls this first, because InitializeComponent creates the named
        /// elements that all later code touches.
        /// </summary>
        public void Init()
        {
            InitializeComponent();
            ProgressBar.Visibility = Visibility.Hidden;
            cancelButton.Visibility = Visibility.Visible;

            cancelButton.Click += close_Click;
            CustomButton1.Click += CustomButton_Click;
            CustomButton2.Click += CustomButton_Click;

            ContentExpandedInfo.Visibility = Visibility.Hidden;
            // The window starts at its full XAML size, so removing the details height leaves the
            // collapsed size.
            this.Height = this.Height - ContentExpandedInfo.Height;

            // With no details text the toggle stays hidden; only the constructor taking
            // expandedInfo makes it visible again.
            if (ContentExpandedInfo.Text == "")
            {
                ShowDetailsButton.Visibility = Visibility.Hidden;
            }

            // The bar was hidden a few lines above, so this branch always runs inside Init and
            // takes the bar's height out of the window.
            if (ProgressBar.Visibility == Visibility.Hidden)
            {
                this.Height = this.Height - ProgressBar.Height;
            }
            // Must be read before the height is zeroed below, or the toggle would later restore a
            // height of 0.
            ExpandHeight = ContentExpandedInfo.Height;
            ProgressBar.Height = 0;
            ContentExpandedInfo.Height = 0;
            ContentExpandedInfo.Visibility = System.Windows.Visibility.Hidden;
            // Uses ActualHeight, the size from the last layout pass, not the Height just set to 0.
            this.Height = this.Height - ContentExpandedInfo.ActualHeight;
            CustomButton1.Visibility = Visibility.Hidden;
            CustomButton2.Visibility = Visibility.Hidden;
            percentLabel.Visibility = Visibility.Hidden;
            percentLabel.Height = 0;
        }
        /// <summary>
        /// Minimal dialog with no content text, header icon or details.
        /// </summary>
        public WPFTaskDialog(string title, string instruction)
        {
            Init();
            Title = title;
            MainInstruction.Text = instruction;
        }
        
        public WPFTaskDialog(string title, string instruction, string content)
        {
            Init();
            Title = title;
            MainInstruction.Text = instruction;
            ContentText.Text = content;
        }

        public WPFTaskDialog(string title, string instruction, string content, Icons headicon)
        {
            Init();
            Title = title;
            MainInstruction.Text = instruction;
            ContentText.Text = content;
            MainImage(headicon);
        }

        /// <summary>
        /// Only this overload fills the expanded details; a null or empty expandedInfo keeps the
        /// toggle hidden.
        /// </summary>
        public WPFTaskDialog(string title, string instruction, string content, string expandedInfo, Icons headicon)
        {
            Init();
            Title = title;
            MainInstruction.Text = instruction;
            ContentText.Text = content;
            MainImage(headicon);
            if (expandedInfo != null && expandedInfo != "")
            {
                ContentExpandedInfo.Text = expandedInfo; ;
                ShowDetailsButton.Visibility = Visibility.Visible;
            }
        }

        /// <summary>
        /// Loads the matching PNG from the application's packed resources as the window icon.
        /// </summary>
        public void TitleImage(TitleIcons image)
        {
            switch (image)
            {
                case TitleIcons.None:
                    break;
                case TitleIcons.Warning:
                    Uri WarnUri = new Uri("pack://application:,,,/Control/TaskDialogImages/warnMIcon.png");
                    this.Icon = BitmapFrame.Create(WarnUri);
                    break;
                case TitleIcons.Info:
                    Uri InfoUri = new Uri("pack://application:,,,/Control/TaskDialogImages/infoMIcon.png");
                    this.Icon = BitmapFrame.Create(InfoUri);
                    break;
                case TitleIcons.Question:
                    Uri QuestionUri = new Uri("pack://application:,,,/Control/TaskDialogImages/questionMIcon.png");
                    this.Icon = BitmapFrame.Create(QuestionUri);
                    break;
            }
        }
        /// <summary>
        /// Sets the header image, the stackPanel1 gradient and sometimes the instruction colour.
        /// For example, SecurityWarning loads warningIcon.png, applies the WarningBg resource and
        /// turns the instruction black. The three shield values share shield-32.png and differ only
        /// in background. FindResource throws if a key is missing, and the cast requires each
        /// resource to be a LinearGradientBrush.
        /// </summary>
        public void MainImage(Icons image)
        {
            switch (image)
            {
                // MainIcon and the background stay untouched here.
                case Icons.None:
                    this.MainInstruction.Foreground = Brushes.MediumBlue;
                    break;
                case Icons.SecuritySuccess:
                    BitmapImage logo = new BitmapImage();
                    // UriSource has to be set between BeginInit and EndInit; the image loads when
                    // EndInit is called.
                    logo.BeginInit();
                    logo.UriSource = new Uri("pack://application:,,,/Control/TaskDialogImages/okIcon.png");
                    logo.EndInit();
                    MainIcon.Source = logo;
                    stackPanel1.Background = ((LinearGradientBrush)this.FindResource("OKBg"));
                    break;
                case Icons.SecurityWarning:
                    BitmapImage logo1 = new BitmapImage();
                    logo1.BeginInit();
                    logo1.UriSource = new Uri("pack://application:,,,/Control/TaskDialogImages/warningIcon.png");
                    logo1.EndInit();
                    MainIcon.Source = logo1;
                    stackPanel1.Background = ((LinearGradientBrush)this.FindResource("WarningBg"));
                    this.MainInstruction.Foreground = Brushes.Black;
                    break;
                case Icons.SecurityError:
                    BitmapImage logo2 = new BitmapImage();
                    logo2.BeginInit();
                    logo2.UriSource = new Uri("pack://application:,,,/Control/TaskDialogImages/errorIcon.png");
                    logo2.EndInit();
                    MainIcon.Source = logo2;
                    stackPanel1.Background = ((LinearGradientBrush)this.FindResource("ErrorBg"));
                    break;
                case Icons.SecurityShield:
                    BitmapImage logo3 = new BitmapImage();
                    logo3.BeginInit();
                    logo3.UriSource = new Uri("pack://application:,,,/Control/TaskDialogImages/shield-32.png");
                    logo3.EndInit();
                    MainIcon.Source = logo3;
                    stackPanel1.Background =Brushes.White;
                    this.MainInstruction.Foreground = Brushes.MediumBlue;
                    break;
                case Icons.SecurityShieldBlue:
                    BitmapImage logo4 = new BitmapImage();
                    logo4.BeginInit();
                    logo4.UriSource = new Uri("pack://application:,,,/Control/TaskDialogImages/shield-32.png");
                    logo4.EndInit();
                    MainIcon.Source = logo4;
                    stackPanel1.Background = ((LinearGradientBrush)this.FindResource("BlueBg"));
                    break;
                case Icons.SecurityShieldGray:
                    BitmapImage logo5 = new BitmapImage();
                    logo5.BeginInit();
                    logo5.UriSource = new Uri("pack://application:,,,/Control/TaskDialogImages/shield-32.png");
                    logo5.EndInit();
                    MainIcon.Source = logo5;
                    stackPanel1.Background = ((LinearGradientBrush)this.FindResource("GrayBg"));
                    break;
                case Icons.ShieldQuestion:
                    BitmapImage logo6 = new BitmapImage();
                    logo6.BeginInit();
                    logo6.UriSource = new Uri("pack://application:,,,/Control/TaskDialogImages/questionIcon.png");
                    logo6.EndInit();
                    MainIcon.Source = logo6;
                    stackPanel1.Background =((LinearGradientBrush)this.FindResource("BlueBg"));
                    break;
                case Icons.URLIcon:
                    BitmapImage logo7 = new BitmapImage();
                    logo7.BeginInit();
                    logo7.UriSource = new Uri("pack://application:,,,/Control/TaskDialogImages/URLAdd32.png");
                    logo7.EndInit();
                    MainIcon.Source = logo7;
                    stackPanel1.Background = ((LinearGradientBrush)this.FindResource("GrayBg"));
                    break;
            }
        }

        /// <summary>
        /// Shared Click handler for both custom buttons.
        /// </summary>
        public void CustomButton_Click(object sender, RoutedEventArgs e)
        {
            if (this.AutoClose == true)
            {
                this.Close();
            }
        }
        
        /// <summary>
        /// Attached to the cancel button in Init.
        /// </summary>
        public void close_Click(object sender, RoutedEventArgs e)
        {
            if(this.CancelBt==true)
            this.Close();
        }

        /// <summary>
        /// Expands or collapses the details according to the toggle's new IsChecked state, resizing
        /// the window from its current ActualHeight, and swaps the button's label between
        /// HideDetails and ShowDetails. Example: with ActualHeight 200 and ExpandHeight 60,
        /// expanding sets Height to 260. If the progress bar is visible, the bar and label each get
        /// 15 px and the window is grown by that as well.
        /// </summary>
        private void ShowDetailsButton_Click(object sender, RoutedEventArgs e)
        {
            // The label lives in a TextBlock inside the button's visual tree, found by
            // FindVisualChild.
            System.Windows.Controls.Primitives.ToggleButton tb = sender as System.Windows.Controls.Primitives.ToggleButton;

            /// get the TextBlock that is inside the Button
            TextBlock textBlock = FindVisualChild<TextBlock>(tb);

            /// check the togglebutton's new status
            if (ShowDetailsButton.IsChecked == true)
            {
                /// make the expanded info visible
                ContentExpandedInfo.Height = ExpandHeight;
                ContentExpandedInfo.Visibility =Visibility.Visible;
                this.Height = this.ActualHeight + ExpandHeight;

                // The progress bar and percent label are revealed only together with the details.
                if (ProgressBar.Visibility == Visibility.Visible)
                {
                    ProgressBar.Height = 15;
                    percentLabel.Visibility = Visibility.Visible;
                    percentLabel.Height = 15;
                    this.Height = this.ActualHeight + ExpandHeight + ProgressBar.Height;
                }
                
                /// switch the text of the ShowDetailsButton
                textBlock.Text = this.HideDetails;
            }
            else
            {
                /// make the expanded info invisible
                ContentExpandedInfo.Height = 0;
                ContentExpandedInfo.Visibility = Visibility.Hidden;
                
                // When collapsing, the progress bar's height is taken off first and then the bar
                // and label are zeroed.
                if (ProgressBar.Visibility == Visibility.Visible)
                {
                    this.Height = this.ActualHeight - ContentExpandedInfo.ActualHeight - ProgressBar.Height;
                    percentLabel.Visibility = Visibility.Hidden;
                    ProgressBar.Height = 0;
                    percentLabel.Height = 0;
                }
                this.Height = this.ActualHeight - ContentExpandedInfo.ActualHeight;

                textBlock.Text = this.ShowDetails;
            }
        }

        /// <summary>
        /// Depth-first search that tests each direct child before descending into it, and returns
        /// the first element of type childItem or null. For a button whose tree is Border &gt;
        /// ContentPresenter &gt; TextBlock, it returns that TextBlock.
        /// </summary>
        private static childItem FindVisualChild<childItem>(System.Windows.DependencyObject obj)
           where childItem : System.Windows.DependencyObject
        {
            // A leaf has zero children, so the loop is skipped and null is returned.
            for (int i = 0; i <System.Windows. Media.VisualTreeHelper.GetChildrenCount(obj); i++)
            {
                System.Windows.DependencyObject child = System.Windows.Media.VisualTreeHelper.GetChild(obj, i);
                if (child != null && child is childItem)
                    return (childItem)child;
                else
                {
                    childItem childOfChild = FindVisualChild<childItem>(child);
                    if (childOfChild != null)
                        return childOfChild;
                }
            }
            return null;
        }

        /// <summary>
        /// By Loaded the button's template has been applied, so its inner TextBlock exists and can
        /// receive the collapsed label.
        /// </summary>
        private void ShowDetailsButton_Loaded(object sender, RoutedEventArgs e)
        {
            System.Windows.Controls.Primitives.ToggleButton tb = sender as System.Windows.Controls.Primitives.ToggleButton;
            TextBlock textBlock = FindVisualChild<TextBlock>(tb);
            textBlock.Text = ShowDetails;
            if (AutoShowDetails == true)
            {
                // Setting IsChecked from code does not raise Click, so the handler is called
                // directly to perform the resize.
                ShowDetailsButton.IsChecked = true;
                ShowDetailsButton_Click(sender, e);
                
            }
        }

        /// <summary>
        /// Opens the link's target with the shell's default handler for that URI.
        /// </summary>
        private void MoreLink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Uri.ToString());
        }

        private void ContentLink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(e.Uri.ToString());
        }

        /// <summary>
        /// The cast truncates, so a value of 42.7 is shown as "42%".
        /// </summary>
        private void ProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            percentLabel.Content =(int)ProgressBar.Value+"%";
        }
    }
}
