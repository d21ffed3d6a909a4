// Stand-in for Bass.Net (Un4seen.Bass): the .NET API over the native BASS audio library (bass.dll),
// which plays internet radio on the sound card. No registry serves it. This keeps the state it is
// given (the device set up, config values, plugins, streams with their URL, attributes and tags) and
// answers from it. A URL stream really connects: the HTTP header lines are its HTTP tags, the ICY
// title is its META tag, and each downloaded block goes to the DOWNLOADPROC, as in BASS. There is no
// sound card and no decoder behind it: nothing is heard and no sample data can be had.
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;

namespace Un4seen.Bass
{
    public delegate void DOWNLOADPROC(IntPtr buffer, int length, IntPtr user);

    public enum BASSError { BASS_OK = 0, BASS_ERROR_FILEOPEN = 2, BASS_ERROR_HANDLE = 5, BASS_ERROR_INIT = 8, BASS_ERROR_ALREADY = 14, BASS_ERROR_NOTAVAIL = 37 }
    public enum BASSConfig { BASS_CONFIG_BUFFER = 0, BASS_CONFIG_UPDATEPERIOD = 1, BASS_CONFIG_NET_TIMEOUT = 11, BASS_CONFIG_NET_PLAYLIST = 21 }
    [Flags] public enum BASSFlag { BASS_DEFAULT = 0 }
    [Flags] public enum BASSInit { BASS_DEVICE_DEFAULT = 0, BASS_DEVICE_SPEAKERS = 0x800 }
    public enum BASSAttribute { BASS_ATTRIB_VOL = 2 }
    public enum BASSTag { BASS_TAG_HTTP = 3, BASS_TAG_META = 5 }
    public enum BASSStreamFilePosition { BASS_FILEPOS_CURRENT = 0, BASS_FILEPOS_DOWNLOAD = 1, BASS_FILEPOS_END = 2, BASS_FILEPOS_BUFFER = 5 }
    public enum BASSData { BASS_DATA_FFT2048 = unchecked((int)0x80000003) }

    public class BASS_INFO
    {
        public int freq;
        public BASSInit initflags;
        public override string ToString() { return string.Format("Freq={0}, Flags={1}", freq, initflags); }
    }

    public class BASS_CHANNELINFO
    {
        public BASSFlag flags;
        public string filename;
    }

    public class BASS_PLUGINFORM
    {
        public int ctype;
        public string name;
        public string exts;
    }

    public class BASS_PLUGININFO
    {
        public string file;
        public BASS_PLUGINFORM[] formats = new BASS_PLUGINFORM[0];
    }

    public static class BassNet
    {
        public static string EMail, RegistrationKey;

        public static void Registration(string eMail, string registrationKey)
        {
            EMail = eMail;
            RegistrationKey = registrationKey;
        }
    }

    public static class Utils
    {
        /// <summary>The strings of a list of null-terminated ANSI strings that ends with an empty one.</summary>
        public static string[] IntPtrToArrayNullTermAnsi(IntPtr p)
        {
            if (p == IntPtr.Zero)
                return null;
            var list = new List<string>();
            while (Marshal.ReadByte(p) != 0)
            {
                int n = 0;
                while (Marshal.ReadByte(p, n) != 0) n++;
                list.Add(Marshal.PtrToStringAnsi(p, n));
                p += n + 1;
            }
            return list.ToArray();
        }
    }

    public static class Bass
    {
        private class Channel
        {
            public string Url;
            public BASSFlag Flags;
            public volatile bool Ended;
            public bool Playing, Paused;
            public long Downloaded, Length = -1;
            public string[] Http = new string[0];
            public IntPtr Meta;
            public readonly Dictionary<BASSAttribute, float> Attributes = new Dictionary<BASSAttribute, float> { { BASSAttribute.BASS_ATTRIB_VOL, 1f } };
        }

        private static bool init;
        private static readonly BASS_INFO info = new BASS_INFO();
        private static readonly Dictionary<BASSConfig, int> config = new Dictionary<BASSConfig, int> { { BASSConfig.BASS_CONFIG_NET_TIMEOUT, 5000 } };
        private static readonly Dictionary<int, string> plugins = new Dictionary<int, string>();
        private static readonly Dictionary<int, Channel> channels = new Dictionary<int, Channel>();
        // Handles are not small numbers, so a stray handle such as 2 names no channel.
        private static int nextHandle = 0x10000;
        private static BASSError error;

        private static bool Ok(bool ok, BASSError failure)
        {
            error = ok ? BASSError.BASS_OK : failure;
            return ok;
        }

        private static Channel Find(int handle)
        {
            Channel ch;
            lock (channels) channels.TryGetValue(handle, out ch);
            Ok(ch != null, BASSError.BASS_ERROR_HANDLE);
            return ch;
        }

        internal static bool IsChannel(int handle) { return Find(handle) != null; }

        public static BASSError BASS_ErrorGetCode() { return error; }

        public static bool BASS_Init(int device, int freq, BASSInit flags, IntPtr win)
        {
            if (!Ok(!init, BASSError.BASS_ERROR_ALREADY))
                return false;
            init = true;
            info.freq = freq;
            info.initflags = flags;
            return true;
        }

        public static bool BASS_GetInfo(BASS_INFO i)
        {
            if (!Ok(init, BASSError.BASS_ERROR_INIT))
                return false;
            i.freq = info.freq;
            i.initflags = info.initflags;
            return true;
        }

        public static bool BASS_SetConfig(BASSConfig option, int newvalue)
        {
            config[option] = newvalue;
            return Ok(true, 0);
        }

        public static int BASS_PluginLoad(string file)
        {
            int handle = Interlocked.Increment(ref nextHandle);
            plugins[handle] = file;
            Ok(true, 0);
            return handle;
        }

        public static BASS_PLUGININFO BASS_PluginGetInfo(int handle)
        {
            string file;
            return Ok(plugins.TryGetValue(handle, out file), BASSError.BASS_ERROR_HANDLE) ? new BASS_PLUGININFO { file = file } : null;
        }

        /// <summary>
        /// Connects to the URL and starts the download; returns 0 when it cannot be opened.
        /// </summary>
        public static int BASS_StreamCreateURL(string url, int offset, BASSFlag flags, DOWNLOADPROC proc, IntPtr user)
        {
            if (!Ok(init, BASSError.BASS_ERROR_INIT))
                return 0;
            HttpWebResponse response;
            try
            {
                var request = (HttpWebRequest)WebRequest.Create(url);
                request.Headers.Add("Icy-MetaData", "1");
                request.Timeout = config[BASSConfig.BASS_CONFIG_NET_TIMEOUT];
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (Exception)
            {
                Ok(false, BASSError.BASS_ERROR_FILEOPEN);
                return 0;
            }
            var ch = new Channel { Url = url, Flags = flags, Length = response.ContentLength };
            var http = new List<string>();
            foreach (string key in response.Headers.AllKeys)
                http.Add(key + ":" + response.Headers[key]);
            ch.Http = http.ToArray();
            int handle = Interlocked.Increment(ref nextHandle);
            lock (channels) channels[handle] = ch;
            int metaint;
            int.TryParse(response.Headers["icy-metaint"], out metaint);
            new Thread(() => Download(ch, response, metaint, proc, user)) { IsBackground = true }.Start();
            Ok(true, 0);
            return handle;
        }

        /// <summary>
        /// Reads the stream until it ends or the channel is stopped or freed: audio blocks go to
        /// proc (a zero buffer marks the end), ICY metadata blocks become the META tag.
        /// </summary>
        private static void Download(Channel ch, HttpWebResponse response, int metaint, DOWNLOADPROC proc, IntPtr user)
        {
            var buffer = new byte[16384];
            var pin = GCHandle.Alloc(buffer, GCHandleType.Pinned);
            try
            {
                using (Stream s = response.GetResponseStream())
                {
                    int left = metaint;
                    int n;
                    while (!ch.Ended && (n = s.Read(buffer, 0, metaint > 0 ? Math.Min(buffer.Length, left) : buffer.Length)) > 0)
                    {
                        ch.Downloaded += n;
                        proc?.Invoke(pin.AddrOfPinnedObject(), n, user);
                        if (metaint > 0 && (left -= n) == 0)
                        {
                            left = metaint;
                            int len = s.ReadByte() * 16;
                            if (len <= 0)
                                continue;
                            var meta = new byte[len + 2];
                            for (int got = 0, r = 1; got < len && r > 0; got += r)
                                r = s.Read(meta, got, len - got);
                            int end = Array.IndexOf(meta, (byte)0);
                            IntPtr p = Marshal.AllocHGlobal(end + 2);
                            Marshal.Copy(meta, 0, p, end);
                            Marshal.WriteInt16(p, end, 0);
                            IntPtr old = ch.Meta;
                            ch.Meta = p;
                            if (old != IntPtr.Zero) Marshal.FreeHGlobal(old);
                        }
                    }
                }
            }
            catch (Exception)
            {
            }
            finally
            {
                pin.Free();
                response.Close();
                ch.Ended = true;
                proc?.Invoke(IntPtr.Zero, 0, user);
            }
        }

        public static bool BASS_StreamFree(int handle)
        {
            var ch = Find(handle);
            if (ch == null)
                return false;
            lock (channels) channels.Remove(handle);
            ch.Ended = true;
            return true;
        }

        public static bool BASS_ChannelPlay(int handle, bool restart)
        {
            var ch = Find(handle);
            if (ch == null)
                return false;
            ch.Playing = true;
            ch.Paused = false;
            return true;
        }

        public static bool BASS_ChannelPause(int handle)
        {
            var ch = Find(handle);
            if (ch == null)
                return false;
            ch.Paused = true;
            return true;
        }

        /// <summary>Stops the channel; a URL stream's download ends with it.</summary>
        public static bool BASS_ChannelStop(int handle)
        {
            var ch = Find(handle);
            if (ch == null)
                return false;
            ch.Playing = ch.Paused = false;
            ch.Ended = true;
            return true;
        }

        public static bool BASS_ChannelSetAttribute(int handle, BASSAttribute attrib, float value)
        {
            var ch = Find(handle);
            if (ch == null)
                return false;
            ch.Attributes[attrib] = value;
            return true;
        }

        /// <summary>No time passes here: the attribute takes the value the slide ends at.</summary>
        public static bool BASS_ChannelSlideAttribute(int handle, BASSAttribute attrib, float value, int time)
        {
            return BASS_ChannelSetAttribute(handle, attrib, value);
        }

        public static bool BASS_ChannelGetInfo(int handle, BASS_CHANNELINFO i)
        {
            var ch = Find(handle);
            if (ch == null)
                return false;
            i.flags = ch.Flags;
            i.filename = ch.Url;
            return true;
        }

        /// <summary>The decoded length is not known without a decoder: -1.</summary>
        public static long BASS_ChannelGetLength(int handle)
        {
            if (Find(handle) != null)
                Ok(false, BASSError.BASS_ERROR_NOTAVAIL);
            return -1;
        }

        /// <summary>No sample data is decoded here: -1.</summary>
        public static int BASS_ChannelGetData(int handle, float[] buffer, int length)
        {
            if (Find(handle) != null)
                Ok(false, BASSError.BASS_ERROR_NOTAVAIL);
            return -1;
        }

        /// <summary>
        /// Positions in the downloaded data: nothing is played, so all of it is buffered; the end is
        /// the content length, or what has come so far for a live stream.
        /// </summary>
        public static long BASS_StreamGetFilePosition(int handle, BASSStreamFilePosition mode)
        {
            var ch = Find(handle);
            if (ch == null)
                return -1;
            switch (mode)
            {
                case BASSStreamFilePosition.BASS_FILEPOS_CURRENT: return 0;
                case BASSStreamFilePosition.BASS_FILEPOS_END: return ch.Length > 0 ? ch.Length : ch.Downloaded;
                default: return ch.Downloaded;
            }
        }

        public static IntPtr BASS_ChannelGetTags(int handle, BASSTag tags)
        {
            var ch = Find(handle);
            IntPtr p = ch != null && tags == BASSTag.BASS_TAG_META ? ch.Meta : IntPtr.Zero;
            if (ch != null) Ok(p != IntPtr.Zero, BASSError.BASS_ERROR_NOTAVAIL);
            return p;
        }

        public static string[] BASS_ChannelGetTagsHTTP(int handle)
        {
            var ch = Find(handle);
            return ch == null ? null : (string[])ch.Http.Clone();
        }
    }
}
