using System.IO;
using System.Reflection;
using System.Windows;

namespace RensaLix.Forms
{
    /// <summary>
    /// The sound recorder's settings (SoundRecWindow.settingsBt): the device, from the Devices list
    /// SoundRecWindow writes to Settings.ini on loading, the MP3 bitrate, the level meter style
    /// (0 W7Progressbar, 1 VolumeMeter) and hidden mode. OK stores them in Settings.ini and hands the
    /// bitrate and the device index to SettingsChange.
    /// </summary>
    public partial class SoundRecSetting : Window
    {
        public delegate void SettingsChangeEventHandler(string BitrateText, int SelectedId);

        public event SettingsChangeEventHandler SettingsChange;

        Ini.IniFile ini = new Ini.IniFile(Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location) + @"\Settings.ini");

        public SoundRecSetting()
        {
            InitializeComponent();
            for (int i = 0; ini.IniReadValue("Devices", "Dev" + i) != ""; i++)
                DevicesCb.Items.Add(ini.IniReadValue("Devices", "Dev" + i));
            int id;
            DevicesCb.SelectedIndex = int.TryParse(ini.IniReadValue("SoundRec", "DefaultDevID"), out id) && id < DevicesCb.Items.Count ? id : 0;
            BitrateCb.SelectedValue = ini.IniReadValue("SoundRec", "Bitrate");
            if (BitrateCb.SelectedIndex < 0)
                BitrateCb.SelectedValue = "192";
            ProgressBarCb.SelectedIndex = int.TryParse(ini.IniReadValue("SoundRec", "ProgressBar"), out id) ? id : -1;
            HiddenModeCb.IsChecked = ini.IniReadValue("SoundRec", "HiddenMode") == "1";
        }

        private void OkBt_Click(object sender, RoutedEventArgs e)
        {
            ini.IniWriteValue("SoundRec", "DefaultDevID", DevicesCb.SelectedIndex.ToString());
            if (ProgressBarCb.SelectedIndex >= 0)
                ini.IniWriteValue("SoundRec", "ProgressBar", ProgressBarCb.SelectedIndex.ToString());
            ini.IniWriteValue("SoundRec", "HiddenMode", HiddenModeCb.IsChecked == true ? "1" : "0");
            SettingsChange?.Invoke((string)BitrateCb.SelectedValue, DevicesCb.SelectedIndex);
            Close();
        }
    }
}
