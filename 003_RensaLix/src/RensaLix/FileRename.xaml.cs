/*
 * Shows a file name in an editable dialog; the first button passes the edited text to
 * TextAvailable subscribers and closes, and the second closes without raising it.
 */
using System.Windows;
using System.Windows.Controls;


namespace RensaLix
{
    public partial class FileRename : Window
    {
        public delegate void TextAvailableEventHandler(string T)
            ;

        public FileRename(string FileName)
        {
            InitializeComponent();
            textBox1.Text = FileName;
        }


        public event TextAvailableEventHandler TextAvailable;

        private void button1_Click(object sender, RoutedEventArgs e)
        {

            TextAvailable(textBox1.Text);
            Close();
        }

        private void button2_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
