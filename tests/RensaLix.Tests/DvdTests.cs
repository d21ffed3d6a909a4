using System.IO;
using System.Text;
using ViennaConv;
using Xunit;

namespace RensaLix.Tests
{
    public class DvdTests
    {
        [Fact]
        public void DVDEncoding_ThenDVDCreateing_MakesAnIsoWithVideoTs()
        {
            string dir = Media.NewDir("dvd");
            string input = Media.Clip(dir, "in.mp4", 4);
            string vob = Path.Combine(dir, "title.vob");
            var dvd = new DVDCreate();
            int encoded = 0, data = 0;
            dvd.ConvertingData += (s, e) => data++;
            dvd.ConvertingEnd += (s, e) => encoded = (int)s;

            // No length given: it is read with ffprobe, and the cut span is the progress target.
            dvd.DVDEncoding(input, vob, "", "00:00:01", "00:00:03");
            int id = DVDCreate.ConvertID;
            Media.Wait(() => encoded == id, "VOB encoding");

            Assert.Matches("mpeg2video.*ac3", Media.Codecs(vob));
            Assert.InRange(Media.Duration(vob), 1.8, 2.4);
            Assert.Equal(2d, DVDCreate.DVDProgressMax[id]);
            Assert.True(data > 0);
            Assert.Matches(@"^\d+%$", DVDCreate.DVDPercent[id]);

            string folder = Path.Combine(dir, "DVDFOLDER");
            DVDCreate.DvdISOPath = Path.Combine(dir, "dvd.iso");
            DVDCreate.BurnDVD = false;
            bool authored = false, iso = false;
            dvd.DVDEncodeEnd += (s, e) => authored = true;
            dvd.BurningEnd += (s, e) => iso = true;
            dvd.DVDCreateing(new[] { vob }, folder);
            Media.Wait(() => authored && iso, "authoring and ISO");

            Assert.True(File.Exists(Path.Combine(folder, "VIDEO_TS", "VIDEO_TS.IFO")));
            Assert.True(File.Exists(Path.Combine(folder, "VIDEO_TS", "VTS_01_1.VOB")));
            string image = Encoding.ASCII.GetString(File.ReadAllBytes(DVDCreate.DvdISOPath));
            Assert.Contains("VIDEO_TS", image);
            Assert.Contains("VTS_01_1.VOB", image);
        }
    }
}
