using System.Windows;

namespace RensaLix.Forms
{
    /// <summary>
    /// The download progress that Updates shows while it fetches a missing program file.
    /// </summary>
    public partial class ProgressWindow : Window
    {
        public ProgressWindow()
        {
            InitializeComponent();
        }
    }
}
