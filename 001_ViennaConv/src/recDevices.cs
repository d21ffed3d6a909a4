using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text.RegularExpressions;

namespace ViennaConv
{
    /// <summary>
    /// recDevices lists the names of the audio capture devices as ffmpeg's "-f dshow" takes them,
    /// from ffmpeg's own device list.
    /// </summary>
    public class recDevices
    {
        private readonly List<string> names = new List<string>();

        public recDevices()
        {
            Process process = new Process();
            process.StartInfo.FileName = FFMPEG.ffmpegPath;
            process.StartInfo.WorkingDirectory = Path.GetDirectoryName(FFMPEG.ffmpegPath);
            process.StartInfo.Arguments = "-hide_banner -list_devices true -f dshow -i dummy";
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardError = true;
            process.Start();
            // Newer ffmpeg marks each device: [dshow @ 0x...] "Microphone (Realtek Audio)" (audio).
            // Older ffmpeg lists the audio devices under a "DirectShow audio devices" header. The
            // "Alternative name" lines do not start with a quote and are left out.
            bool audioSection = false;
            string line;
            while ((line = process.StandardError.ReadLine()) != null)
            {
                audioSection |= line.Contains("DirectShow audio devices");
                Match match = Regex.Match(line, "\\]\\s+\"(.*)\"(.*audio)?");
                if (match.Success && (audioSection || match.Groups[2].Success))
                {
                    names.Add(match.Groups[1].Value);
                }
            }
            process.WaitForExit();
        }

        public int Count
        {
            get { return names.Count; }
        }

        public string this[int index]
        {
            get { return names[index]; }
        }
    }
}
