using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;

namespace ViennaConv
{
    /// <summary>
    /// VideoThumb makes the list thumbnail of a media file with ffmpeg, into the rensalix temp
    /// folder. Audio and Cover describe the file being added, and Cut numbers the cut part, so the
    /// parts of one file get thumbnails of their own.
    /// </summary>
    public static class VideoThumb
    {
        public static bool Audio = false;
        public static bool Cover = false;
        public static int Cut = 0;
        public static string ThumbPath = "";

        /// <summary>
        /// A video gets the frame from the middle of the given duration ("hh:mm:ss",
        /// "hh:mm:ss.fff" or seconds; an unknown duration takes the first frame). An audio file
        /// gets its embedded cover art when Cover is set, otherwise no thumbnail is made. ThumbPath
        /// is set in every case, and the callers test whether the file exists.
        /// </summary>
        public static void ThumbnailCreate(string path, string duration)
        {
            string folder = Path.Combine(FFMPEG.temp, "rensalix");
            Directory.CreateDirectory(folder);
            ThumbPath = Path.Combine(folder, Path.GetFileNameWithoutExtension(path) + "_" + Cut + ".jpg");
            try
            {
                // An old thumbnail of the same name must not stand in for a failed one.
                if (File.Exists(ThumbPath))
                {
                    File.Delete(ThumbPath);
                }
                string arguments;
                if (Audio)
                {
                    if (!Cover)
                    {
                        return;
                    }
                    arguments = "-i \"" + path + "\" -an -frames:v 1 -vf scale=160:-2 -y \"" + ThumbPath + "\"";
                }
                else
                {
                    double position = DurationSeconds(duration) / 2d;
                    arguments = "-ss " + position.ToString("0.###", CultureInfo.InvariantCulture) + " -i \"" + path + "\" -an -frames:v 1 -vf scale=160:-2 -y \"" + ThumbPath + "\"";
                }
                Process process = new Process();
                process.StartInfo.FileName = FFMPEG.ffmpegPath;
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(FFMPEG.ffmpegPath);
                process.StartInfo.Arguments = "-hide_banner -loglevel error " + arguments;
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                process.StartInfo.UseShellExecute = false;
                process.Start();
                if (!process.WaitForExit(30000))
                {
                    process.Kill();
                }
            }
            catch (Exception)
            {
            }
        }

        private static double DurationSeconds(string duration)
        {
            if (string.IsNullOrEmpty(duration))
            {
                return 0d;
            }
            TimeSpan time;
            if (duration.Contains(":") && TimeSpan.TryParse(duration.Trim(), CultureInfo.InvariantCulture, out time))
            {
                return time.TotalSeconds;
            }
            double seconds;
            if (double.TryParse(duration.Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
            {
                return seconds;
            }
            return 0d;
        }
    }
}
