// Stand-in for the MediaInfo library's C# wrapper (namespace MediaInfoLib: MediaInfo, StreamKind),
// which no registry serves: Open and Get as the program calls them, handed on to the native
// MediaInfo library. Windows' MediaInfo.dll takes UTF-16 (MediaInfo_*); elsewhere wchar_t is not
// 16 bits, so the UTF-8 entry points (MediaInfoA_*) are used.
using System;
using System.Runtime.InteropServices;

namespace MediaInfoLib
{
    public enum StreamKind
    {
        General,
        Video,
        Audio,
        Text,
        Other,
        Image,
        Menu,
    }

    /// <summary>
    /// Unlike the MediaInfo wrapper, this stub has no Close, Inform, Option or Count_Get, so an
    /// opened file stays open until the finalizer deletes the handle.
    /// </summary>
    public class MediaInfo
    {
        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfo_New();
        [DllImport("MediaInfo.dll")]
        private static extern void MediaInfo_Delete(IntPtr handle);
        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfo_Open(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string fileName);
        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfo_Get(IntPtr handle, IntPtr streamKind, IntPtr streamNumber, [MarshalAs(UnmanagedType.LPWStr)] string parameter, IntPtr kindOfInfo, IntPtr kindOfSearch);
        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfoA_Open(IntPtr handle, IntPtr fileName);
        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfoA_Get(IntPtr handle, IntPtr streamKind, IntPtr streamNumber, IntPtr parameter, IntPtr kindOfInfo, IntPtr kindOfSearch);
        [DllImport("MediaInfo.dll")]
        private static extern IntPtr MediaInfoA_Option(IntPtr handle, IntPtr option, IntPtr value);

        private readonly IntPtr handle;
        private readonly bool utf8 = Environment.OSVersion.Platform != PlatformID.Win32NT;

        public MediaInfo()
        {
            try
            {
                handle = MediaInfo_New();
                if (utf8)
                {
                    IntPtr option = Utf8("CharSet"), value = Utf8("UTF-8");
                    MediaInfoA_Option(handle, option, value);
                    Marshal.FreeHGlobal(option);
                    Marshal.FreeHGlobal(value);
                }
            }
            catch (Exception)
            {
                handle = IntPtr.Zero;
            }
        }

        ~MediaInfo()
        {
            if (handle != IntPtr.Zero)
            {
                MediaInfo_Delete(handle);
            }
        }

        public int Open(string fileName)
        {
            if (handle == IntPtr.Zero)
            {
                return 0;
            }
            if (!utf8)
            {
                return (int)MediaInfo_Open(handle, fileName);
            }
            IntPtr name = Utf8(fileName);
            int result = (int)MediaInfoA_Open(handle, name);
            Marshal.FreeHGlobal(name);
            return result;
        }

        // Text of the named field (kind of info 1 = text, searched by name = 0).
        public string Get(StreamKind streamKind, int streamNumber, string parameter)
        {
            if (handle == IntPtr.Zero)
            {
                return "Unable to load MediaInfo library";
            }
            if (!utf8)
            {
                return Marshal.PtrToStringUni(MediaInfo_Get(handle, (IntPtr)streamKind, (IntPtr)streamNumber, parameter, (IntPtr)1, IntPtr.Zero));
            }
            IntPtr name = Utf8(parameter);
            IntPtr text = MediaInfoA_Get(handle, (IntPtr)streamKind, (IntPtr)streamNumber, name, (IntPtr)1, IntPtr.Zero);
            Marshal.FreeHGlobal(name);
            return FromUtf8(text);
        }

        private static IntPtr Utf8(string text)
        {
            byte[] bytes = System.Text.Encoding.UTF8.GetBytes(text + "\0");
            IntPtr memory = Marshal.AllocHGlobal(bytes.Length);
            Marshal.Copy(bytes, 0, memory, bytes.Length);
            return memory;
        }

        private static string FromUtf8(IntPtr text)
        {
            int length = 0;
            while (Marshal.ReadByte(text, length) != 0)
            {
                length++;
            }
            byte[] bytes = new byte[length];
            Marshal.Copy(text, bytes, 0, length);
            return System.Text.Encoding.UTF8.GetString(bytes);
        }
    }
}
