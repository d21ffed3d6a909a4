using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PelmeLix;
using Xunit;

namespace RensaLix.Tests
{
    /// <summary>Serves one clip at /clip.mp4 on 127.0.0.1; anything else is 404.</summary>
    public sealed class ClipServer : IDisposable
    {
        readonly HttpListener listener = new HttpListener();
        public readonly string Url;
        public readonly byte[] Clip;

        public ClipServer()
        {
            Clip = File.ReadAllBytes(Media.Clip(Media.NewDir("server"), "clip.mp4", 3));
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try { context = listener.GetContext(); } catch (Exception) { return; }
                var response = context.Response;
                try
                {
                    if (context.Request.Url.AbsolutePath == "/clip.mp4")
                    {
                        response.ContentType = "video/mp4";
                        response.ContentLength64 = Clip.Length;
                        if (context.Request.HttpMethod != "HEAD") response.OutputStream.Write(Clip, 0, Clip.Length);
                    }
                    else
                    {
                        response.StatusCode = 404;
                    }
                    response.Close();
                }
                catch (Exception) { }
            }
        }

        public void Dispose() { listener.Close(); }
    }

    public class YoutubeTests : IClassFixture<ClipServer>
    {
        readonly ClipServer server;
        public YoutubeTests(ClipServer server) { this.server = server; }

        /// <summary>VideoInfo and waits for YouTubeInfoEnd; gives the Infodata entry and the Error flag.</summary>
        (System.Collections.Generic.List<string> info, bool error) Info(string url)
        {
            var yt = new Youtube();
            int id = 0;
            bool error = false;
            yt.YouTubeInfoEnd += (s, e) => { error = Youtube.Error; id = e.Data; };
            yt.VideoInfo(url);
            Media.Wait(() => id != 0, "YouTubeInfoEnd", 60);
            return (Youtube.Infodata[id], error);
        }

        [Fact]
        public void VideoInfo_GivesTheTitle()
        {
            var (info, error) = Info(server.Url + "clip.mp4");
            Assert.False(error);
            Assert.Equal(new[] { server.Url + "clip.mp4", "clip" }, info.Take(2));
        }

        [Fact]
        public void VideoInfo_OfAMissingVideo_ReportsTheError()
        {
            var (info, error) = Info(server.Url + "nothere.mp4");
            Assert.True(error);
            Assert.Contains("HTTP Error 404", info.Last());
        }

        [Fact]
        public void YoutubeVideoResInfo_ListsTheFormats()
        {
            var yt = new Youtube();
            int ended = -1;
            Youtube.AviableFormats.Clear();
            yt.VideoResData += (s, e) => ended = (int)s;
            yt.YoutubeVideoResInfo(server.Url + "clip.mp4");
            Media.Wait(() => ended > 0, "VideoResData", 60);
            Assert.Contains(Youtube.AviableFormats, row => row.StartsWith("mp4 ") && row.Contains("http"));
        }

        [Fact]
        public void YoutubeDownload_FetchesTheFile_AndReportsProgress()
        {
            string dir = Media.NewDir("download");
            var yt = new Youtube();
            int data = 0, ended = 0;
            yt.YouTubeData += (s, e) => data++;
            yt.YouTubeEnd += (s, e) => ended = (int)s;
            Youtube.VideoFormat = Youtube.VideoFormats.MP4;
            yt.YoutubeDownload(server.Url + "clip.mp4", dir + Path.DirectorySeparatorChar, false);
            int id = Youtube.YTDownID;
            Media.Wait(() => ended == id && Youtube.YTProgress[id] == 100d, "download end and 100%", 60);

            Assert.Equal(server.Clip, File.ReadAllBytes(Path.Combine(dir, "clip.mp4")));
            Assert.True(data > 0);
            Assert.True(Youtube.DownloadEnd[id]);
            Assert.False(Youtube.YTIsNoData[id]);
            Assert.Contains("--recode-video mp4 ", Youtube.SWCommands);
        }
    }
}
