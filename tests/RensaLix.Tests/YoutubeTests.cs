/*
 * Tests the yt-dlp wrapper against a local HTTP server, so no outside site is needed. ClipServer
 * is a class fixture shared by these tests. It makes a 3-second clip and serves it, plus an Open
 * Graph page, on a free loopback port from a background thread. Each test starts a Youtube call
 * and polls with Media.Wait for an event or for static per-job tables keyed by the id the library
 * sets. The failure cases use a 404 path and a TLS port whose certificate is self-signed.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Security;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading;
using PelmeLix;
using Xunit;

namespace RensaLix.Tests
{
    /// <summary>Serves one clip at /clip.mp4 and a page that embeds it at /page.html on 127.0.0.1;
    /// anything else is 404.</summary>
    public sealed class ClipServer : IDisposable
    {
        /// <summary>
        /// Stopped by Dispose. Closing it makes the serving loop exit.
        /// </summary>
        readonly HttpListener listener = new HttpListener();
        public readonly string Url;
        public readonly byte[] Clip;

        /// <summary>
        /// The clip is made once, and its bytes are kept so the download test can compare them byte
        /// for byte.
        /// </summary>
        public ClipServer()
        {
            Clip = File.ReadAllBytes(Media.Clip(Media.NewDir("server"), "clip.mp4", 3));
            // Binding to port 0 lets the OS pick a free port; it is released at once so
            // HttpListener can take it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            Url = "http://127.0.0.1:" + port + "/";
            listener.Prefixes.Add(Url);
            listener.Start();
            // A background thread does not keep the test process alive after the tests end.
            new Thread(Serve) { IsBackground = true }.Start();
        }

        void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                // GetContext throws once Dispose closes the listener, and returning there ends the
                // thread.
                try { context = listener.GetContext(); } catch (Exception) { return; }
                var response = context.Response;
                try
                {
                    if (context.Request.Url.AbsolutePath == "/clip.mp4")
                    {
                        response.ContentType = "video/mp4";
                        response.ContentLength64 = Clip.Length;
                        // A HEAD request gets the length header but no body.
                        if (context.Request.HttpMethod != "HEAD") response.OutputStream.Write(Clip, 0, Clip.Length);
                    }
                    else if (context.Request.Url.AbsolutePath == "/page.html")
                    {
                        // The og:video tag is what lets yt-dlp find the clip on this page.
                        // thumb.jpg itself gives 404, but only its URL is checked.
                        byte[] page = Encoding.UTF8.GetBytes("<html><head><meta property=\"og:title\" content=\"Page\">" +
                            "<meta property=\"og:image\" content=\"" + Url + "thumb.jpg\"><meta property=\"og:video\" content=\"" + Url + "clip.mp4\"></head></html>");
                        response.ContentType = "text/html";
                        response.OutputStream.Write(page, 0, page.Length);
                    }
                    else
                    {
                        // yt-dlp reports this as "HTTP Error 404", which the error tests look for.
                        response.StatusCode = 404;
                    }
                    response.Close();
                }
                catch (Exception) { }
            }
        }

        public void Dispose() { listener.Close(); }
    }

    /// <summary>
    /// xUnit builds a single ClipServer for the class and disposes it after all of the class's
    /// tests have run.
    /// </summary>
    public class YoutubeTests : IClassFixture<ClipServer>
    {
        readonly ClipServer server;
        public YoutubeTests(ClipServer server) { this.server = server; }

        /// <summary>VideoInfo and waits for YouTubeInfoEnd; gives the Infodata entry and the Error flag.</summary>
        (System.Collections.Generic.List<string> info, bool error) Info(string url)
        {
            // With IsThumbnail set, the thumbnail URL becomes the last entry of Infodata, as the
            // page test expects.
            Youtube.IsThumbnail = true;
            var yt = new Youtube();
            int id = 0;
            bool error = false;
            // Error is static, so it is copied when the event fires. e.Data carries the job id,
            // and id stays 0 until then.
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
            // The first two entries are the queried URL and the title, which yt-dlp takes from the
            // file name.
            Assert.Equal(new[] { server.Url + "clip.mp4", "clip" }, info.Take(2));
        }

        [Fact]
        public void VideoInfo_OfAMissingVideo_ReportsTheError()
        {
            var (info, error) = Info(server.Url + "nothere.mp4");
            Assert.True(error);
            // On failure, the last entry holds the error text.
            Assert.Contains("HTTP Error 404", info.Last());
        }

        [Fact]
        public void VideoInfo_AfterAWarning_ReadsTheLinesThatFollow()
        {
            // A page: one warning (generic extractor), then the title and the thumbnail.
            var (info, error) = Info(server.Url + "page.html");
            Assert.False(error);
            Assert.Equal("Page", info[1]);
            Assert.Equal(server.Url + "thumb.jpg", info.Last());

            // A link without its scheme: a warning, then the title alone, or the error alone.
            string bare = server.Url.Substring("http://".Length);
            (info, error) = Info(bare + "clip.mp4");
            // The link without a scheme gets a warning first, and the title is still found after
            // it.
            Assert.False(error);
            Assert.Equal("clip", info[1]);
            (info, error) = Info(bare + "nothere.mp4");
            Assert.True(error);
            Assert.Contains("HTTP Error 404", info.Last());
        }

        [Fact]
        public void YoutubeVideoResInfo_ListsTheFormats()
        {
            var yt = new Youtube();
            int ended = 0;
            yt.VideoResData += (s, e) => ended++;
            // A second query on the same instance lists its own formats, once.
            for (int query = 1; query <= 2; query++)
            {
                // AvailableFormats is static and would keep rows from an earlier query, so it is
                // cleared before each one.
                Youtube.AvailableFormats.Clear();
                yt.YoutubeVideoResInfo(server.Url + "clip.mp4");
                // Waiting for ended == query also shows that each query raised exactly one
                // VideoResData.
                Media.Wait(() => ended == query, "VideoResData", 60);
            }
            // Exactly one row starts with mp4 and holds the direct http URL, which means the
            // second query did not add its rows twice.
            Assert.Single(Youtube.AvailableFormats, row => row.StartsWith("mp4 ") && row.Contains("http"));
        }

        [Fact]
        public void YoutubeDownload_FetchesTheFile_AndReportsProgress()
        {
            string dir = Media.NewDir("download");
            var yt = new Youtube();
            int data = 0, ended = 0;
            yt.YouTubeData += (s, e) => data++;
            yt.YouTubeEnd += (s, e) => ended = (int)s;
            // MP4 adds "--recode-video mp4 " to the command line, which is checked in SWCommands.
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

        /// <summary>YoutubeDownload of url; gives the status text once the run has ended.</summary>
        static string FailedDownload(string url)
        {
            var yt = new Youtube();
            yt.YoutubeDownload(url, Media.NewDir("failed") + Path.DirectorySeparatorChar, false);
            int id = Youtube.YTDownID;
            Media.Wait(() => Youtube.DownloadEnd[id], "download end", 60);
            // Gives the library a moment after DownloadEnd is set before the status text is read.
            Thread.Sleep(200);
            return Youtube.YoutubeConvertMSG[id];
        }

        /// <summary>An HTTPS port on 127.0.0.1 with a self-signed certificate; it only shakes hands once.</summary>
        static int UntrustedHttpsPort()
        {
            string dir = Media.NewDir("tls"), key = Path.Combine(dir, "key.pem"), crt = Path.Combine(dir, "crt.pem"), pfx = Path.Combine(dir, "cert.pfx");
            // -nodes leaves the key unencrypted, and the one-day certificate names the loopback
            // address.
            Media.Run("/usr/bin/openssl", "req -x509 -newkey rsa:2048 -nodes -days 1 -subj /CN=127.0.0.1 -keyout " + key + " -out " + crt);
            // Exports with an empty password and PBE-SHA1-3DES with a SHA-1 MAC, and the empty
            // password matches the one passed to X509Certificate2.
            Media.Run("/usr/bin/openssl", "pkcs12 -export -passout pass: -keypbe PBE-SHA1-3DES -certpbe PBE-SHA1-3DES -macalg sha1 -inkey " + key + " -in " + crt + " -out " + pfx);
            var cert = new X509Certificate2(pfx, "");
            var tls = new TcpListener(IPAddress.Loopback, 0);
            tls.Start();
            new Thread(() =>
            {
                // Accepts a single client and attempts one handshake. Errors are swallowed, since
                // the client is expected to reject the certificate.
                try { using (var client = tls.AcceptTcpClient()) new SslStream(client.GetStream()).AuthenticateAsServer(cert); }
                catch (Exception) { }
                tls.Stop();
            }) { IsBackground = true }.Start();
            // The port is read after Start, when the OS has assigned it.
            return ((IPEndPoint)tls.LocalEndpoint).Port;
        }

        [Fact]
        public void YoutubeDownload_Failures_AreShownAsErrors()
        {
            // A missing file ends with this status text.
            Assert.Equal("Hiba!", FailedDownload(server.Url + "nothere.mp4"));

            // CertError is static and keeps its value between runs, so it is cleared first. That
            // way the assert below shows this run set it.
            Youtube.CertError = false;
            Assert.Equal("Hiba!", FailedDownload("https://127.0.0.1:" + UntrustedHttpsPort() + "/clip.mp4"));
            Assert.True(Youtube.CertError);
        }
    }
}
