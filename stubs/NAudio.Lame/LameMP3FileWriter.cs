// Stand-in for NAudio.Lame's LameMP3FileWriter (MP3 writer over the native LAME encoder), which no
// registry serves. The PCM written to it is kept in a temp file and, on Close, encoded to MP3 by
// NAudio's Media Foundation encoder (the MP3 encoder of Windows) into the file or stream given.
using System;
using System.IO;
using NAudio.MediaFoundation;
using NAudio.Wave;

namespace NAudio.Lame
{
    public class LameMP3FileWriter : Stream
    {
        private readonly string outFileName;
        private readonly Stream outStream;
        private readonly WaveFormat format;
        private readonly int bitRate;
        private readonly string pcmFile = Path.GetTempFileName();
        private readonly FileStream pcm;
        private bool closed;

        /// <param name="bitRate">kbit/s</param>
        public LameMP3FileWriter(string outFileName, WaveFormat format, int bitRate) : this((Stream)null, format, bitRate)
        {
            this.outFileName = outFileName;
        }

        public LameMP3FileWriter(Stream outStream, WaveFormat format, int bitRate)
        {
            this.outStream = outStream;
            // Capture formats come as Extensible: 32 bits there are float samples.
            this.format = format.Encoding == WaveFormatEncoding.IeeeFloat || (format.Encoding == WaveFormatEncoding.Extensible && format.BitsPerSample == 32)
                ? WaveFormat.CreateIeeeFloatWaveFormat(format.SampleRate, format.Channels)
                : new WaveFormat(format.SampleRate, format.BitsPerSample, format.Channels);
            this.bitRate = bitRate;
            pcm = File.Create(pcmFile);
        }

        public override bool CanRead => false;
        public override bool CanSeek => false;
        public override bool CanWrite => !closed;
        public override long Length => throw new NotSupportedException();
        public override long Position { get => throw new NotSupportedException(); set => throw new NotSupportedException(); }
        public override int Read(byte[] buffer, int offset, int count) => throw new NotSupportedException();
        public override long Seek(long offset, SeekOrigin origin) => throw new NotSupportedException();
        public override void SetLength(long value) => throw new NotSupportedException();

        public override void Flush()
        {
            lock (pcm) pcm.Flush();
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (pcm) pcm.Write(buffer, offset, count);
        }

        protected override void Dispose(bool disposing)
        {
            lock (pcm)
            {
                if (!closed)
                {
                    closed = true;
                    pcm.Position = 0;
                    // Media Foundation picks the container by the file's extension.
                    string mp3File = Path.ChangeExtension(pcmFile, ".mp3");
                    MediaFoundationApi.Startup();
                    MediaFoundationEncoder.EncodeToMp3(new RawSourceWaveStream(pcm, format).ToSampleProvider().ToWaveProvider16(), mp3File, bitRate * 1000);
                    pcm.Dispose();
                    File.Delete(pcmFile);
                    if (outFileName != null)
                        File.Copy(mp3File, outFileName, true);
                    else
                        using (var mp3 = File.OpenRead(mp3File))
                            mp3.CopyTo(outStream);
                    File.Delete(mp3File);
                }
            }
            base.Dispose(disposing);
        }
    }
}
