/*
 * Shows what newer releases change and lets the user switch automatic update checks on or off,
 * keeping the choice in Settings.ini beside the executable. The constructor reads UpdateInterval
 * to set the checkbox, and checking or unchecking writes "3" or "0" back. VersionsText fills the
 * rich text box from an RTF file, or from an XML list filtered against the running assembly's
 * version. Cancel stops Updates.Updateclient, when set, before closing.
 */
using System;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using System.Windows.Resources;
using System.Xml;
using Ini;

namespace RensaLix.Forms {
    public partial class Updater : Window {
        static string RootPath = System.IO.Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
        IniFile ini = new IniFile(RootPath + "\\Settings.ini");
        string temp = System.IO.Path.GetTempPath();
        XmlDocument xmlVersions = new XmlDocument();
        private Version APPVer = new Version(Assembly.GetExecutingAssembly().GetName().Version.ToString());

        public Updater() {
            InitializeComponent();
            // Only the exact string "0" leaves the box unchecked; any other value checks it.
            if (ini.IniReadValue("Updates", "UpdateInterval") == "0")
                autoUpdChk.IsChecked = false;
            else
                autoUpdChk.IsChecked = true;
        }
        private void cancelbt_Click(object sender, RoutedEventArgs e) {
            // The window closes even when there is no client to cancel.
            if (Updates.Updateclient != null)
                Updates.Updateclient.CancelAsync();
            Close();
        }

        public void VersionsText(string text) {
            // An empty file leaves the box untouched, and the extension checks are case-sensitive,
            // so ".RTF" matches neither branch.
            if (new FileInfo(text).Length > 0) {
                if (new FileInfo(text).Extension == ".rtf") {
                    TextRange TR = new TextRange(VersionDetails.Document.ContentStart, VersionDetails.Document.ContentEnd);
                    FileStream fileStream = new FileStream(text, FileMode.OpenOrCreate);
                    TR.Load(fileStream, DataFormats.Rtf);
                    fileStream.Close();
                }
                if (new FileInfo(text).Extension == ".xml") {
                    // With no resolver, Load does not fetch external DTDs or entities.
                    xmlVersions.XmlResolver = null;
                    xmlVersions.Load(text);
                    // Each Item must have Version, Date and Text children, read below by element
                    // name.
                    XmlNodeList ds = xmlVersions.SelectNodes("Root/WhatNews/Item");
                    VersionDetails.Document.Blocks.Clear();
                    Paragraph ph = new Paragraph();
                    ph.FontSize = 14;
                    ph.Foreground = System.Windows.Media.Brushes.DarkGray;
                    ph.Margin = new System.Windows.Thickness(0, 0, 0, 5);
                    ph.Inlines.Add(new Run("Új verzió elérhető. Az újdonságok:"));
                    // This heading is added even when no entry turns out to be newer.
                    VersionDetails.Document.Blocks.Add(ph);
                    for (int i = 0; i < ds.Count; i++) {
                        Version ver = new Version(ds[i]["Version"].InnerText);
                        if (ver > APPVer) {
                            Paragraph pv = new Paragraph();
                            pv.FontSize = 16;
                            pv.FontWeight = FontWeights.Bold;
                            pv.Foreground = System.Windows.Media.Brushes.DarkGray;
                            pv.Margin = new System.Windows.Thickness(0, 0, 0, 5);
                            Paragraph p = new Paragraph();
                            p.FontSize = 14;
                            p.Foreground = System.Windows.Media.Brushes.DarkGray;
                            p.Margin = new System.Windows.Thickness(20, 0, 0, 5);
                            pv.Inlines.Add(new Run(string.Format("Verzió {0}", ds[i]["Version"].InnerText + " (" + ds[i]["Date"].InnerText + ")")));
                            p.Inlines.Add(new Run((string.Format("{0}", ds[i]["Text"].InnerText))));
                            VersionDetails.Document.Blocks.Add(pv);
                            VersionDetails.Document.Blocks.Add(p);
                        }
                    }
                }
            }
        }

        private void UpdateProgressBar_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e) {
            // The value is shown unrounded, so 42.5 displays as "42.5%".
            label1.Content = UpdateProgressBar.Value.ToString() + "%";
        }

        private void autoUpdChk_Checked(object sender, RoutedEventArgs e) {
            ini.IniWriteValue("Updates", "UpdateInterval", "3");
        }

        private void autoUpdChk_Unchecked(object sender, RoutedEventArgs e) {
            ini.IniWriteValue("Updates", "UpdateInterval", "0");
        }
    }
}
