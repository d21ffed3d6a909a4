using System;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Threading;
using Xunit;

// The libraries keep their settings and progress tables in statics, so tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace RensaLix.Tests
{
    /// <summary>Tool paths as the program sets them, and small media made with ffmpeg.</summary>
    static class Media
    {
        public static readonly string Dir = Path.Combine(Path.GetTempPath(), "rensalix-tests-" + Process.GetCurrentProcess().Id);

        static Media()
        {
            ViennaConv.FFMPEG.ffmpegPath = "/usr/bin/ffmpeg";
            ViennaConv.FFMPEG.ffprobePath = "/usr/bin/ffprobe";
            ViennaConv.DVDCreate.DVDAuthorPath = "/usr/bin/dvdauthor";
            ViennaConv.DVDCreate.mkisoPath = "/usr/bin/genisoimage";
            PelmeLix.Youtube.YoutubePath = "/usr/bin/yt-dlp";
            PelmeLix.Youtube.FFMpegPath = "/usr/bin/ffmpeg";
            // Debian's dvdauthor has no default TV standard, and its -T (table of contents) pass
            // takes it only from here or from its config file.
            Environment.SetEnvironmentVariable("VIDEO_FORMAT", "PAL");
            Directory.CreateDirectory(Dir);
            // The work folder the libraries parse progress in (the program makes it at start).
            Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "rensalix"));
        }

        /// <summary>A fresh folder for one test.</summary>
        public static string NewDir(string name)
        {
            string dir = Path.Combine(Dir, name);
            if (Directory.Exists(dir)) Directory.Delete(dir, true);
            Directory.CreateDirectory(dir);
            return dir;
        }

        /// <summary>A test pattern with a sine tone, 160x120 (seconds long).</summary>
        public static string Clip(string dir, string name, int seconds)
        {
            string path = Path.Combine(dir, name);
            Run("/usr/bin/ffmpeg", "-loglevel error -f lavfi -i testsrc=d=" + seconds + ":s=160x120:r=25 -f lavfi -i sine=d=" + seconds +
                " -c:v libx264 -pix_fmt yuv420p -c:a aac -shortest -y \"" + path + "\"");
            Assert.True(File.Exists(path), "clip not made");
            return path;
        }

        public static string Run(string file, string args, int timeoutMs = 60000)
        {
            var psi = new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true };
            using (var p = Process.Start(psi))
            {
                var err = p.StandardError.ReadToEndAsync();
                string output = p.StandardOutput.ReadToEnd();
                Assert.True(p.WaitForExit(timeoutMs), file + " timed out");
                return output + err.Result;
            }
        }

        public static double Duration(string path)
        {
            return double.Parse(Run("/usr/bin/ffprobe", "-v error -show_entries format=duration -of csv=p=0 \"" + path + "\"").Trim(), CultureInfo.InvariantCulture);
        }

        public static string Codecs(string path)
        {
            return Run("/usr/bin/ffprobe", "-v error -show_entries stream=codec_name -of csv=p=0 \"" + path + "\"").Replace("\n", " ").Trim();
        }

        public static void Wait(Func<bool> done, string what, int seconds = 90)
        {
            var until = DateTime.UtcNow.AddSeconds(seconds);
            while (!done())
            {
                Assert.True(DateTime.UtcNow < until, "timed out waiting for " + what);
                Thread.Sleep(50);
            }
        }
    }
}
