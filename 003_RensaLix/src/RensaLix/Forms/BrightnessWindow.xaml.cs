/*
 * Shows a brightness control whose value changes are passed to ValueAvailable subscribers;
 * double-clicking resets it to 0, and the window closes once it loses activation.
 */
using System;
using System.Windows;

namespace RensaLix.Forms
{
    /// <summary>
    /// Logique d'interaction pour BrightnessWindow.xaml
    /// </summary>
    public partial class BrightnessWindow : Window
    {
        public BrightnessWindow()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }

        /// <summary>
        /// Losing activation, such as a click elsewhere, dismisses the window like a popup.
        /// </summary>
        private void Window_Deactivated(object sender, EventArgs e)
        {
            Close();
        }

        private void brightnessVal_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Raises nothing while brightnessVal is unset or nobody subscribes.
            if (brightnessVal != null) if (ValueAvailable != null) ValueAvailable(brightnessVal.Value);
        }

        public delegate void IntAvailableEventHandler(double V);
        public event IntAvailableEventHandler ValueAvailable;

        private void brightnessVal_MouseDoubleClick(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Listeners get 0 through brightnessVal_ValueChanged unless the value was already 0.
            brightnessVal.Value = 0;
        }
    }
}
