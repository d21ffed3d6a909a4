using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using ViennaConv;
using Xunit;

namespace RensaLix.Tests
{
    // The DVD tests set the same static tool paths, so these two classes never run at once.
    [Collection("FFMPEG paths")]
    public class ConvertTests
    {
        public ConvertTests()
        {
            Media.NewDir(".");
            // The settings a preset leaves in FFMPEG's statics (the program sets them before each job).
            FFMPEG.VCodec = "libx264";
            FFMPEG.ACodec = "aac";
            FFMPEG.VBitrate = "300k";
            FFMPEG.ABitrate = "96k";
            FFMPEG.Extension = ".mp4";
            FFMPEG.OutfileAccess = 1;
            FFMPEG.CommandFFMpeg = "-hide_banner ";
            FFMPEG.disable_video = false;
            FFMPEG.EffectFadeIn = FFMPEG.EffectBW = "";
            FFMPEG.Brightness = 0d;
        }

        /// <summary>Starts one conversion and waits for ConvertingEnd (and, if asked, the final progress line).</summary>
        static int Convert(FFMPEG ff, Action start, Action<int, string> onData = null)
        {
            int ended = 0;
            bool last = onData == null;
            ff.ConvertingData += (s, e) =>
            {
                string line = FFMPEG.FFconvertInfo[(int)s];
                onData?.Invoke((int)s, line);
                if (line.Contains("Lsize=")) last = true;
            };
            ff.ConvertingEnd += (s, e) => ended = (int)s;
            start();
            int id = FFMPEG.ConvertID;
            Media.Wait(() => ended == id && last, "conversion end");
            return id;
        }

        [Fact]
        public void StartEncode_ConvertsWithPresetSettings_AndReportsProgress()
        {
            string dir = Media.NewDir("encode");
            string input = Media.Clip(dir, "in.mp4", 3);
            var ff = new FFMPEG();
            var seen = new List<string>();
            int id = Convert(ff, () => ff.StartEncode(input, Path.Combine(dir, "out"), "00:00:03.000"), (i, line) =>
            {
                if (line.Contains("time="))
                    seen.Add(FFMPEG.FFPercent[i] + "|" + FFMPEG.FFRemain[i] + "|" + FFMPEG.FFFilesize[i] + "|" + FFMPEG.FFActualPosition[i] + "|" + FFMPEG.FFProgress[i]);
            });

            string output = Path.Combine(dir, "out.mp4");
            Assert.Equal("h264 aac", Media.Codecs(output));
            Assert.InRange(Media.Duration(output), 2.7, 3.3);
            Assert.Contains("-vcodec libx264 ", FFMPEG.FFMpegCommands[id]);
            Assert.Contains("-b:v 300k ", FFMPEG.FFMpegCommands[id]);
            Assert.Contains("-acodec aac -b:a 96k ", FFMPEG.FFMpegCommands[id]);
            Assert.Equal("00:00:03", FFMPEG.FFConvertLength[id]);
            Assert.Equal(3d, FFMPEG.FFProgressMax[id]);
            Assert.True(FFMPEG.EncodeFinished[id]);
            Assert.False(FFMPEG.FFConverting[id]);
            Assert.NotEmpty(seen);
            Assert.Matches(@"^\d{1,3}%\|(?:\d{2}:\d{2}:\d{2}|--:--:--)\|\d+\.\d{3} MB\|00:00:0(\d)\|\1$", seen.Last());
        }

        [Fact]
        public void StartEncode_WithCut_KeepsOnlyThePart()
        {
            string dir = Media.NewDir("cut");
            string input = Media.Clip(dir, "in.mp4", 4);
            var ff = new FFMPEG();
            // No length given: StartEncode reads it with ffprobe, and the cut span is the target.
            int id = Convert(ff, () => ff.StartEncode(input, Path.Combine(dir, "out"), "", "00:00:01", "00:00:03"));

            Assert.InRange(Media.Duration(Path.Combine(dir, "out.mp4")), 1.8, 2.3);
            Assert.Equal(2d, FFMPEG.FFProgressMax[id]);
            Assert.Contains("-ss 00:00:01 -i", FFMPEG.FFMpegCommands[id]);
        }

        [Fact]
        public void StartEncode_WithDelay_WritesTheDelayedCopyBesideTheOutput()
        {
            string dir = Media.NewDir("delay");
            string input = Media.Clip(dir, "in.mp4", 2);
            FFMPEG.vDelay = "1";
            try
            {
                var ff = new FFMPEG();
                Convert(ff, () => ff.StartEncode(input, Path.Combine(dir, "out"), "00:00:02.000"));
                Assert.True(File.Exists(Path.Combine(dir, "out_delay.mp4")));
            }
            finally
            {
                FFMPEG.vDelay = "";
            }
        }

        /// <summary>A stand-in ffmpeg (a shell script) that prints the lines to stderr.</summary>
        internal static string FakeFfmpeg(string dir, params string[] lines)
        {
            string script = Path.Combine(dir, "ffmpeg.sh");
            File.WriteAllText(script, "#!/bin/sh\n" + string.Concat(lines.Select(l => "echo '" + l + "' >&2\n")));
            Media.Run("/bin/chmod", "+x \"" + script + "\"");
            return script;
        }

        [Fact]
        public void StartEncode_ReadsProgressLinesWithoutTimeOrSize()
        {
            // ffmpeg 6.1's first progress line has time=N/A, an output of unknown size has size=N/A; the final one follows.
            string dir = Media.NewDir("notime");
            FFMPEG.ffmpegPath = FakeFfmpeg(dir, "frame=    0 fps=0.0 q=0.0 size=       0KiB time=N/A bitrate=N/A speed=N/A",
                "frame=   50 fps=0.0 q=-1.0 size=N/A time=00:00:02.00 bitrate=N/A speed=20x",
                "frame=   75 fps=0.0 q=-1.0 Lsize=      12KiB time=00:00:03.00 bitrate=  32.8kbits/s speed=30x");
            try
            {
                var ff = new FFMPEG();
                int id = Convert(ff, () => ff.StartEncode(Path.Combine(dir, "in.mp4"), Path.Combine(dir, "out"), "00:00:03.000"), (i, line) => { });
                Assert.Equal("00:00:03", FFMPEG.FFActualPosition[id]);
            }
            finally
            {
                FFMPEG.ffmpegPath = "/usr/bin/ffmpeg";
            }
        }

        [Fact]
        public void AudioRecDevices_TakesTheDshowNames()
        {
            // The newer list marks each device, the older one lists the audio devices under a header.
            FFMPEG.ffmpegPath = FakeFfmpeg(Media.NewDir("dshow"), "[dshow @ 0000] \"Integrated Camera\" (video)",
                "[dshow @ 0000] \"Microphone (High Definition Audio Device)\" (audio)", "[dshow @ 0000]   Alternative name \"@device_cm_1\"",
                "[dshow @ 0000] DirectShow audio devices", "[dshow @ 0000]  \"Stereo Mix (Realtek High Definition Audio)\"");
            try
            {
                new FFMPEG().AudioRecDevices();
                Assert.Equal(new[] { "Microphone (High Definition Audio Device)", "Stereo Mix (Realtek High Definition Audio)" }, FFMPEG.RecDevices);
            }
            finally
            {
                FFMPEG.ffmpegPath = "/usr/bin/ffmpeg";
            }
        }

        [Fact]
        public void MediaJoin_JoinsTheListIntoOneFile()
        {
            string dir = Media.NewDir("join");
            FFMPEG.MediaJoinList = new List<string> { Media.Clip(dir, "a.mp4", 2), Media.Clip(dir, "b.mp4", 3) };
            var ff = new FFMPEG();
            string output = Path.Combine(dir, "joined.mp4");
            int id = Convert(ff, () => ff.MediaJoin(output, false));

            Assert.InRange(Media.Duration(output), 4.7, 5.3);
            Assert.Equal(5d, FFMPEG.FFProgressMax[id]);
            Assert.Empty(FFMPEG.MediaJoinList);
        }

        [Fact]
        public void FfprobeInfo_ReadsTheLength()
        {
            string dir = Media.NewDir("probe");
            var ff = new FFMPEG();
            ff.ffprobeInfo(Media.Clip(dir, "in.mp4", 3));

            Assert.True(FFMPEG.InfoKnow);
            Assert.Equal("00:00:03", FFMPEG.InfoLength);
            Assert.Equal(3d, FFMPEG.RT.TargetValue);
            // A second file on the same instance is read from its own output.
            ff.ffprobeInfo(Media.Clip(dir, "short.mp4", 2));
            Assert.Equal("00:00:02", FFMPEG.InfoLength);
        }

        [Fact]
        public void GPU_HWAcc_FindsNoHardwareEncoderHere()
        {
            var ff = new FFMPEG();
            bool ended = false;
            ff.HWCheckEnd += (s, e) => ended = true;
            ff.GPU_HWAcc();

            Assert.True(ended);
            Assert.False(FFMPEG.HWAMDvce || FFMPEG.HWAMDvceHEVC || FFMPEG.HWNvenc || FFMPEG.HWNvencHEVC || FFMPEG.HWIntelQSync || FFMPEG.HWIntelQSyncHEVC);
        }

        [Fact]
        public void ThumbnailCreate_MakesVideoFrameOrCoverArt()
        {
            string dir = Media.NewDir("thumb");
            string video = Media.Clip(dir, "video.mp4", 3);
            string song = Path.Combine(dir, "song.mp3");
            Media.Run("/usr/bin/ffmpeg", "-loglevel error -f lavfi -i sine=d=2 -f lavfi -i testsrc=d=1:s=64x64 -map 0:a -map 1:v -frames:v 1 -c:v mjpeg -disposition:v attached_pic -id3v2_version 3 -y \"" + song + "\"");

            VideoThumb.Audio = false;
            VideoThumb.Cut = 0;
            VideoThumb.ThumbnailCreate(video, "00:00:03.000");
            string first = VideoThumb.ThumbPath;
            Assert.Equal(new byte[] { 0xFF, 0xD8 }, File.ReadAllBytes(first).Take(2));
            VideoThumb.Cut = 1;
            VideoThumb.ThumbnailCreate(video, "00:00:02");
            Assert.NotEqual(first, VideoThumb.ThumbPath);
            Assert.True(File.Exists(VideoThumb.ThumbPath));

            VideoThumb.Audio = true;
            VideoThumb.Cover = true;
            VideoThumb.ThumbnailCreate(song, "00:00:02.000");
            Assert.True(File.Exists(VideoThumb.ThumbPath));
            VideoThumb.Cover = false;
            VideoThumb.ThumbnailCreate(song, "00:00:02.000");
            Assert.False(File.Exists(VideoThumb.ThumbPath));
            VideoThumb.Audio = false;
        }

        /// <summary>How the static settings turn into the ffmpeg command line (the input does not exist, so ffmpeg stops at once).</summary>
        [Theory]
        [InlineData("vbr", "-acodec aac -q:a 2 -b:a 190k ", "-b:a 2")]
        [InlineData("vbr-out-of-range", "-acodec aac -vol", "-b:a")]
        [InlineData("effects", " -vf fade=t=in:st=0:d=1,hue=s=0,eq=brightness=0.5:contrast=1:saturation=1 ", "-vf fade=t=in:st=0:d=1 ")]
        [InlineData("rotation-and-effects", " -vf \"transpose=1,fade=t=in:st=0:d=1\" ", "-vf fade")]
        [InlineData("nvenc-vp9", "-vcodec libvpx-vp9 ", "h264_nvenc")]
        [InlineData("no-video", "-vn ", "-vcodec")]
        [InlineData("numbered", "out(1).mp4\"", "out.mp4\"")]
        public void CommandLine_FollowsStaticSettings(string setting, string expected, string unexpected)
        {
            string dir = Media.NewDir("args-" + setting);
            FFMPEG.Avol = "256";
            switch (setting)
            {
                case "vbr": FFMPEG.ABitrate = "2"; break;
                case "vbr-out-of-range": FFMPEG.ABitrate = "12"; break;
                case "effects": FFMPEG.EffectFadeIn = "st=0:d=1"; FFMPEG.EffectBW = "hue=s=0"; FFMPEG.Brightness = 0.5; break;
                case "rotation-and-effects": FFMPEG.vidRotate = "1"; FFMPEG.EffectFadeIn = "st=0:d=1"; break;
                case "nvenc-vp9": FFMPEG.HWAccels = FFMPEG.HWNvenc = true; FFMPEG.VCodec = "libvpx-vp9"; break;
                case "no-video": FFMPEG.disable_video = true; break;
                case "numbered": FFMPEG.OutfileAccess = 2; File.WriteAllText(Path.Combine(dir, "out.mp4"), ""); break;
            }
            try
            {
                new FFMPEG().StartEncode(Path.Combine(dir, "missing.mp4"), Path.Combine(dir, "out"), "00:00:01");
                string command = FFMPEG.FFMpegCommands[FFMPEG.ConvertID];
                Assert.Contains(expected, command);
                Assert.DoesNotContain(unexpected, command);
                Assert.Equal(1, Regex.Matches(command, "-vf ").Count + (setting.EndsWith("effects") ? 0 : 1));
            }
            finally
            {
                FFMPEG.Avol = FFMPEG.vidRotate = "";
                FFMPEG.HWAccels = FFMPEG.HWNvenc = false;
            }
        }

        [Fact]
        public void CommandLine_SecondJobOnTheSameInstance_KeepsNothingOfTheFirst()
        {
            // The program converts its whole list on one FFMPEG.
            string dir = Media.NewDir("second job");
            var ff = new FFMPEG();
            FFMPEG.cover = Path.Combine(dir, "cover art.jpg");
            FFMPEG.subtitle = Path.Combine(dir, "sub.srt");
            FFMPEG.pass = 1;
            try
            {
                ff.StartEncode(Path.Combine(dir, "missing.mp4"), Path.Combine(dir, "first"), "00:00:04", "00:00:01", "00:00:03");
                Assert.Contains("-i \"" + FFMPEG.cover + "\" -map 0:0 -map 1:0 ", FFMPEG.FFMpegCommands[FFMPEG.ConvertID]);
                FFMPEG.cover = FFMPEG.subtitle = "";
                FFMPEG.pass = 0;
                ff.StartEncode(Path.Combine(dir, "missing.mp4"), Path.Combine(dir, "second"), "00:00:04");
                string command = FFMPEG.FFMpegCommands[FFMPEG.ConvertID];
                Assert.DoesNotContain("-ss ", command);
                Assert.DoesNotContain("-t 2 ", command);
                Assert.DoesNotContain("-map", command);
                Assert.DoesNotContain("subtitles", command);
                Assert.EndsWith(" \"" + Path.Combine(dir, "second.mp4") + "\"" + Environment.NewLine, command);
            }
            finally
            {
                FFMPEG.cover = FFMPEG.subtitle = "";
                FFMPEG.pass = 0;
            }
        }

        [Fact]
        public void RemainingTimer_EstimatesFromTheRateSoFar()
        {
            var timer = new RemainingTimer { TargetValue = 100 };
            timer.Start();
            Assert.Equal("--:--:--", timer.ToString());
            Thread.Sleep(1000);
            timer.Mark(50);
            Assert.Equal("00:00:01", timer.ToString());
            timer.Mark(100);
            Assert.Equal("00:00:00", timer.ToString());
            timer.StopAndReset();
            Assert.Equal("--:--:--", timer.ToString());
        }
    }
}
