/*
 * Main ribbon window. The constructor prepares a tray icon that restores the window on
 * double-click, and it sets the title from the assembly's title attribute. When the SMTaskbar
 * setting in Settings.ini beside the executable is "true", minimizing hides the window and shows
 * the tray icon instead. AddControl hosts MainControl and hands it the taskbar progress item, and
 * closing is forwarded to MainControl.ClosingWindow.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Controls.Primitives;
using System.Windows.Controls.Ribbon;
using System.Windows.Threading;
using System.Drawing.Text;
using System.Windows.Shell;
using RensaLix.Control;

namespace RensaLix
{
    public partial class Win7 : RibbonWindow
    {
        /// <summary>
        /// Uses the static RootPath, which is initialised before any instance field initializer
        /// runs.
        /// </summary>
        Ini.IniFile ini = new Ini.IniFile(RootPath + "\\Settings.ini");
        MainControl userctrl = new MainControl();

        static string RootPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);

        /// <summary>
        /// Static, so every Win7 instance shares one tray icon.
        /// </summary>
        public static System.Windows.Forms.NotifyIcon ni = new System.Windows.Forms.NotifyIcon();

        public Win7()
        {
            InitializeComponent();
            
            Stream iconStream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/RensaLix;component/ViennaIcon.ico")).Stream;
            ni.Icon = new System.Drawing.Icon(iconStream);
            ni.Visible = false;
            ni.DoubleClick += delegate(object sender, EventArgs args)
            {               
                this.Show();
                this.WindowState = WindowState.Normal;
                ni.Visible = false;
                if (Application.Current.Properties["Arguments"] == "/StartMinimized")
                {
                    this.WindowState = WindowState.Minimized;
                }
            };
     
            System.Windows.Controls.ContextMenu menu = new System.Windows.Controls.ContextMenu();
            System.Windows.Controls.MenuItem item = new System.Windows.Controls.MenuItem();
            item.Header = "Kilépés";
            menu.Items.Add(item);

            var assembly = Assembly.GetExecutingAssembly();

            // Indexing with [0] throws if the assembly has no AssemblyTitleAttribute.
            var titleAttribute = assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0] as AssemblyTitleAttribute;
            this.Title = titleAttribute.Title;
        }

        private void OnExit_Click(EventArgs e)
        {
        }
              
        protected override void OnStateChanged(EventArgs e)
        {
            // The setting is read on every state change, and only an exact "true" enables hiding
            // to the tray.
            if (ini.IniReadValue("Settings", "SMTaskbar") == "true")
            {
                if (WindowState == WindowState.Minimized)
                {
                    ni.Visible = true;
                    
                    this.Hide();
                }
            }
            base.OnStateChanged(e);
        }

        /// <summary>
        /// Call once: a UIElement can have only one parent, so adding userctrl a second time
        /// throws.
        /// </summary>
        public void AddControl()
        {
            MainGridWin7.Children.Add(userctrl);
            userctrl.TaskBarItems = TaskbarProgressBar;
        }

        private void RibbonWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            userctrl.ClosingWindow();
        }
    }
}
