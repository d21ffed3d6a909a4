/*
 * Runs the DVD library end to end with real ffmpeg, dvdauthor and genisoimage. It encodes a clip
 * to VOB with a cut and without one, and checks the codecs, the durations and the static progress
 * tables keyed by job id. It then authors a VIDEO_TS folder and an ISO from that VOB. A second
 * test sets the ffmpeg path to a script that prints given progress lines, which checks how percent
 * and size are parsed, then to a missing file, which checks that a job that cannot start still
 * reports its end.
 */
using System.IO;
using System.Text;
using ViennaConv;
using Xunit;

namespace RensaLix.Tests
{
    /// <summary>
    /// Shares a collection with the other classes that change the static ffmpeg path, so they never
    /// run at the same time as one another.
    /// </summary>
    [Collection("FFMPEG paths")]
    public class DvdTests
    {
        [Fact]
        public void DVDEncoding_ThenDVDCreating_MakesAnIsoWithVideoTs()
        {
            string dir = Media.NewDir("dvd");
            string input = Media.Clip(dir, "in.mp4", 4);
            string vob = Path.Combine(dir, "title.vob");
            var dvd = new DVDCreate();
            int encoded = 0, data = 0;
            dvd.ConvertingData += (s, e) => data++;
            // The sender of ConvertingEnd is the job id as a boxed int, so waiting on encoded ==
            // id ties the wait to this job.
            dvd.ConvertingEnd += (s, e) => encoded = (int)s;

            // No length given: it is read with ffprobe, and the cut span is the progress target.
            dvd.DVDEncoding(input, vob, "", "00:00:01", "00:00:03");
            // Read right after the call, ConvertID holds this job's id; the next DVDEncoding call
            // overwrites it.
            int id = DVDCreate.ConvertID;
            Media.Wait(() => encoded == id, "VOB encoding");

            Assert.Matches("mpeg2video.*ac3", Media.Codecs(vob));
            Assert.InRange(Media.Duration(vob), 1.8, 2.4);
            // A cut from 00:00:01 to 00:00:03 spans 2 seconds, and that span is stored as this
            // job's progress maximum.
            Assert.Equal(2d, DVDCreate.DVDProgressMax[id]);
            Assert.True(data > 0);
            // The percent text is digits followed by a percent sign, for example "57%".
            Assert.Matches(@"^\d+%$", DVDCreate.DVDPercent[id]);

            // A second job on the same instance, without a cut, encodes the whole file.
            string whole = Path.Combine(dir, "whole.vob");
            dvd.DVDEncoding(input, whole, "", "", "");
            int second = DVDCreate.ConvertID;
            Media.Wait(() => encoded == second, "second VOB encoding");
            // The clip is 4 seconds long, so an encode with no cut should come out close to 4
            // seconds.
            Assert.InRange(Media.Duration(whole), 3.7, 4.4);

            string folder = Path.Combine(dir, "DVDFOLDER");
            DVDCreate.DvdISOPath = Path.Combine(dir, "dvd.iso");
            // With burning off, only the ISO is written, but BurningEnd is still raised and waited
            // for below.
            DVDCreate.BurnDVD = false;
            bool authored = false, iso = false;
            dvd.DVDEncodeEnd += (s, e) => authored = true;
            dvd.BurningEnd += (s, e) => iso = true;
            // DVDCreating returns before its work is done, so the test waits for both the
            // authoring event and the ISO event.
            dvd.DVDCreating(new[] { vob }, folder);
            Media.Wait(() => authored && iso, "authoring and ISO");

            Assert.True(File.Exists(Path.Combine(folder, "VIDEO_TS", "VIDEO_TS.IFO")));
            Assert.True(File.Exists(Path.Combine(folder, "VIDEO_TS", "VTS_01_1.VOB")));
            // The ISO is read as ASCII so its directory entries show as plain text that Contains
            // can match.
            string image = Encoding.ASCII.GetString(File.ReadAllBytes(DVDCreate.DvdISOPath));
            Assert.Contains("VIDEO_TS", image);
            Assert.Contains("VTS_01_1.VOB", image);
        }

        [Fact]
        public void DVDEncoding_ReadsNewerProgressLines_AndReportsAJobThatCannotStart()
        {
            // ffmpeg 6.1 gives sizes in KiB and starts with a time=N/A line.
            string dir = Media.NewDir("dvd-lines");
            var dvd = new DVDCreate();
            int ended = -1;
            dvd.ConvertingEnd += (s, e) => ended = (int)s;
            // The two lines go to ConvertTests.FakeFfmpeg, and its result becomes the ffmpeg path.
            // The first line has no time and a size of 0; the second ends the run with Lsize 2048
            // KiB at 3 seconds.
            FFMPEG.ffmpegPath = ConvertTests.FakeFfmpeg(dir, "frame=    0 fps=0.0 q=0.0 size=       0KiB time=N/A bitrate=N/A speed=N/A",
                "frame=   75 fps=0.0 q=-1.0 Lsize=    2048KiB time=00:00:03.00 bitrate=5592.4kbits/s speed=30x");
            try
            {
                // A length is given, so the 3.00 s time in the last line works out to 100%.
                dvd.DVDEncoding(Path.Combine(dir, "in.mp4"), Path.Combine(dir, "out.vob"), "00:00:03.000", "", "");
                int id = DVDCreate.ConvertID;
                Media.Wait(() => ended == id && DVDCreate.DVDPercent[id] == "100%", "final progress line", 10);
                // 2048 KiB / 1024 = 2, formatted with three decimals as "2.000 MB".
                Assert.Equal("2.000 MB", DVDCreate.DvdFileSize);

                // No ffmpeg at its path: the job is not flagged on the earlier one, and its end is reported.
                FFMPEG.ffmpegPath = Path.Combine(dir, "none", "ffmpeg");
                dvd.DVDEncoding(Path.Combine(dir, "in.mp4"), Path.Combine(dir, "out2.vob"), "00:00:03.000", "", "");
                // A job that cannot start reports its end with 0 as the sender, not with a new id.
                Media.Wait(() => ended == 0, "end of the job that did not start", 10);
                // The failed start leaves the earlier job's DVDConverting entry unchanged.
                Assert.True(DVDCreate.DVDConverting[id]);
            }
            finally
            {
                // Restores the ffmpeg path that Media sets, so later tests get the real tool
                // again.
                FFMPEG.ffmpegPath = "/usr/bin/ffmpeg";
            }
        }
    }
}
