/*
 * A dialog window whose two buttons both just close it; it also holds an IniFile bound to
 * Settings.ini in the executing assembly's folder.
 */
using System.IO;
using System.Windows;
using System.Windows.Controls;

using Ini;
using System.Reflection;

namespace RensaLix
{
    public partial class CustomPreset : Window
    {
        /// <summary>
        /// Folder of the running assembly, so Settings.ini is looked up beside the executable
        /// rather than in the current directory.
        /// </summary>
        private static string RootPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        private IniFile ini1 = new IniFile(RootPath + "\\Settings.ini");

        public CustomPreset()
        {
            InitializeComponent();
        }

        private void button1_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
