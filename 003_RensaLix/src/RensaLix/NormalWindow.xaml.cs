/*
 * Hosts the main control in a window that can hide to a system tray icon when minimized. An INI
 * setting, read on each state change, decides whether minimizing hides the window and shows the
 * shared tray icon. Double-clicking the icon restores the window and hides the icon again. The
 * control is created with the window but only appears once AddControl is called, which also hands
 * it the taskbar progress item.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using System.Windows.Shell;
using System.Windows.Forms;
using System.Windows.Threading;
using System.IO;
using System.Reflection;

namespace RensaLix
{
    public partial class NormalWindow : Window
    {
        private Ini.IniFile ini = new Ini.IniFile(RootPath + "\\Settings.ini");
        /// <summary>
        /// Being static, this is set before the instance field above builds the settings path from
        /// it; it holds the folder of the running assembly.
        /// </summary>
        private static string RootPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        public static NotifyIcon ni = new NotifyIcon();

        MainControl userctrl = new MainControl();

        public NormalWindow()
        {
            InitializeComponent();

            Stream iconStream = System.Windows.Application.GetResourceStream(new Uri("pack://application:,,,/RensaLix;component/ViennaIcon.ico")).Stream;
            ni.Icon = new System.Drawing.Icon(iconStream);
            ni.Visible = false;
            ni.DoubleClick +=
                delegate(object sender, EventArgs args)
                {
                    this.Show();
                    this.WindowState = System.Windows.WindowState.Normal;
                    ni.Visible = false;
                    if (System.Windows.Application.Current.Properties["Arguments"] == (object)"/StartMinimized")
                    {
                        WindowState = System.Windows.WindowState.Minimized;
                    }
                };

            Assembly assembly = Assembly.GetExecutingAssembly();
            // This takes the first title attribute, so the assembly must declare one or the index
            // throws.
            AssemblyTitleAttribute titleAttribute = (AssemblyTitleAttribute)assembly.GetCustomAttributes(typeof(AssemblyTitleAttribute), false)[0];
            this.Title = titleAttribute.Title;
        }

        protected override void OnStateChanged(EventArgs e)
        {
            // Only the exact string true enables hiding; any other value or a missing key leaves
            // minimizing as normal.
            if (ini.IniReadValue("Settings", "SMTaskbar") == "true")
            {
                if (WindowState == System.Windows.WindowState.Minimized)
                {
                    ni.Visible = true;
                    this.Hide();
                }
            }
            base.OnStateChanged(e);
        }

        private void NormalWindow_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            userctrl.ClosingWindow();
        }

        public void AddControl()
        {
            // The negative top margin pulls the control 22 units up past the grid's top edge.
            userctrl.Margin = new Thickness(0,-22,0,0);
            MainGridNormal.Children.Add(userctrl);
            userctrl.TaskBarItems = TaskbarProgressBar;
        }
    }
}
