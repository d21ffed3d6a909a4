/*
 * Keeps one settings file path and reads, writes or removes its entries through the kernel32
 * private profile functions. Each call goes straight to the file, with nothing cached in this
 * class.
 */
using System.Runtime.InteropServices;
using System.Text;

namespace Ini
{
    /// <summary>
    /// The program's settings files (Settings.ini beside the exe, Configs\codecs_list.ini ...),
    /// read and written through the Windows profile API. A missing key reads as "".
    /// </summary>
    public class IniFile
    {
        public string path;

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);

        [DllImport("kernel32", CharSet = CharSet.Unicode)]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);

        public IniFile(string INIPath)
        {
            path = INIPath;
        }

        public void IniWriteValue(string Section, string Key, string Value)
        {
            WritePrivateProfileString(Section, Key, Value, path);
        }

        public string IniReadValue(string Section, string Key)
        {
            StringBuilder temp = new StringBuilder(2048);
            // At most 2048 characters, terminator included, fit in the buffer, so longer values
            // come back cut short. An absent key or section yields the empty default.
            GetPrivateProfileString(Section, Key, "", temp, temp.Capacity, path);
            return temp.ToString();
        }

        public void DeleteSection(string Section)
        {
            // A null key with a null value removes the whole section and all of its keys.
            WritePrivateProfileString(Section, null, null, path);
        }
    }
}
