/*
 * A WPF login window whose first button passes the typed user name and password to TextAvailable
 * subscribers, then closes; the second button only closes it.
 */
using System.Windows;
using System.Windows.Controls;

namespace RensaLix.Forms {
    /// <summary>
    /// Логика взаимодействия для Login.xaml
    /// </summary>
    public partial class Login : Window {
        public Login() {
            InitializeComponent();
        }

        public delegate void TextAvailableEventHandler(string U, string P);

        public event TextAvailableEventHandler TextAvailable;

        private void button1_Click(object sender, RoutedEventArgs e) {
            // A handler must be attached to TextAvailable before this click, because the event is
            // raised without a null check.
            TextAvailable(textBox1.Text, passwordBox1.Password);
            this.Close();
        }

        private void button2_Click(object sender, RoutedEventArgs e) {
            this.Close();
        }
    }
}
