/*
 * Builds a popup WPF window that lists conversion presets in four lists: video presets by format,
 * audio presets by format, favourites and custom presets. The data comes from XML documents held
 * in SettingsPreload and from custompreset.xml. The constructor calls presetsLoading, which builds
 * the category lists, their sprite icons, the favourites and the custom items, and then binds all
 * four lists. Choosing a category runs presetsSelect, which rebuilds that format's preset list and
 * swaps which half of each category sprite is shown. Choosing a preset raises TextAvailable and
 * stores its title in selectedText, which the favourite, edit and remove handlers use to find the
 * matching XML element and save the file.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.IO;
using System.Windows;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Xml.Serialization;
using System.Windows.Threading;
using System.Xml;
using System.Xml.Linq;
using System.Reflection;
using System.IO.Compression;
using System.Security;


namespace RensaLix
{
    namespace Forms
    {
        /// <summary>
        /// Interaction logic for PresetsWindow.xaml
        /// </summary>
        public partial class PresetsWindow : Window
        {
            /// <summary>
            /// Row data for the preset lists. It raises no change notifications, so code that edits
            /// rows or lists afterwards calls Items.Refresh or rebinds ItemsSource so the controls
            /// show the change.
            /// </summary>
            public class ListBoxItem
            {
                private string _title;
                public string Title
                {
                    get { return _title; }
                    set { _title = value; }
                }

                private string _description;
                public string Description
                {
                    get { return _description; }
                    set { _description = value; }
                }

                private string _thumb;   // Preset Icon
                /// <summary>
                /// Holds a file path made by prefixing rootPath to a PresetIcon value, not a pack
                /// URI.
                /// </summary>
                public string ListImage_Thumbnail
                {
                    get { return _thumb; }
                    set { _thumb = value; }
                }

                /// <summary>
                /// Every new row starts with the inactive star. Object initializers that set
                /// FavIcon run after this constructor, so they override it for favourites.
                /// </summary>
                public ListBoxItem()
                {
                    FavIcon = "pack://application:,,,/ViennaResources;Component/Images/favInactive.png";

                }
                private string _favicon;
                public string FavIcon
                {
                    get { return _favicon; }
                    set { _favicon = value; }
                }
                private string _enabledfav;
                /// <summary>
                /// Set to "true" only for rows built from favourite presets. Every other row leaves
                /// it null.
                /// </summary>
                public string EnabledFav
                {
                    get { return _enabledfav; }
                    set { _enabledfav = value; }
                }
                private string _ext;
                /// <summary>
                /// The Container value of the preset, passed on as EXT by list_SelectionChanged.
                /// </summary>
                public string Ext
                {
                    get { return _ext; }
                    set { _ext = value; }
                }

                private string _tbcategory;
                /// <summary>
                /// The format value of the preset's PresetList. Custom rows use an empty string.
                /// </summary>
                public string Category
                {
                    get { return _tbcategory; }
                    set { _tbcategory = value; }
                }

                private string _delitem;
                /// <summary>
                /// Set only on custom rows, to the preset's title.
                /// </summary>
                public string RemoveItm
                {
                    get { return _delitem; }
                    set { _delitem = value; }
                }

                private string _tag;
                /// <summary>
                /// The value attribute of PresetName. list_SelectionChanged treats "Original" and
                /// an empty string as no tag.
                /// </summary>
                public string Tag
                {
                    get { return _tag; }
                    set { _tag = value; }
                }


            }

            /// <summary>
            /// One entry per distinct format. ListImage is a 32x32 crop of the format's sprite.
            /// IconSource keeps the full sprite URI so presetsSelect can crop the other half later.
            /// </summary>
            public class ListBoxCategoryItem
            {
                private string _format;
                public string Format
                {
                    get { return _format; }
                    set { _format = value; }
                }
                private System.Windows.Media.ImageSource _listimage;
                public ImageSource ListImage
                {
                    get { return _listimage; }
                    set { _listimage = value; }
                }
                private System.Uri _icoUri;
                public Uri IconSource
                {
                    get { return _icoUri; }
                    set { _icoUri = value; }
                }
            }
            /// <summary>
            /// NAME carries the category and the tag joined by a space, EXT the container and
            /// CATEGORY the format.
            /// </summary>
            public delegate void TextAvailableEventHandler(string NAME, string EXT, string CATEGORY);
            /// <summary>
            /// Raised by list_SelectionChanged without a null check, so a subscriber must be
            /// attached before the user selects a preset.
            /// </summary>
            public event TextAvailableEventHandler TextAvailable;
            /// <summary>
            /// The folder of the running assembly. Paths under its Configs subfolder are built from
            /// it.
            /// </summary>
            private static string RootPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            private string FavActiveIcon = "pack://application:,,,/ViennaResources;Component/Images/favActive.png";
            /// <summary>
            /// Same folder as RootPath. It is prefixed to PresetIcon values with no separator
            /// added, so those values must start with one to form a valid path.
            /// </summary>
            String rootPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
            private XDocument xdoc = new XDocument();
            /// <summary>
            /// Title of the most recently selected preset. Starts empty, and Favbt, Editbt and
            /// Rembt compare PresetName elements against it.
            /// </summary>
            private string selectedText = "";
            private List<ListBoxItem> Videoitems = new List<ListBoxItem>();
            private List<ListBoxItem> Audioitems = new List<ListBoxItem>();
            private List<ListBoxItem> Favitems = new List<ListBoxItem>();
            private List<ListBoxItem> Customitems = new List<ListBoxItem>();
            private List<ListBoxCategoryItem> VideoCategory = new List<ListBoxCategoryItem>();
            private List<ListBoxCategoryItem> AudioCategory = new List<ListBoxCategoryItem>();
            private List<String> codecsCategory = new List<String>();
            private List<String> codecsCategoryIcon = new List<String>();
            private List<String> codecsList = new List<String>();
            private List<String> codecsImageList = new List<String>();
            private List<String> mediaType = new List<String>();
            private List<String> favourite = new List<String>();
            private List<String> resolution = new List<String>();
            private List<String> vcodecs = new List<String>();
            private List<String> acodecs = new List<String>();
            string[] arr;

            /// <summary>
            /// The window whose owning window becomes the owner of the edit dialog.
            /// </summary>
            System.Windows.Window windowMain;

            /// <summary>
            /// The category currently selected, set by presetsSelect. Its sprite is shown with the
            /// left half.
            /// </summary>
            ListBoxCategoryItem ListboxObject;

            /// <summary>
            /// InitializeComponent must run first because presetsLoading assigns ItemsSource on the
            /// named list controls.
            /// </summary>
            public PresetsWindow(System.Windows.Window window, Boolean IsList)
            {
                InitializeComponent();
                presetsLoading();
                windowMain = window;

            }
            /// <summary>
            /// Set by Window_Closing so Window_Deactivated does not call Close again while the
            /// window is already closing. WPF throws InvalidOperationException on Close during
            /// closing.
            /// </summary>
            Boolean IsClose = false;

            /// <summary>
            /// Makes the window act as a popup: activating any other window closes it.
            /// </summary>
            private void Window_Deactivated(object sender, System.EventArgs e)
            {
                if (!IsClose)
                    this.Close();
            }


            private void Window_Closing(object sender, CancelEventArgs e)
            {
                IsClose = true;
            }


            /// <summary>
            /// Rebuilds one preset list for a category. index is the category's position, IsAudio
            /// picks axd and audcategoryList over vxd and vidcategoryList, and Count is the number
            /// of categories in that list. Matching presets become rows and the chosen category's
            /// sprite is shown with its left half. A second pass resets every other category to the
            /// right half.
            /// </summary>
            void presetsSelect(int index, Boolean IsAudio, int Count)
            {
                // The index is -1 when a category list is unselected, for example after
                // tabControl1 calls UnselectAll. Nothing changes then, so the current preset lists
                // stay as they are.
                if (index >= 0)
                {
                    // ItemsSource is detached first because Items.Clear throws
                    // InvalidOperationException while an ItemsSource is in use.
                    audioList.ItemsSource = null;
                    videoList.ItemsSource = null;
                    // Both backing lists are cleared, so after any category change only the chosen
                    // kind, audio or video, holds rows.
                    Audioitems.Clear();
                    Videoitems.Clear();
                    videoList.Items.Clear();
                    videoList.Items.Refresh();
                    audioList.Items.Clear();
                    string name;
                    string desc;
                    string icon;
                    string tag;
                    if (IsAudio == false)
                    {
                        ListboxObject = (ListBoxCategoryItem)vidcategoryList.SelectedItem;

                        // Each list below has one value per PresetList in document order, and
                        // index i is read across all of them. This lines up only if every
                        // PresetList has each of these elements and attributes exactly once. A
                        // missing element would shift every later entry by one.
                        List<String> iconlist = SettingsPreload.vxd.Root.Descendants("PresetList").Attributes("icon").Select(x => x.Value).ToList();
                        List<string> formatlist = SettingsPreload.vxd.Root.Descendants("PresetList").Attributes("value").Select(x => x.Value).ToList();
                        List<string> PresetIcon = SettingsPreload.vxd.Root.Descendants("PresetList").Elements("PresetIcon").Select(x => x.Value).ToList();
                        List<string> PresetName = SettingsPreload.vxd.Root.Descendants("PresetList").Elements("PresetName").Select(x => x.Value).ToList();
                        List<string> PresetNameValue = SettingsPreload.vxd.Root.Descendants("PresetList").Elements("PresetName").Attributes("value").Select(x => x.Value).ToList();
                        List<string> vcodecs = SettingsPreload.vxd.Root.Descendants("PresetList").Elements("Vcodecs").Select(x => x.Value).ToList();
                        List<string> acodecs = SettingsPreload.vxd.Root.Descendants("PresetList").Elements("Acodecs").Select(x => x.Value).ToList();
                        List<string> favourite = SettingsPreload.vxd.Root.Descendants("PresetList").Elements("Favourite").Select(x => x.Value).ToList();
                        List<string> resolution = SettingsPreload.vxd.Root.Descendants("PresetList").Elements("Resolution").Select(x => x.Value).ToList();
                        List<string> ext = SettingsPreload.vxd.Root.Descendants("PresetList").Elements("Container").Select(x => x.Value).ToList();
                        // The loop bound comes from the value attributes, so every other list must
                        // have at least this many entries.
                        int count = formatlist.Count;
                        arr = new string[count];


                        vidcategoryList.SelectedIndex = index;
                        for (int i = 0; i < count; i++)
                        {
                            // Only presets whose format equals the chosen category are listed.
                            // With formats mp4, avi, mp4 and mp4 chosen, rows come from i = 0 and
                            // i = 2.
                            if (ListboxObject.Format == formatlist[i])
                            {
                                // The icon attribute names a sprite image inside the resource
                                // assembly's Images folder.
                                Uri iconsource = new Uri("pack://application:,,,/ViennaPresetRes;Component/Images/" + iconlist[i].ToString());
                                BitmapImage IconBitmap = new BitmapImage();
                                IconBitmap.BeginInit();
                                IconBitmap.UriSource = iconsource;
                                IconBitmap.EndInit();

                                CroppedBitmap cropped = new CroppedBitmap();
                                cropped.BeginInit();
                                cropped.Source = IconBitmap;
                                // (0, 0, 32, 32) is the left 32x32 square, used for the selected
                                // category. Others use (32, 0, 32, 32), so each sprite must be at
                                // least 64 pixels wide.
                                cropped.SourceRect = new Int32Rect(0, 0, 32, 32);

                                cropped.EndInit();

                                // This runs for each matching preset, so the last match sets the
                                // image. Refresh is needed because the category item raises no
                                // change notification.
                                ListboxObject.ListImage = cropped;
                                vidcategoryList.Items.Refresh();
                                name = PresetName[i].ToString();
                                tag = PresetNameValue[i].ToString();
                                icon = rootPath + PresetIcon[i].ToString();
                                string v_a = "";
                                // Codecs are shown only when neither is "Auto". For example, h264
                                // and aac give "h264,aac", while Auto for either leaves the second
                                // line blank.
                                if (vcodecs[i].ToString() != "Auto" && acodecs[i].ToString() != "Auto")
                                {
                                    v_a = vcodecs[i].ToString() + "," + acodecs[i].ToString();
                                }
                                desc = resolution[i].ToString() + "\r\n" + v_a;
                                // Favourites get the active star and EnabledFav "true". Other rows
                                // keep the inactive star set by the constructor.
                                if (favourite[i] == "true")
                                {
                                    Videoitems.Add(new ListBoxItem()
                                    {
                                        Title = name,
                                        Description = desc,
                                        Tag = tag,
                                        ListImage_Thumbnail = icon,
                                        FavIcon = FavActiveIcon,
                                        EnabledFav = "true",
                                        Ext = ext[i],
                                        Category = formatlist[i],
                                    });
                                }

                                else
                                {
                                    Videoitems.Add(new ListBoxItem()
                                    {
                                        Title = name,
                                        Description = desc,
                                        Tag = tag,
                                        ListImage_Thumbnail = icon,
                                        Ext = ext[i],
                                        Category = formatlist[i],
                                    });
                                }
                            }
                        }



                        // Bound only after the list is complete, because List<T> does not tell the
                        // control about later additions.
                        videoList.ItemsSource = Videoitems;
                    }
                    else
                    {
                        // Audio path: same steps on axd, but with the ABitrate value in place of
                        // resolution and no video codecs.
                        ListboxObject = (ListBoxCategoryItem)audcategoryList.SelectedItem;

                        List<String> iconlist = SettingsPreload.axd.Root.Descendants("PresetList").Attributes("icon").Select(x => x.Value).ToList();
                        List<string> formatlist = SettingsPreload.axd.Root.Descendants("PresetList").Attributes("value").Select(x => x.Value).ToList();
                        List<string> PresetIcon = SettingsPreload.axd.Root.Descendants("PresetList").Elements("PresetIcon").Select(x => x.Value).ToList();
                        List<string> PresetName = SettingsPreload.axd.Root.Descendants("PresetList").Elements("PresetName").Select(x => x.Value).ToList();
                        List<string> PresetNameValue = SettingsPreload.axd.Root.Descendants("PresetList").Elements("PresetName").Attributes("value").Select(x => x.Value).ToList();
                        List<string> acodecs = SettingsPreload.axd.Root.Descendants("PresetList").Elements("Acodecs").Select(x => x.Value).ToList();
                        List<string> favourite = SettingsPreload.axd.Root.Descendants("PresetList").Elements("Favourite").Select(x => x.Value).ToList();
                        List<string> bitrate = SettingsPreload.axd.Root.Descendants("PresetList").Elements("ABitrate").Select(x => x.Value).ToList();
                        List<string> ext = SettingsPreload.axd.Root.Descendants("PresetList").Elements("Container").Select(x => x.Value).ToList();
                        int count = formatlist.Count;
                        arr = new string[count];


                        for (int i = 0; i < count; i++)
                        {
                            if (ListboxObject.Format == formatlist[i])
                            {
                                Uri iconsource = new Uri("pack://application:,,,/ViennaPresetRes;Component/Images/" + iconlist[i].ToString());
                                BitmapImage IconBitmap = new BitmapImage();
                                IconBitmap.BeginInit();
                                IconBitmap.UriSource = iconsource;
                                IconBitmap.EndInit();

                                CroppedBitmap cropped = new CroppedBitmap();
                                cropped.BeginInit();
                                cropped.Source = IconBitmap;
                                cropped.SourceRect = new Int32Rect(0, 0, 32, 32);

                                cropped.EndInit();

                                ListboxObject.ListImage = cropped;
                                audcategoryList.Items.Refresh();
                                name = PresetName[i].ToString();
                                tag = PresetNameValue[i].ToString();
                                icon = rootPath + PresetIcon[i].ToString();
                                string v_a = "";
                                // The description is the bitrate, a line break, then the audio
                                // codec unless it is "Auto". For example, 192k and mp3 give
                                // "192k\r\nmp3".
                                if (acodecs[i].ToString() != "Auto")
                                {
                                    v_a = acodecs[i].ToString();
                                }
                                desc = bitrate[i].ToString() + "\r\n" + v_a;

                                if (favourite[i] == "true")
                                {

                                    Audioitems.Add(new ListBoxItem()
                                    {
                                        Title = name,
                                        Description = desc,
                                        Tag = tag,
                                        ListImage_Thumbnail = icon,
                                        FavIcon = FavActiveIcon,
                                        EnabledFav = "true",
                                        Ext = ext[i],
                                        Category = formatlist[i],
                                    });
                                }

                                else
                                {
                                    Audioitems.Add(new ListBoxItem()
                                    {
                                        Title = name,
                                        Description = desc,
                                        Tag = tag,
                                        ListImage_Thumbnail = icon,
                                        Ext = ext[i],
                                        Category = formatlist[i],
                                    });
                                }


                            }
                        }



                        audioList.ItemsSource = Audioitems;
                    }
                    // Restores the right-half image on every category except the chosen one, so
                    // only the selected category shows its left half.
                    for (int k = 0; k < Count; k++)
                    {
                        if (k != index)
                        {
                            ListBoxCategoryItem otherFormat;
                            if (IsAudio == false)
                            {
                                otherFormat = (ListBoxCategoryItem)vidcategoryList.Items[k];
                                if (otherFormat != null)
                                {
                                    // Categories without a stored sprite URI are skipped, because
                                    // there is nothing to crop.
                                    if (otherFormat.IconSource != null)
                                    {
                                        BitmapImage IconBitmap = new BitmapImage();
                                        IconBitmap.BeginInit();
                                        IconBitmap.UriSource = otherFormat.IconSource;
                                        IconBitmap.EndInit();

                                        CroppedBitmap cropped = new CroppedBitmap();
                                        cropped.BeginInit();
                                        cropped.Source = IconBitmap;
                                        cropped.SourceRect = new Int32Rect(32, 0, 32, 32);

                                        cropped.EndInit();

                                        otherFormat.ListImage = cropped;
                                        // Refresh runs once per reset category so each new image
                                        // is drawn.
                                        vidcategoryList.Items.Refresh();
                                    }
                                }
                            }
                            else
                            {
                                otherFormat = (ListBoxCategoryItem)audcategoryList.Items[k];
                                if (otherFormat != null)
                                {
                                    if (otherFormat.IconSource != null)
                                    {
                                        BitmapImage IconBitmap = new BitmapImage();
                                        IconBitmap.BeginInit();
                                        IconBitmap.UriSource = otherFormat.IconSource;
                                        IconBitmap.EndInit();

                                        CroppedBitmap cropped = new CroppedBitmap();
                                        cropped.BeginInit();
                                        cropped.Source = IconBitmap;
                                        cropped.SourceRect = new Int32Rect(32, 0, 32, 32);

                                        cropped.EndInit();

                                        otherFormat.ListImage = cropped;
                                        audcategoryList.Items.Refresh();
                                    }
                                }
                            }
                        }
                    }
                }
            }





            /// <summary>
            /// Runs once from the constructor. It calls LoadCustomPreset before any read from
            /// customxd, builds the categories and their first icons, collects video and then audio
            /// favourites, adds one custom row per CustomSettings element in custompreset.xml, and
            /// binds all four lists.
            /// </summary>
            private void presetsLoading()
            {

                SettingsPreload.LoadCustomPreset();

                // Names, tags and formats are read from axd for audio and from vxd for video.
                // Loops below index them in parallel by preset position.
                List<string> Audionames = SettingsPreload.axd.Root.Descendants("PresetList").Elements("PresetName").Select(x => x.Value).ToList();
                List<string> Videonames = SettingsPreload.vxd.Root.Descendants("PresetList").Elements("PresetName").Select(x => x.Value).ToList();
                List<string> CustomNames = SettingsPreload.customxd.Root.Descendants("CustomSettings").Elements("PresetName").Select(x => x.Value).ToList();
                List<string> values = SettingsPreload.axd.Root.Descendants("PresetList").Elements("PresetName").Attributes("value").Select(x => x.Value).ToList();

                List<string> cvalues = SettingsPreload.vxd.Root.Descendants("PresetList").Elements("PresetName").Attributes("value").Select(x => x.Value).ToList();

                List<string> formatlist = SettingsPreload.axd.Root.Descendants("PresetList").Attributes("value").Select(x => x.Value).ToList();
                List<string> vformatlist = SettingsPreload.vxd.Root.Descendants("PresetList").Attributes("value").Select(x => x.Value).ToList();

                List<string> ONLYAUDIO = SettingsPreload.avxd.Root.Descendants("PresetList").Elements("OnlyAudio").Select(x => x.Value).ToList();

                // GroupBy keeps the first-appearance order of formats, so each distinct format
                // becomes one category in the order it first occurs in the file. groups feed
                // AudioCategory and vgroups feed VideoCategory.
                var groups = SettingsPreload.axd.Descendants("PresetList").Attributes("value").GroupBy(x => (String)x).ToList();
                List<String> audioFormats = new List<String>();

                var vgroups = SettingsPreload.vxd.Descendants("PresetList").Attributes("value").GroupBy(x => (String)x).ToList();
                List<String> videoFormats = new List<String>();

                List<String> favourite = SettingsPreload.vxd.Root.Descendants("PresetList").Elements("Favourite").Select(x => x.Value).ToList();
                List<String> favourite2 = SettingsPreload.axd.Root.Descendants("PresetList").Elements("Favourite").Select(x => x.Value).ToList();
                List<String> iconlist = SettingsPreload.vxd.Root.Descendants("PresetList").Elements("PresetIcon").Select(x => x.Value).ToList();
                List<String> iconlist2 = SettingsPreload.axd.Root.Descendants("PresetList").Elements("PresetIcon").Select(x => x.Value).ToList();
                List<String> vcodecs = SettingsPreload.vxd.Root.Descendants("PresetList").Elements("Vcodecs").Select(x => x.Value).ToList();
                List<String> acodecs = SettingsPreload.vxd.Root.Descendants("PresetList").Elements("Acodecs").Select(x => x.Value).ToList();
                List<String> acodecs2 = SettingsPreload.axd.Root.Descendants("PresetList").Elements("Acodecs").Select(x => x.Value).ToList();
                List<String> ext = SettingsPreload.vxd.Root.Descendants("PresetList").Elements("Container").Select(x => x.Value).ToList();
                List<String> ext2 = SettingsPreload.axd.Root.Descendants("PresetList").Elements("Container").Select(x => x.Value).ToList();
                List<String> custom_ext = SettingsPreload.customxd.Root.Descendants("CustomSettings").Elements("Container").Select(x => x.Value).ToList();
                List<String> iconlisttype = SettingsPreload.axd.Root.Descendants("PresetList").Attributes("icon").Select(x => x.Value).ToList();
                List<String> iconlisttype2 = SettingsPreload.vxd.Root.Descendants("PresetList").Attributes("icon").Select(x => x.Value).ToList();
                List<String> resolution = SettingsPreload.vxd.Root.Descendants("PresetList").Elements("Resolution").Select(x => x.Value).ToList();
                List<String> bitrate = SettingsPreload.axd.Root.Descendants("PresetList").Elements("ABitrate").Select(x => x.Value).ToList();
                List<String> customIcon = SettingsPreload.customxd.Root.Descendants("CustomSettings").Elements("PresetIcon").Select(x => x.Value).ToList();

                // One category per distinct audio format. audioFormats keeps the same keys in the
                // same order.
                foreach (var g in groups)
                {
                    audioFormats.Add(g.Key);
                    AudioCategory.Add(new ListBoxCategoryItem()
                    {
                        Format = g.Key,
                    });
                }
                foreach (var g in vgroups)
                {
                    videoFormats.Add(g.Key);
                    VideoCategory.Add(new ListBoxCategoryItem()
                    {
                        Format = g.Key,
                    });
                }

                string desc = "";
                // Runs once per audio preset, not once per format. The last preset of each format
                // decides that format's icon. The inner bound audioFormats.Count equals
                // AudioCategory.Count because both are filled from groups.
                for (int i = 0; i < formatlist.Count; i++)
                {
                    // iconlisttype holds axd's icon attributes, read by the same preset index as
                    // formatlist.
                    Uri iconUri = new Uri("pack://application:,,,/ViennaPresetRes;Component/Images/" + iconlisttype[i].ToString());
                    BitmapImage IconBitmapUri = new BitmapImage();
                    IconBitmapUri.BeginInit();
                    IconBitmapUri.UriSource = iconUri;
                    IconBitmapUri.EndInit();

                    CroppedBitmap iconCropped = new CroppedBitmap();
                    iconCropped.BeginInit();
                    iconCropped.Source = IconBitmapUri;
                    // Every category starts with the right half shown, since none is selected yet.
                    iconCropped.SourceRect = new Int32Rect(32, 0, 32, 32);

                    iconCropped.EndInit();


                    for (int z = 0; z < audioFormats.Count; z++)
                    {
                        if (formatlist[i] == AudioCategory[z].Format)
                        {
                            // The URI is kept with the image so presetsSelect can later crop the
                            // other half from the same sprite.
                            AudioCategory[z].ListImage = iconCropped;
                            AudioCategory[z].IconSource = iconUri;
                        }
                    }
                }

                // Same pass for video formats. videoFormats.Count matches VideoCategory.Count
                // because both come from vgroups.
                for (int j = 0; j < vformatlist.Count; j++)
                {
                    Uri iconUri2 = new Uri("pack://application:,,,/ViennaPresetRes;Component/Images/" + iconlisttype2[j].ToString());
                    BitmapImage IconBitmapUri2 = new BitmapImage();
                    IconBitmapUri2.BeginInit();
                    IconBitmapUri2.UriSource = iconUri2;
                    IconBitmapUri2.EndInit();

                    CroppedBitmap iconCropped2 = new CroppedBitmap();
                    iconCropped2.BeginInit();
                    iconCropped2.Source = IconBitmapUri2;
                    iconCropped2.SourceRect = new Int32Rect(32, 0, 32, 32);

                    iconCropped2.EndInit();

                    for (int y = 0; y < videoFormats.Count; y++)
                    {
                        if (vformatlist[j] == VideoCategory[y].Format)
                        {
                            VideoCategory[y].ListImage = iconCropped2;
                            VideoCategory[y].IconSource = iconUri2;
                        }
                    }
                }
                // The loop bound is the count of vxd Favourite elements, and Videonames, iconlist,
                // cvalues, vcodecs, acodecs, resolution, ext and vformatlist are read at the same
                // j. Each must have at least that many entries.
                for (int j = 0; j < favourite.Count; j++)
                {
                    desc = "";
                    if (vcodecs[j].ToString() != "Auto" && acodecs[j].ToString() != "Auto")
                    {
                        desc = vcodecs[j].ToString() + "," + acodecs[j].ToString();
                    }
                    String name = Videonames[j].ToString();
                    String icon = rootPath + iconlist[j].ToString();
                    String tag = cvalues[j].ToString();
                    String des = resolution[j].ToString() + "\r\n" + desc;
                    if (favourite[j] != null)
                    {

                        // The comparison is ordinal and case-sensitive, so only the exact text
                        // "true" marks a favourite.
                        if (favourite[j] == "true")
                        {
                            // Video favourites are added before audio ones, so they come first in
                            // favList.
                            Favitems.Add(new ListBoxItem()
                            {
                                Title = name,
                                Description = des,
                                Tag = tag,
                                ListImage_Thumbnail = icon,
                                FavIcon = FavActiveIcon,
                                EnabledFav = "true",
                                Ext = ext[j],
                                Category = vformatlist[j],
                            });
                        }
                    }
                }


                // Audio favourites show only the bitrate followed by a line break. The codec text
                // gathered into desc is not shown. acodecs2 here is the list read from axd, indexed
                // by audio position.
                for (int i = 0; i < favourite2.Count; i++)
                {
                    desc = "";
                    if (acodecs2[i].ToString() != "Auto")
                    {
                        desc = acodecs2[i].ToString();
                    }
                    String name = Audionames[i].ToString();
                    String icon = rootPath + iconlist2[i].ToString();

                    String tag = values[i].ToString();
                    String des = bitrate[i].ToString() + "\r\n";
                    if (favourite2[i] != null)
                    {

                        if (favourite2[i] == "true")
                        {
                            // Category is the audio format at the same position, which is later
                            // sent as CATEGORY when this row is selected.
                            Favitems.Add(new ListBoxItem()
                            {
                                Title = name,
                                Description = des,
                                Tag = tag,
                                ListImage_Thumbnail = icon,
                                FavIcon = FavActiveIcon,
                                EnabledFav = "true",
                                Ext = ext2[i],
                                Category = formatlist[i],
                            });
                        }
                    }

                }



                // Counts CustomSettings elements in the file itself rather than using
                // CustomNames.Count. CustomNames, customIcon and custom_ext are indexed up to this
                // count, so they must have at least as many entries.
                int count = 0;

                // XmlReader visits every node at any depth, so each element named CustomSettings
                // adds one, wherever it is nested.
                using (XmlReader reader = XmlReader.Create(RootPath + "\\Configs\\custompreset.xml"))
                {
                    while (reader.Read())
                    {
                        if (reader.NodeType == XmlNodeType.Element && reader.Name == "CustomSettings")
                        {
                            count++;
                        }
                    }
                    reader.Close();
                }
                for (int a = 0; a < count; a++)
                {
                    String name = CustomNames[a].ToString();
                    // Every custom row gets this fixed description.
                    String des = " Egyéni beállítás";
                    String icon = rootPath + customIcon[a].ToString();

                    // Custom rows have no Tag and an empty Category. Selecting one takes the null
                    // tag through list_SelectionChanged: "" + " " + null gives a NAME of " ", sent
                    // with this row's container as EXT.
                    Customitems.Add(new ListBoxItem()
                    {
                        Title = name,
                        Description = des,
                        ListImage_Thumbnail = icon,
                        FavIcon = FavActiveIcon,
                        RemoveItm = name,
                        Ext = custom_ext[a],
                        Category = ""
                    });

                }
                // The four lists are bound last so each control reads complete lists.
                vidcategoryList.ItemsSource = VideoCategory;
                audcategoryList.ItemsSource = AudioCategory;
                favList.ItemsSource = Favitems;
                customList.ItemsSource = Customitems;
            }

            /// <summary>
            /// Also fires when tabControl1_SelectionChanged sets SelectedIndex, or when UnselectAll
            /// sets it to -1, which presetsSelect ignores.
            /// </summary>
            private void audcategoryList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
            {
                presetsSelect(audcategoryList.SelectedIndex, true, audcategoryList.Items.Count);
            }

            private void vidcategoryList_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
            {
                presetsSelect(vidcategoryList.SelectedIndex, false, vidcategoryList.Items.Count);
            }

            /// <summary>
            /// Toggles a favourite. The clicked image's Tag, "true" or "false", is the current
            /// state. The element to change is found by selectedText, the title from the last list
            /// selection, not by the clicked image. presets.xml is reloaded from disk each time.
            /// </summary>
            private void Favbt_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
            {
                XDocument xdocument = new XDocument();
                string url = RootPath + "\\Configs\\presets.xml";
                xdocument = XDocument.Load(url);
                var matchingPresets = xdocument.Root.Descendants("PresetList")
                                       .Where(xNode => xNode.Element("PresetName").Value == selectedText);


                // Only the text "false" switches to active. Any other Tag value, including "true",
                // switches to inactive.
                if ((sender as System.Windows.Controls.Image).Tag.ToString() == "false")
                {
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    image.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/favActive.png");
                    image.EndInit();
                    (sender as System.Windows.Controls.Image).Source = image;
                    (sender as System.Windows.Controls.Image).Tag = "true";

                    foreach (XElement xElement in matchingPresets)
                    {
                        if (xElement.Element("Favourite") != null)
                        {
                            xElement.Element("Favourite").Value = "true";
                            // Saves once per matching element. Only the image and the file change
                            // here: Favitems and the row's FavIcon and EnabledFav are left as they
                            // were.
                            xdocument.Save(RootPath + "\\Configs\\presets.xml");
                        }
                    }
                }
                else
                {
                    BitmapImage image = new BitmapImage();
                    image.BeginInit();
                    image.UriSource = new Uri("pack://application:,,,/ViennaResources;Component/Images/favInactive.png");
                    image.EndInit();
                    (sender as System.Windows.Controls.Image).Source = image;
                    (sender as System.Windows.Controls.Image).Tag = "false";

                    foreach (XElement xElement in matchingPresets)
                    {
                        if (xElement.Element("Favourite") != null)
                        {
                            xElement.Element("Favourite").Value = "false";
                            xdocument.Save(RootPath + "\\Configs\\presets.xml");
                        }
                    }
                }
            }

            /// <summary>
            /// Shared by the preset lists, since the ListBox is taken from sender. SelectedItem is
            /// null when a list is cleared or rebound, and nothing is raised then.
            /// </summary>
            private void list_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
            {
                var ListBox = sender as System.Windows.Controls.ListBox;
                if (ListBox.SelectedItem != null)
                {
                    string name = (ListBox.SelectedItem as PresetsWindow.ListBoxItem).Title;
                    string tag = (ListBox.SelectedItem as PresetsWindow.ListBoxItem).Tag;
                    string ext = (ListBox.SelectedItem as PresetsWindow.ListBoxItem).Ext;
                    string category = (ListBox.SelectedItem as PresetsWindow.ListBoxItem).Category;
                    // A tag of "Original" or "" becomes "". Category mp4 with tag 720p gives "mp4
                    // 720p", while "Original" gives "mp4 " with a trailing space.
                    if (tag == "Original" || tag == "")
                    {
                        tag = "";
                    }
                    TextAvailable(category + " " + tag, ext, category);
                    // Stored after the event is raised, for later use by the favourite, edit and
                    // remove handlers.
                    selectedText = name;
                }

            }

            /// <summary>
            /// Fills a CustomVbitrate dialog from the presets.xml entry whose PresetName equals
            /// selectedText and shows it modally. If several entries match, the last one wins. With
            /// no match, the dialog's Name is "" and no import values are set.
            /// </summary>
            private void Editbt_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
            {
                string s = "";
                CustomVbitrate dlg = new CustomVbitrate();

                XDocument xdocument = new XDocument();
                string url = RootPath + "\\Configs\\presets.xml";
                xdocument = XDocument.Load(url);
                var matchingPresets = xdocument.Root.Descendants("PresetList")
                                       .Where(xNode => xNode.Element("PresetName").Value == selectedText);
                foreach (XElement xElement in matchingPresets)
                {

                    if (xElement.Element("PresetName") != null)
                    {

                        s = xElement.Element("PresetName").Value;
                        // Each value is the element's first attribute, not its text. Each of these
                        // eight elements must exist and carry at least one attribute, or the
                        // property access throws NullReferenceException.
                        dlg.Abitrate_import = xElement.Element("ABitrate").FirstAttribute.Value;
                        dlg.Acodecs_import = xElement.Element("Acodecs").FirstAttribute.Value;
                        dlg.Vcodecs_import = xElement.Element("Vcodecs").FirstAttribute.Value;
                        dlg.Vbitrate_import = xElement.Element("VBitrate").FirstAttribute.Value;
                        dlg.Fps_import = xElement.Element("FPS").FirstAttribute.Value;
                        dlg.Resolution_import = xElement.Element("Resolution").FirstAttribute.Value;
                        dlg.Achannel_import = xElement.Element("AChannel").FirstAttribute.Value;
                        dlg.Asample_import = xElement.Element("ASample").FirstAttribute.Value;

                    }

                }
                dlg.Name = s;
                // For a Window, GetWindow returns that window itself, so the dialog is owned by
                // windowMain.
                dlg.Owner = Window.GetWindow(this.windowMain);
                dlg.ShowDialog();

            }

            /// <summary>
            /// SelectionChanged bubbles up from the ListBoxes inside the tabs. The e.Source check
            /// keeps their selections from running this code.
            /// </summary>
            private void tabControl1_SelectionChanged(object sender, System.Windows.Controls.SelectionChangedEventArgs e)
            {
                if (e.Source is TabControl)
                {
                    // On tab 1, the first video category is selected, which runs presetsSelect
                    // through vidcategoryList_SelectionChanged, and the audio category list is
                    // unselected.
                    if (tabControl1.SelectedIndex == 1)
                    {
                        vidcategoryList.SelectedIndex = 0;
                        audcategoryList.UnselectAll();
                        videoList.Items.Refresh();
                    }
                    // On tab 2, the same is done with the audio and video roles swapped.
                    if (tabControl1.SelectedIndex == 2)
                    {
                        audcategoryList.SelectedIndex = 0;
                        vidcategoryList.UnselectAll();
                        audioList.Items.Refresh();
                    }
                }
            }

            /// <summary>
            /// Removes a custom preset only when both selectedText and the clicked image's Tag
            /// equal the element's PresetName. It deletes the first such element, saves
            /// custompreset.xml, drops the selected row from Customitems and returns.
            /// </summary>
            private void Rembt_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
            {
                XDocument xdocument = new XDocument();
                string url = RootPath + "\\Configs\\custompreset.xml";
                xdocument = XDocument.Load(url);
                var matchingPresets = xdocument.Root.Descendants("CustomSettings")
                                       .Where(xNode => xNode.Element("PresetName").Value == selectedText);
                foreach (XElement xElement in matchingPresets)
                {
                    if (xElement.Element("PresetName") != null)
                    {
                        string presetName = xElement.Element("PresetName").Value.ToString();
                        if ((sender as System.Windows.Controls.Image).Tag.ToString() == presetName)
                        {
                            xElement.Remove();
                            xdocument.Save(RootPath + "\\Configs\\custompreset.xml");
                            // Removes the selected row of customList, which is the row whose
                            // selection set selectedText.
                            Customitems.Remove((ListBoxItem)customList.SelectedItem);
                            // Assigning the same list again does not change the property value, so
                            // the Refresh on the next line is what makes the control drop the
                            // removed row.
                            customList.ItemsSource = Customitems;
                            customList.Items.Refresh();
                            // Returning here also stops the deferred query from enumerating the
                            // tree again after it has been changed.
                            return;
                        }
                    }
                }
            }
        }
    }
}
