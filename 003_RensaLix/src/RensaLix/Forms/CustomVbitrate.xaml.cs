using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Xml.Linq;

namespace RensaLix.Forms
{
    /// <summary>
    /// Sets the video bitrate of the preset Name (opened from the presets window with the preset's
    /// settings). OK writes it into presets.xml, which the main window reads when the preset is
    /// chosen: the VBitrate element's value and its display text ("2500k").
    /// </summary>
    public partial class CustomVbitrate : Window
    {
        private string RootPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

        // The preset's name (not the element name of the window).
        public new string Name = "";
        public string Abitrate_import = "";
        public string Acodecs_import = "";
        public string Vcodecs_import = "";
        public string Vbitrate_import = "";
        public string Fps_import = "";
        public string Resolution_import = "";
        public string Achannel_import = "";
        public string Asample_import = "";

        public CustomVbitrate()
        {
            InitializeComponent();
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            presetTb.Text = Name;
            settingsTb.Text = Vcodecs_import + "  " + Resolution_import + "  " + Fps_import + "\n" +
                Acodecs_import + "  " + Abitrate_import + "  " + Asample_import + "  " + Achannel_import;
            vbitrateTb.Text = Vbitrate_import.TrimEnd('k');
        }

        private void okBt_Click(object sender, RoutedEventArgs e)
        {
            int vbitrate;
            if (int.TryParse(vbitrateTb.Text, out vbitrate))
            {
                string url = RootPath + "\\Configs\\presets.xml";
                XDocument xdocument = XDocument.Load(url);
                foreach (XElement xElement in xdocument.Root.Descendants("PresetList").Where(xNode => xNode.Element("PresetName").Value == Name))
                {
                    xElement.Element("VBitrate").FirstAttribute.Value = vbitrate + "k";
                    xElement.Element("VBitrate").Value = vbitrate + "k";
                }
                xdocument.Save(url);
                Close();
            }
        }
    }
}
