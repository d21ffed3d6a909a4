/*
 * Holds static UI text fields; ChangeLanguage sets only RecentFilesText, whatever code it
 * receives, and OriginalLanguage constructs a MainControl without keeping it.
 */
namespace RensaLix
{
    class SetLanguage
    {
        public static void OriginalLanguage() 
        {
            new MainControl();
        }

        public static void ChangeLanguage(string LanguageCode) 
        {
            Strings.RecentFilesText = "Recent Files:";
        }

        /// <summary>
        /// Every field here stays null until some code assigns it.
        /// </summary>
        public class Strings 
        {
            public static string HelpButton;
            public static string RecentFilesText;
            public static string FileAddRibbonMenu;
            public static string CustSaveRibbonMenu;
            public static string SetExportRibbonMenu;
            public static string SetInportRibbonMenu;
            public static string SettingsRibbonMenu;
            public static string LanguageRibbonMenu;
            public static string EventsRibbonMenu;
        }
    }
}
