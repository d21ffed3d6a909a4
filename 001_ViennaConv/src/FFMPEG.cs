/*
 * Runs ffmpeg and ffprobe for conversions, joins, audio and screen recordings and a hardware
 * encoder probe, and publishes progress in static dictionaries keyed by the ffmpeg process id.
 * StartConverting calls SwitchAdd to turn the static settings into one Commands string, takes the
 * duration from the given length or from ffprobe, starts ffmpeg with redirected output and
 * registers the new id. The output handlers append each line to FFMpegDict and FFInfo parses the
 * newest one into progress figures. The Exited handler marks the job finished and raises
 * ConvertingEnd. Settings and progress are shared by all instances, while the option fragments and
 * the ffprobe output list belong to each instance.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;

namespace ViennaConv
{
    public class FFMPEG
    {
        /// <summary>
        /// Filled by AudioRecDevices. Being static, the array is shared by every FFMPEG instance
        /// and is replaced as a whole on each call.
        /// </summary>
        public static string[] RecDevices;
        /// <summary>
        /// AudioRecID and VideoRecID are read by AudioRecStop, VideoRecStop and VideoRecPause,
        /// which therefore reach only the recorder started last. ConvertID is overwritten by each
        /// StartConverting and MediaJoin call.
        /// </summary>
        public static int AudioRecID;
        public static int ConvertID;
        public static int VideoRecID;
        /// <summary>
        /// MediaJoin reads this list and VideoJoin_Exited clears it. It has no initializer here, so
        /// a caller must assign it before MediaJoin runs.
        /// </summary>
        public static List<string> MediaJoinList;

        /// <summary>
        /// ErrorEvent, ConvertingEnd and ConvertingData pass the process id, boxed as an int, as
        /// the sender, so subscribers cast the sender to int to find the job. The other events pass
        /// this instance.
        /// </summary>
        public event EventHandler ErrorEvent;
        public event EventHandler ConvertingEnd;
        public event EventHandler ConvertingError;
        public event EventHandler ConvertingData;
        public event EventHandler AudioRecEnd;
        public event EventHandler AudioRecStopp;
        public event EventHandler VideoRecEnd;
        public event EventHandler VideoRecStopp;
        public event EventHandler HWCheckEnd;

        /// <summary>
        /// recDevices is read by Count and an indexer. Its entries are copied into a new array of
        /// the same length, so an empty collection gives an empty RecDevices array rather than
        /// null.
        /// </summary>
        public void AudioRecDevices()
        {
            recDevices devices = new recDevices();
            RecDevices = new string[devices.Count];
            for (int index = 0; index < devices.Count; index++)
            {
                RecDevices[index] = devices[index];
            }
        }

        /// <summary>
        /// temp comes from Path.GetTempPath, which ends with a separator, so this path holds a
        /// doubled backslash that Windows accepts. FFInfo and RecInfo parse no progress while the
        /// folder is missing, which is why conversions and recordings call this before they start.
        /// </summary>
        private static void TempFolderCreate()
        {
            if (!Directory.Exists(temp + "\\rensalix"))
            {
                Directory.CreateDirectory(temp + "\\rensalix");
            }
        }

        /// <summary>
        /// Drops one job's entries from the progress, timing and error dictionaries. FFConverting,
        /// EncodeFinished, FFProgressKnow, FFMpegDict, FFMpegCommands and FFMpegOutFilename keep
        /// theirs. Remove on a missing key simply returns false, so calling this twice for the same
        /// id does no harm.
        /// </summary>
        private void DeleteIDInfo(int ID)
        {
            FFProgress.Remove(ID);
            FFProgressMax.Remove(ID);
            FFConvertLength.Remove(ID);
            FFActualPosition.Remove(ID);
            FFPercent.Remove(ID);
            FFBitrate.Remove(ID);
            FFFilesize.Remove(ID);
            FFCalcSize.Remove(ID);
            FFRemain.Remove(ID);
            FFElapsedTime.Remove(ID);
            FFconvertInfo.Remove(ID);
            ErrorCode.Remove(ID);
            elapsedTime.Remove(ID);
            RemainingTimers.Remove(ID);
        }

        /// <summary>
        /// Empties the same dictionaries for all jobs at once. Call it only when no job is running:
        /// FFInfo indexes elapsedTime and RemainingTimers by id and expects those entries to exist
        /// while output is still arriving.
        /// </summary>
        public static void ClearInformations()
        {
            FFProgress.Clear();
            FFProgressMax.Clear();
            FFConvertLength.Clear();
            FFActualPosition.Clear();
            FFPercent.Clear();
            FFBitrate.Clear();
            FFFilesize.Clear();
            FFCalcSize.Clear();
            FFRemain.Clear();
            FFElapsedTime.Clear();
            FFconvertInfo.Clear();
            ErrorCode.Clear();
            elapsedTime.Clear();
            RemainingTimers.Clear();
        }

        /// <summary>
        /// Tests the encoders in HWAccList one after another. Each test is a short ffmpeg run
        /// awaited with WaitForExit, so the call blocks until every test has finished. An exception
        /// while starting one test is swallowed and the loop goes on to the next. HWCheckEnd is
        /// raised once after the loop, and by then the HW flags set in HWAccCheck hold the results.
        /// </summary>
        public void GPU_HWAcc()
        {
            for (int index = 0; index < HWAccList.Count(); index++)
            {
                try
                {
                    string encoder = HWAccList[index];
                    Process process = new Process();
                    process.StartInfo.FileName = ffmpegPath;
                    process.StartInfo.WorkingDirectory = Path.GetDirectoryName(ffmpegPath);
                    // One second of the lavfi nullsrc test source is encoded with the tested
                    // encoder and written to the null muxer, so nothing reaches disk. A "frame="
                    // progress line therefore appears only if the encoder actually opened.
                    process.StartInfo.Arguments = "-hide_banner -f lavfi -t 1 -i nullsrc -c:v " + encoder + " -gpu list -f null -";
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    process.StartInfo.UseShellExecute = false;
                    process.EnableRaisingEvents = true;
                    process.StartInfo.RedirectStandardOutput = true;
                    process.StartInfo.RedirectStandardError = true;
                    // encoder is declared inside the loop, so each closure checks lines against
                    // its own encoder name and not against the name of a later iteration.
                    process.OutputDataReceived += (sender, args) =>
                    {
                        if (args.Data != null)
                            HWAccCheck(encoder, args.Data);
                    };
                    process.ErrorDataReceived += (sender, args) =>
                    {
                        if (args.Data != null)
                            HWAccCheck(encoder, args.Data);
                    };
                    process.Start();
                    process.BeginOutputReadLine();
                    process.BeginErrorReadLine();
                    // WaitForExit without a timeout also waits for the redirected streams to reach
                    // end of file. All HWAccCheck calls for this encoder therefore finish before
                    // the next test starts and before HWCheckEnd is raised.
                    process.WaitForExit();
                }
                catch (Exception)
                {
                }
            }
            HWCheckEnding();
        }

        /// <summary>
        /// Sets the static flag that matches the encoder name from one output line, so the last
        /// matching line decides the result. Example: "frame=" followed later by "Conversion
        /// failed!" leaves the flag false. If neither text appears, the flag keeps whatever value
        /// it had before the test, whether from an earlier probe or from a setting. An empty
        /// encoder name changes nothing.
        /// </summary>
        private void HWAccCheck(string sendHWArgs, string strMessage)
        {
            if (sendHWArgs != "")
            {
                if (sendHWArgs == "h264_amf" && strMessage.Contains("frame="))
                {
                    HWAMDvce = true;
                }
                if (sendHWArgs == "h264_amf" && strMessage.Contains("Conversion failed!"))
                {
                    HWAMDvce = false;
                }
                if (sendHWArgs == "hevc_amf" && strMessage.Contains("frame="))
                {
                    HWAMDvceHEVC = true;
                }
                if (sendHWArgs == "hevc_amf" && strMessage.Contains("Conversion failed!"))
                {
                    HWAMDvceHEVC = false;
                }
                if (sendHWArgs == "h264_nvenc" && strMessage.Contains("frame="))
                {
                    HWNvenc = true;
                }
                if (sendHWArgs == "h264_nvenc" && strMessage.Contains("Conversion failed!"))
                {
                    HWNvenc = false;
                }
                if (sendHWArgs == "hevc_nvenc" && strMessage.Contains("frame="))
                {
                    HWNvencHEVC = true;
                }
                if (sendHWArgs == "hevc_nvenc" && strMessage.Contains("Conversion failed!"))
                {
                    HWNvencHEVC = false;
                }
                if (sendHWArgs == "h264_qsv" && strMessage.Contains("frame="))
                {
                    HWIntelQSync = true;
                }
                if (sendHWArgs == "h264_qsv" && strMessage.Contains("Conversion failed!"))
                {
                    HWIntelQSync = false;
                }
                if (sendHWArgs == "hevc_qsv" && strMessage.Contains("frame="))
                {
                    HWIntelQSyncHEVC = true;
                }
                if (sendHWArgs == "hevc_qsv" && strMessage.Contains("Conversion failed!"))
                {
                    HWIntelQSyncHEVC = false;
                }
            }
        }

        private void gpuhw_DataReceived(object sender, DataReceivedEventArgs e)
        {
        }

        private void HWAccProcess_Exited(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Called at the end of SwitchAdd, after the fragments were reset there. The += appends
        /// below therefore start from empty strings for each job.
        /// </summary>
        private void HWAcc()
        {
            if (HWOpenCLX264)
            {
                openclx264 = "-x264opts opencl ";
            }
            if (HWOpenCLX265)
            {
                openclx265 = "-x265opts opencl ";
            }
            // These options apply only when HWInterlacedDV is set. Scan method 1 keeps interlaced
            // encoding with the ildct and ilme flags, and scan method 2 drops those flags and
            // deinterlaces with yadif instead.
            if (HWInterlacedDV)
            {
                if (InterlacedScanMethod == 1)
                {
                    Flagsx264 = "-flags +ildct+ilme ";
                }
                if (InterlacedScanMethod == 2)
                {
                    Flagsx264 = "";
                    yadif1 = "-vf yadif=0 ";
                }
                // With the AMD VCE encoder available, interlaced input is always deinterlaced with
                // yadif and the interlace flags are dropped, whatever the scan method is.
                if (HWAMDvce)
                {
                    Flagsx264 = "";
                    yadif1 = "-vf yadif=0 ";
                }
                // -top sets field order for the output: order 1 writes "-top 0" (bottom field
                // first) and order 2 writes "-top 1" (top field first). Order 0 adds nothing.
                if (InterlacedScanOrder == 1)
                {
                    interlace += "-top 0 ";
                }
                if (InterlacedScanOrder == 2)
                {
                    interlace += "-top 1 ";
                }
            }
            // The encoder checks run in this order and later ones overwrite VCodec1. For libx264
            // the AMD choice wins over NVENC and CUDA. For hevc, AMD wins over Quick Sync, which
            // wins over NVENC. No branch changes the codec when VCodec is anything else.
            if (HWAccels)
            {
                // SwitchAdd built Threads1 from Threads before calling this method. Setting the
                // shared Threads to "1" here therefore reaches the -threads option only on jobs
                // built later.
                if (HWDxVa2)
                {
                    hwacc += "-hwaccel dxva2 ";
                    Threads = "1";
                }
                // CUDA adds hardware decoding on the input side as well as the NVENC H.264
                // encoder. hwacc is placed before -i in StartConverting, so it acts as an input
                // option.
                if (HWCuda)
                {
                    if (VCodec == "libx264")
                    {
                        hwacc += "-hwaccel cuda ";
                        VCodec1 = "-c:v h264_nvenc ";
                    }
                }
                // NVENC H.264 replaces the video codec only when libx264 was requested.
                if (HWNvenc)
                {
                    if (VCodec == "libx264")
                    {
                        VCodec1 = "-c:v h264_nvenc ";
                    }
                }
                if (HWNvencHEVC)
                {
                    if (VCodec == "hevc")
                    {
                        VCodec1 = "-c:v hevc_nvenc ";
                    }
                }
                if (HWIntelQSyncHEVC)
                {
                    if (VCodec == "hevc")
                    {
                        VCodec1 = "-c:v hevc_qsv ";
                    }
                }
                if (HWAMDvce)
                {
                    if (VCodec == "libx264")
                    {
                        VCodec1 = "-c:v h264_amf ";
                    }
                }
                if (HWAMDvceHEVC)
                {
                    if (VCodec == "hevc")
                    {
                        VCodec1 = "-c:v hevc_amf ";
                    }
                }
            }
        }

        /// <summary>
        /// Builds a cover fragment that takes the image as a second input, maps the first stream of
        /// each input, writes ID3v2.3 tags and copies the streams. SwitchAdd builds the same
        /// fragment without "-c copy".
        /// </summary>
        private void IDv3()
        {
            if (cover != "" && cover != null)
            {
                cover1 = "-i " + quote + cover + quote + " -map 0:0 -map 1:0 -id3v2_version 3 -c copy ";
            }
        }

        /// <summary>
        /// Turns the static settings into instance fragments, each either empty or one option
        /// ending in a space, so they can be concatenated. The order of the steps matters. The
        /// disable and copy switches clear fragments built above them, HWAcc then adds the hardware
        /// options, the video filters are merged, and only then is Commands assembled.
        /// </summary>
        private void SwitchAdd()
        {
            // The fragments are built anew for each job, so nothing of an earlier job on this
            // instance (its subtitles, cover, effects, resolution, ...) stays in the command.
            VCodec1 = Resolution1 = vidminrate1 = vidmaxrate1 = VBitrate1 = ACodec1 = ABitrate1 = Asample1 = AChannels1 =
                Avol1 = atempo1 = composer1 = title1 = author1 = comment1 = album1 = tuning1 = Flagsx264 = Threads1 =
                x264Profile1 = x264ProfileLevel1 = x264crf1 = presets1 = fps1 = subtitle1 = cover1 = idv31 = aDelay1 =
                vDelay1 = vidRotate1 = EffectFadeIn1 = EffectFadeOut1 = EffectFadeAudio1 = EffectBW1 = EffectSepia1 =
                Brightness1 = AudioPath1 = yadif1 = interlace = hwacc = openclx264 = openclx265 = "";
            if (VCodec != "") VCodec1 = "-vcodec " + VCodec + " ";
            if (Resolution != "" && Resolution != "original" && Resolution != null) Resolution1 = "-s " + Resolution + " ";
            if (vidminrate != "") vidminrate1 = "-minrate " + vidminrate + " ";
            if (vidmaxrate != "") vidmaxrate1 = "-maxrate " + vidmaxrate + " ";
            if (VBitrate != "") VBitrate1 = "-b:v " + VBitrate + " ";
            if (ACodec != "") ACodec1 = "-acodec " + ACodec + " ";
            if (ABitrate != "")
            {
                // A value made only of digits is read as an audio quality level from the table.
                // Example: "2" becomes "-q:a 2 -b:a 190k ".
                if (Regex.IsMatch(ABitrate, "^\\d+$"))
                {
                    string qualityBitrate = null;
                    switch (ABitrate)
                    {
                        case "0": qualityBitrate = "245k"; break;
                        case "1": qualityBitrate = "225k"; break;
                        case "2": qualityBitrate = "190k"; break;
                        case "3": qualityBitrate = "175k"; break;
                        case "4": qualityBitrate = "165k"; break;
                        case "5": qualityBitrate = "130k"; break;
                        case "6": qualityBitrate = "115k"; break;
                        case "7": qualityBitrate = "100k"; break;
                        case "8": qualityBitrate = "85k"; break;
                        case "9": qualityBitrate = "65k"; break;
                    }
                    // A digit string outside 0 to 9, such as "128", has no table entry and leaves
                    // ABitrate1 empty, so no audio bitrate option is passed.
                    if (qualityBitrate != null)
                        ABitrate1 = "-q:a " + ABitrate + " -b:a " + qualityBitrate + " ";
                }
                else
                {
                    // Any other text is passed on as a bitrate, so "128k" becomes "-b:a 128k ".
                    ABitrate1 = "-b:a " + ABitrate + " ";
                }
            }
            if (Asample != "") Asample1 = "-ar " + Asample + " ";
            if (AChannels != "") AChannels1 = "-ac " + AChannels + " ";
            if (Avol != "") Avol1 = "-vol " + Avol + " ";
            // The atempo value goes inside double quotes as a single audio filter expression.
            // Example: "1.5" gives -filter:a "atempo=1.5".
            if (atempo != "") atempo1 = "-filter:a \"atempo=" + atempo + "\" ";
            // Metadata values are wrapped in double quotes, so values with spaces stay one
            // argument on the ffmpeg command line.
            if (composer != "") composer1 = "-metadata composer=\"" + composer + "\" ";
            if (title != "") title1 = "-metadata title=\"" + title + "\" ";
            if (author != "") author1 = "-metadata author=\"" + author + "\" ";
            if (comment != "") comment1 = "-metadata comment=\"" + comment + "\" ";
            if (album != "") album1 = "-metadata album=\"" + album + "\" ";
            if (tuning != "") tuning1 = "-tune " + tuning + " ";
            if (Flagsx264B) Flagsx264 = "-flags +ildct+ilme ";
            if (Threads != "") Threads1 = "-threads " + Threads + " ";
            if (x264Profile != "") x264Profile1 = "-profile:v " + x264Profile + " ";
            if (x264ProfileLevel != "") x264ProfileLevel1 = "-level " + x264ProfileLevel + " ";
            if (x264crf != "") x264crf1 = "-crf " + x264crf + " ";
            if (presets != "") presets1 = "-preset " + presets + " ";
            // "original" means keep the source frame rate, so no -r is passed. The Resolution
            // check above treats the same word the same way for frame size.
            if (fps != "" && fps != "original") fps1 = "-r " + fps + " ";
            // Empty, null, or "0x0" with or without a trailing space means no forced aspect ratio.
            // videoaspect1, disable_sub and disableVid are not in the reset list above, so the
            // branches here set them explicitly for each job.
            if (videoaspect != "" && videoaspect != "0x0" && videoaspect != null && videoaspect != "0x0 ")
            {
                videoaspect1 = "-aspect " + videoaspect + " ";
            }
            else
            {
                videoaspect1 = "";
            }
            // -sn leaves subtitle streams out of the output. A subtitle file to burn in, handled
            // below, clears it again.
            if (SubDisable)
            {
                disable_sub = "-sn ";
            }
            else
            {
                disable_sub = "";
            }
            if (subtitle != "" && subtitle != null)
            {
                // The drive colon must be escaped for the subtitles filter, because ':' separates
                // filter options. Example: "C:\videos\subs\a.srt" gives root "C", then "C\:", plus
                // the directory minus its first two characters, "\videos\subs", so the filter
                // reads subtitles='C\:\videos\subs\a.srt'. This assumes a path that starts with a
                // drive letter.
                string subtitleDirectory = Path.GetPathRoot(subtitle).TrimEnd('\\', ':') + "\\:" + Path.GetDirectoryName(subtitle).Substring(2);
                subtitle1 = "-vf \"subtitles='" + subtitleDirectory + "\\" + Path.GetFileName(subtitle) + "'\" ";
                disable_sub = "";
            }
            // The cover image becomes a second input. "-map 0:0 -map 1:0" keeps the first stream
            // of the source and the image, and ID3v2.3 is the tag version that carries the
            // picture.
            if (cover != "" && cover != null)
            {
                disableVid = "";
                cover1 = "-i " + quote + cover + quote + " -map 0:0 -map 1:0 -id3v2_version 3 ";
            }
            else if (idv3)
            {
                // Without a cover, idv3 writes an ID3v2.3 tag and also an ID3v1 tag.
                idv31 = "-id3v2_version 3 -write_id3v1 1 ";
            }
            // These are the same aDelay and vDelay values that the Exited handler later passes to
            // Delay for the -itsoffset remux.
            if (aDelay != "" && aDelay != null) aDelay1 = "-async " + aDelay + " ";
            if (vDelay != "" && vDelay != null) vDelay1 = "-vsync " + vDelay + " ";
            // transpose=1 turns the picture 90 degrees clockwise and transpose=2 turns it 90
            // degrees counter-clockwise. Value "3" applies transpose=2 twice for a 180 degree
            // turn, and "0" or any other value adds no rotation.
            if (vidRotate == "1" || vidRotate == "2")
            {
                vidRotate1 = "-vf \"transpose=" + vidRotate + "\" ";
            }
            if (vidRotate == "3")
            {
                vidRotate1 = "-vf \"transpose=2,transpose=2\" ";
            }
            if (vidRotate == "0")
            {
                vidRotate1 = "";
            }
            // The text after "in:" or "out:" is passed unchanged, so it must already be in the
            // fade filter's option syntax. With EffectFadeAudio the same text is given to afade,
            // so picture and sound fade together.
            if (EffectFadeIn != "" && EffectFadeIn != null)
            {
                EffectFadeIn1 = "-vf fade=t=in:" + EffectFadeIn + " ";
                if (EffectFadeAudio)
                {
                    EffectFadeAudio1 = "-af afade=t=in:" + EffectFadeIn + " ";
                }
            }
            if (EffectFadeOut != "" && EffectFadeOut != null)
            {
                EffectFadeOut1 = "-vf fade=t=out:" + EffectFadeOut + " ";
                if (EffectFadeAudio)
                {
                    EffectFadeAudio1 = "-af afade=t=out:" + EffectFadeOut + " ";
                }
                // When both fades are set they are joined into one -vf chain held in
                // EffectFadeOut1, and EffectFadeIn1 is emptied. Example: in "st=0:d=2" and out
                // "st=10:d=2" give "-vf fade=t=in:st=0:d=2,fade=t=out:st=10:d=2 ".
                if (EffectFadeIn != "")
                {
                    EffectFadeOut1 = "-vf fade=t=in:" + EffectFadeIn + ",fade=t=out:" + EffectFadeOut + " ";
                    EffectFadeIn1 = "";
                    if (EffectFadeAudio)
                    {
                        EffectFadeAudio1 = "-af afade=t=in:" + EffectFadeIn + ",afade=t=out:" + EffectFadeOut + " ";
                    }
                }
            }
            // EffectBW is filter text appended to any fade chain. With both fades set, the second
            // branch rebuilds EffectBW1 from the combined fade-out chain, so it ends as "-vf
            // fade=t=in:…,fade=t=out:…,<EffectBW> " and both fade fragments are empty.
            if (EffectBW != "" && EffectBW != null)
            {
                EffectBW1 = "-vf " + EffectBW + " ";
                if (EffectFadeIn != "")
                {
                    EffectBW1 = EffectFadeIn1.TrimEnd(' ') + "," + EffectBW + " ";
                    EffectFadeIn1 = "";
                }
                if (EffectFadeOut != "")
                {
                    EffectBW1 = EffectFadeOut1.TrimEnd(' ') + "," + EffectBW + " ";
                    EffectFadeOut1 = "";
                }
            }
            // EffectSepia is copied in as a complete option string, with no -vf prefix added. It
            // is also not part of the filter merge below.
            if (EffectSepia != "" && EffectSepia != null)
            {
                EffectSepia1 = EffectSepia + " ";
            }
            // double.ToString uses the current culture, so a decimal comma such as "0,1" is turned
            // into "0.1", which ffmpeg's option parser expects.
            string brightness = Brightness.ToString().Replace(",", ".");
            string contrast = Contrast.ToString().Replace(",", ".");
            string saturation = Saturation.ToString().Replace(",", ".");
            // The eq filter is added only when a value differs from its neutral default:
            // brightness 0, contrast 1, saturation 1. Example: brightness 0.1 with the others
            // neutral gives "eq=brightness=0.1:contrast=1:saturation=1".
            if (Brightness != 0d || Contrast != 0d || Saturation != 0d)
            {
                if (Brightness != 0d || Contrast != 1d || Saturation != 1d)
                {
                    string equalizer = "eq=brightness=" + brightness + ":contrast=" + contrast + ":saturation=" + saturation + " ";
                    Brightness1 = "-vf " + equalizer;
                    // The eq filter joins an existing chain in this order of preference: after the
                    // black-and-white chain, else after the fade-out chain, else after the fade-in
                    // chain. Otherwise it stays as its own -vf fragment.
                    if (EffectBW != "")
                    {
                        EffectBW1 = EffectBW1.TrimEnd(' ') + "," + equalizer;
                        Brightness1 = "";
                    }
                    else if (EffectFadeOut != "")
                    {
                        EffectFadeOut1 = EffectFadeOut1.TrimEnd(' ') + "," + equalizer;
                        Brightness1 = "";
                    }
                    else if (EffectFadeIn != "")
                    {
                        EffectFadeIn1 = EffectFadeIn1.TrimEnd(' ') + "," + equalizer;
                        Brightness1 = "";
                    }
                }
            }
            // Audio-only output empties every video fragment built above. With idv3 set, -vn is
            // left out so that a picture stream can still be written with the tags.
            if (disable_video)
            {
                if (!idv3)
                {
                    disableVid = "-vn ";
                }
                VCodec1 = "";
                VBitrate1 = "";
                videoaspect1 = "";
                Resolution1 = "";
                yadif1 = "";
                fps1 = "";
                vidRotate1 = "";
            }
            else
            {
                disableVid = "";
            }
            // -an drops audio, and the audio codec, channel, bitrate and sample-rate fragments are
            // emptied so that no audio option remains.
            if (disable_audio)
            {
                disableAud = "-an ";
                ACodec1 = "";
                AChannels1 = "";
                ABitrate1 = "";
                Asample1 = "";
            }
            else
            {
                disableAud = "";
            }
            // Stream copy replaces the encoder choice. "-c:v copy" and "-c:a copy" go into the
            // command in place of -vcodec and -acodec.
            if (copyvideocodecs)
            {
                copyVid = "-c:v copy ";
                VCodec1 = "";
            }
            else
            {
                copyVid = "";
            }
            if (copyaudiocodecs)
            {
                copyAud = "-c:a copy ";
                ACodec1 = "";
            }
            else
            {
                copyAud = "";
            }
            // The extra audio file becomes a second input. The maps keep the first video stream of
            // the source and the first audio stream of that file, replacing the source audio.
            if (AudioPath != "" && AudioPath != null)
            {
                AudioPath1 = "-i " + quote + AudioPath + quote + " -map 0:v:0 -map 1:a:0 ";
            }
            // HWAcc runs after the reset and before the filter merge. Its yadif1 therefore takes
            // part in the merged -vf chain, and its hwacc is read later by StartConverting.
            HWAcc();
            // With several -vf options ffmpeg keeps only the last one, so the deinterlacing, the
            // rotation, the effects and the subtitles are joined into a single chain.
            string[] videoFilters = new[] { yadif1, vidRotate1, EffectFadeIn1, EffectFadeOut1, EffectBW1, Brightness1, subtitle1 }.Where(f => f != "").ToArray();
            if (videoFilters.Length > 1)
            {
                // Each fragment starts with "-vf " (four characters), which Substring(4) drops
                // before outer spaces and double quotes are trimmed. Example: "-vf yadif=0 " and
                // "-vf \"transpose=1\" " become "-vf \"yadif=0,transpose=1\" ". A subtitle
                // fragment keeps its inner single quotes. Filters run in array order: deinterlace,
                // rotate, effects, eq, subtitles.
                vidRotate1 = "-vf \"" + string.Join(",", videoFilters.Select(f => f.Substring(4).Trim().Trim('"'))) + "\" ";
                yadif1 = EffectFadeIn1 = EffectFadeOut1 = EffectBW1 = Brightness1 = subtitle1 = "";
            }
            // Commands is placed after "-i input" by StartConverting. Everything here is therefore
            // an output option, except the -i inputs added by AudioPath1 and cover1. ErrorRepair
            // comes first, and colorspace, pass1, pass2, MetaData and the stereoscopic strings are
            // inserted exactly as the caller set them.
            Commands = ErrorRepair + AudioPath1 + aDelay1 + vDelay1 + VCodec1 + copyAud + copyVid + cover1 +
                Resolution1 + vidminrate1 + vidmaxrate1 + vidRotate1 + EffectFadeIn1 + EffectFadeOut1 +
                EffectFadeAudio1 + EffectSepia1 + EffectBW1 + Brightness1 + fps1 + colorspace + VBitrate1 +
                videoaspect1 + pass1 + pass2 + disableAud + ACodec1 + ABitrate1 + Asample1 + AChannels1 +
                Avol1 + atempo1 + disableVid + disable_sub + MetaData + composer1 + title1 + author1 +
                comment1 + album1 + idv31 + subtitle1 + x264crf1 + openclx264 + openclx265 + presets1 +
                tuning1 + Flagsx264 + Threads1 + x264Profile1 + x264ProfileLevel1 + stereoscopicInput +
                stereoscopic + yadif1 + interlace;
            // PublicCommands is static, so it shows the command most recently built by any
            // instance.
            PublicCommands = Commands;
        }

        /// <summary>
        /// Delay remuxes the finished file with an offset on one stream, using the input twice
        /// through "-itsoffset". The result is named "&lt;name&gt;_delay&lt;ext&gt;", beside the
        /// finished file.
        /// </summary>
        private void Delay(string Inputfile)
        {
            if (aDelay != "")
            {
                // The finished file is read twice, and the second read is shifted by -itsoffset.
                // With aDelay, video comes from input 0 and audio from the shifted input 1.
                // Example: "0.5" gives -i "clip.mp4" -itsoffset 0.5 -i "clip.mp4" -map 0:v -map
                // 1:a.
                aDelay1 = "-itsoffset " + aDelay + " -i \"" + Inputfile + "\" -map 0:v -map 1:a ";
            }
            if (vDelay != "")
            {
                // With vDelay the maps are swapped: the shifted input supplies the video and the
                // unshifted one the audio.
                vDelay1 = "-itsoffset " + vDelay + " -i \"" + Inputfile + "\" -map 1:v -map 0:a ";
            }
            string name = Path.ChangeExtension(Inputfile, null);
            string delayedFile = name + "_delay" + Path.GetExtension(Inputfile);
            Process process = new Process();
            process.StartInfo.FileName = ffmpegPath;
            process.StartInfo.WorkingDirectory = Path.GetDirectoryName(ffmpegPath);
            process.StartInfo.Arguments = "-i \"" + Inputfile + "\" " + aDelay1 + vDelay1 + quote + delayedFile + quote;
            process.StartInfo.CreateNoWindow = true;
            process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            process.EnableRaisingEvents = true;
            // Delay runs inside the Exited handler and waits for the remux, so ConvertingEnd is
            // raised only after the _delay file has been written.
            process.Start();
            process.WaitForExit();
        }

        /// <summary>
        /// The StartEncode overloads map missing values to empty strings. An empty length makes
        /// StartConverting probe the input with ffprobe, and empty cut points mean the whole file
        /// is converted.
        /// </summary>
        public void StartEncode(string Inputfile, string Outputfile)
        {
            StartConverting(Inputfile, Outputfile, "", "", "");
        }

        public void StartEncode(string Inputfile, string Outputfile, string Lenght)
        {
            StartConverting(Inputfile, Outputfile, Lenght, "", "");
        }

        public void StartEncode(string Inputfile, string Outputfile, string Lenght, string StartCut, string EndCut)
        {
            StartConverting(Inputfile, Outputfile, Lenght, StartCut, EndCut);
        }

        /// <summary>
        /// Builds the command, decides the progress maximum, starts ffmpeg without waiting for it
        /// and registers the job under its process id. Progress then arrives through the output
        /// handlers and completion through ffmpegProcess_Exited. Any exception in the setup lands
        /// in the catch, which raises ConvertingError.
        /// </summary>
        private void StartConverting(string Inputfile, string Outputfile, string Lenght, string StartCut, string EndCut)
        {
            TempFolderCreate();
            SwitchAdd();
            // The order matters: ffmpeg_ErrorDataReceived reads indexes 0 to 4 back as input,
            // output, length, start cut and end cut to rerun the job.
            List<string> fileData = new List<string>();
            fileData.Add(Inputfile);
            fileData.Add(Outputfile);
            fileData.Add(Lenght);
            fileData.Add(StartCut);
            fileData.Add(EndCut);
            double progressMax = 0d;
            string lengthText = "";
            string outputName = Path.GetFileName(Outputfile);
            int cutLength = 0;
            int cutStart = 0;
            int cutEnd = 0;
            int processId = 0;
            bool progressKnown = false;
            // The first pass clears this job's own copy of the quote wrapper, and later jobs keep
            // theirs.
            string quote = this.quote;
            // EnableCut is set for each job, only when both cut points are given.
            EnableCut = StartCut != "" && EndCut != "";
            try
            {
                string inputPath = Inputfile;
                string outputBaseName = Path.GetFileNameWithoutExtension(Outputfile);
                if (EnableCut)
                {
                    if (StartCut != "" && EndCut != "")
                    {
                        // Cut points are reduced to whole seconds, and days and fractions are
                        // dropped. Example: "00:01:30" to "00:02:00" gives 90 and 120 seconds, so
                        // cutLength is 30.
                        TimeSpan start = TimeSpan.Parse(StartCut);
                        int startSeconds = start.Hours * 3600 + start.Minutes * 60 + start.Seconds;
                        TimeSpan end = TimeSpan.Parse(EndCut);
                        int endSeconds = end.Hours * 3600 + end.Minutes * 60 + end.Seconds;
                        cutLength = endSeconds - startSeconds;
                    }
                    if (EndCut == "")
                    {
                        TimeSpan end = TimeSpan.Parse(EndCut);
                        cutEnd = end.Hours * 3600 + end.Minutes * 60 + end.Seconds;
                        cutLength = cutEnd - cutStart;
                    }
                    else if (StartCut == "")
                    {
                        cutLength = cutEnd;
                    }
                }
                // A given length is used instead of probing. ".\d{3}$" removes one character and
                // three digits at the end, so "01:02:03.456" becomes "01:02:03", which splits into
                // three parts: 3600 + 120 + 3 = 3723 seconds.
                if (Lenght != "N/A" && Lenght != "" && Lenght != null)
                {
                    string length = Regex.Replace(Lenght, ".\\d{3}$", "");
                    lengthText = length;
                    string[] parts = Regex.Split(length, "[\\s,:]+");
                    if (length != "N/A")
                    {
                        int hours = 0;
                        int minutes = 0;
                        int seconds = 0;
                        // Two parts are read as minutes and seconds, so "02:03" gives 123. A
                        // single part makes parts[1] throw, which ends in the catch below.
                        if (parts.Length == 3)
                        {
                            hours = int.Parse(parts[0]);
                            minutes = int.Parse(parts[1]);
                            seconds = int.Parse(parts[2]);
                        }
                        else
                        {
                            minutes = int.Parse(parts[0]);
                            seconds = int.Parse(parts[1]);
                        }
                        int totalSeconds = hours * 3600 + 60 * minutes + seconds;
                        // With an end cut, the progress maximum is the cut length, so the
                        // percentage follows the cut and not the full file.
                        if (EndCut == "")
                        {
                            progressMax = totalSeconds;
                            RT.TargetValue = totalSeconds;
                        }
                        else
                        {
                            progressMax = cutLength;
                            RT.TargetValue = cutLength;
                        }
                        progressKnown = true;
                    }
                    else
                    {
                        progressKnown = false;
                    }
                }
                else
                {
                    // ffprobe writes the "Duration:" line to stderr, so both streams feed
                    // FFmpegProcessOut through ffprobe_DataReceived. WaitForExit returns only
                    // after both streams are drained, so the list is complete before it is
                    // scanned.
                    Process probe = new Process();
                    probe.StartInfo.FileName = ffprobePath;
                    probe.StartInfo.WorkingDirectory = Path.GetDirectoryName(ffprobePath);
                    probe.StartInfo.Arguments = "-show_streams -i " + quote + inputPath + quote;
                    probe.StartInfo.CreateNoWindow = true;
                    probe.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                    probe.StartInfo.UseShellExecute = false;
                    probe.EnableRaisingEvents = true;
                    probe.StartInfo.RedirectStandardOutput = true;
                    probe.StartInfo.RedirectStandardError = true;
                    probe.OutputDataReceived += new DataReceivedEventHandler(ffprobe_DataReceived);
                    probe.ErrorDataReceived += new DataReceivedEventHandler(ffprobe_DataReceived);
                    probe.Start();
                    probe.BeginOutputReadLine();
                    probe.BeginErrorReadLine();
                    probe.WaitForExit();
                    // From a line such as "Duration: 00:01:05.12, start: …", the regex takes ":
                    // 00:01:05.12" up to the first comma. The trim then leaves "00:01:05.12".
                    foreach (string line in FFmpegProcessOut)
                    {
                        if (line != null && line.Contains("Duration:"))
                        {
                            Regex durationRegex = new Regex("\\: ([^,]*)", RegexOptions.IgnoreCase);
                            string duration = durationRegex.Match(line).ToString();
                            duration = duration.TrimStart(':', ' ');
                            // ffprobe shows hundredths of a second, so two digits are removed
                            // here, against three for a given length. "00:01:05" then gives 65
                            // seconds, while "N/A" leaves the progress unknown.
                            string length = Regex.Replace(duration, ".\\d{2}$", "");
                            lengthText = length;
                            string[] parts = Regex.Split(length, "[\\s,:]+");
                            if (length != "N/A")
                            {
                                int hours = 0;
                                int minutes = 0;
                                int seconds = 0;
                                if (parts.Length == 3)
                                {
                                    hours = int.Parse(parts[0]);
                                    minutes = int.Parse(parts[1]);
                                    seconds = int.Parse(parts[2]);
                                }
                                else
                                {
                                    minutes = int.Parse(parts[0]);
                                    seconds = int.Parse(parts[1]);
                                }
                                int totalSeconds = hours * 3600 + 60 * minutes + seconds;
                                if (EndCut == "")
                                {
                                    progressMax = totalSeconds;
                                    RT.TargetValue = totalSeconds;
                                }
                                else
                                {
                                    progressMax = cutLength;
                                    RT.TargetValue = cutLength;
                                }
                                progressKnown = true;
                            }
                            else
                            {
                                progressKnown = false;
                            }
                            break;
                        }
                    }
                    // Clearing the list keeps lines of this probe out of the next probe on this
                    // instance.
                    FFmpegProcessOut.Clear();
                }
                // -ss is placed before -i in the argument list, so it seeks the input. -t is
                // placed after -i, so it limits the length of the output.
                StartVideos = EndVideos = "";
                if (StartCut != "")
                {
                    StartVideos = "-ss " + StartCut + " ";
                }
                if (EndCut != "")
                {
                    EndVideos = "-t " + cutLength + " ";
                }
                // Outputfile has no extension, and the static Extension is added here. Example:
                // "C:\out\clip" with ".mp4".
                string outputWithExtension = Outputfile + Extension;
                string outputPath = outputWithExtension;
                // Access mode 0 makes ffmpeg refuse an existing file (-n), and 1 lets it overwrite
                // (-y). Modes 2 and 3 pick a new name instead and leave overwriteFile at whatever
                // an earlier job on this instance set.
                if (OutfileAccess == 0)
                {
                    overwriteFile = "-n ";
                }
                if (OutfileAccess == 1)
                {
                    overwriteFile = "-y ";
                }
                // The counter keeps going until a free name is found. Example: with clip.mp4 and
                // clip(1).mp4 present, the output becomes clip(2).mp4 in the same folder.
                if (OutfileAccess == 2)
                {
                    int counter = 1;
                    while (File.Exists(outputPath))
                    {
                        string numberedName = string.Format("{0}({1})", outputBaseName, counter++);
                        outputPath = Path.Combine(Path.GetDirectoryName(outputWithExtension), numberedName + Extension);
                    }
                }
                // The timestamp uses "hh", a 12-hour clock with no AM or PM marker, so runs twelve
                // hours apart produce the same suffix.
                if (OutfileAccess == 3)
                {
                    string timestamp = DateTime.Now.ToString("yyyy-MM-dd_hh-mm-ss");
                    outputPath = Path.Combine(Path.GetDirectoryName(outputWithExtension), outputBaseName + "_" + timestamp + Extension);
                }
                // On the first pass, no output path is appended and this job's quote wrapper is
                // cleared. The output target then has to come from the pass or custom arguments.
                if (pass == 1)
                {
                    outputPath = "";
                    quote = "";
                }
                Process process = new Process();
                process.StartInfo.FileName = ffmpegPath;
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(ffmpegPath);
                // Example with a cut and mode 1: -ss 00:01:30 -i "in.mp4" -y -t 30 followed by
                // Commands, then CommandFFMpeg and the quoted output path. hwacc comes first so
                // that it applies to the input.
                process.StartInfo.Arguments = hwacc + StartVideos + "-i \"" + inputPath + "\" " + overwriteFile + EndVideos + Commands + CommandFFMpeg + quote + outputPath + quote;
                if (HideCMD)
                {
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }
                process.StartInfo.UseShellExecute = false;
                process.EnableRaisingEvents = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.OutputDataReceived += new DataReceivedEventHandler(ffmpeg_DataReceived);
                process.ErrorDataReceived += new DataReceivedEventHandler(ffmpeg_ErrorDataReceived);
                // With Debug set, the full argument line is appended to ViennaOutCMD.txt in the
                // Documents folder. The output handlers append every line ffmpeg prints to the
                // same file.
                if (Debug)
                {
                    try
                    {
                        StreamWriter writer = new StreamWriter(docs + "\\ViennaOutCMD.txt", true);
                        writer.WriteLine(process.StartInfo.Arguments);
                        writer.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
                // Exited is raised only because EnableRaisingEvents is true. It calls
                // ffmpegProcess_Exited, which runs Delay if needed and raises ConvertingEnd.
                process.Exited += new EventHandler(ffmpegProcess_Exited);
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // Process ids key every dictionary below. Dictionary.Add throws if an id is
                // already present, for example when the system reuses the id of an earlier job,
                // and that throw ends in the catch.
                ConvertID = process.Id;
                EncodeFileData.Add(ConvertID, fileData);
                ErrorCode.Add(ConvertID, null);
                // When this start is a rerun after a matched error, ErrorID links the failed
                // process id to this new id, and LasterrorID is reset so that later starts do not
                // link again.
                if (LasterrorID > 0)
                {
                    ErrorID[LasterrorID] = ConvertID;
                    LasterrorID = 0;
                }
                // FFMpegDict starts with one entry holding a fixed label, the process id and the
                // output file name. The handlers append the ffmpeg lines after it.
                FFMpegDict.Add(process.Id, new List<string>() { "Elinditva: " + process.Id.ToString() + " Fájlnév: " + outputName });
                FFConvertLength[process.Id] = lengthText;
                FFProgressMax[process.Id] = progressMax;
                // This stores the path after numbering or timestamping, which Delay later reads.
                // For a first pass it is empty.
                FFMpegOutFilename[process.Id] = outputPath;
                FFProgressKnow[process.Id] = progressKnown;
                FFConverting[process.Id] = true;
                EncodeFinished[process.Id] = false;
                // Every job stores the same static RT in RemainingTimers. All running jobs
                // therefore share one RemainingTimer, whose TargetValue was last set from this
                // job's duration.
                RT.Start();
                processId = process.Id;
                elapsedTime.Add(processId, Stopwatch.StartNew());
                RemainingTimers.Add(processId, RT);
                FFMpegCommands.Add(processId, process.StartInfo.Arguments + Environment.NewLine);
            }
            catch
            {
                // If the failure came before the process started, processId is still 0, so the
                // flags below are written under key 0. ConvertingError passes this instance as
                // sender, not an id.
                ConvertingErrors();
                FFConverting[processId] = false;
                EncodeFinished[processId] = true;
                if (elapsedTime.ContainsKey(processId))
                    elapsedTime[processId].Stop();
            }
        }

        /// <summary>
        /// Probes one file for its duration without converting it. It sets InfoLength to the
        /// "hh:mm:ss" text and InfoKnow to true when a duration was parsed. InfoKnow stays false
        /// when ffprobe prints no Duration line or prints "N/A".
        /// </summary>
        public void ffprobeInfo(string filePath)
        {
            InfoKnow = false;
            InfoLength = "";
            Process probe = new Process();
            probe.StartInfo.FileName = ffprobePath;
            probe.StartInfo.WorkingDirectory = Path.GetDirectoryName(ffprobePath);
            probe.StartInfo.Arguments = "-show_streams -i " + quote + filePath + quote;
            probe.StartInfo.CreateNoWindow = true;
            probe.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            probe.StartInfo.UseShellExecute = false;
            probe.EnableRaisingEvents = true;
            probe.StartInfo.RedirectStandardOutput = true;
            probe.StartInfo.RedirectStandardError = true;
            probe.OutputDataReceived += new DataReceivedEventHandler(ffprobe_DataReceived);
            probe.ErrorDataReceived += new DataReceivedEventHandler(ffprobe_DataReceived);
            probe.Start();
            probe.BeginOutputReadLine();
            probe.BeginErrorReadLine();
            probe.WaitForExit();
            foreach (string line in FFmpegProcessOut)
            {
                if (line != null)
                {
                    if (line.Contains("Duration:"))
                    {
                        Regex durationRegex = new Regex("\\: ([^,]*)", RegexOptions.IgnoreCase);
                        string duration = durationRegex.Match(line).ToString();
                        duration = duration.TrimStart(':', ' ');
                        string length = Regex.Replace(duration, ".\\d{2}$", "");
                        InfoLength = length;
                        string[] parts = Regex.Split(length, "[\\s,:]+");
                        if (length != "N/A")
                        {
                            int hours = 0;
                            int minutes = 0;
                            int seconds = 0;
                            if (parts.Length == 3)
                            {
                                hours = int.Parse(parts[0]);
                                minutes = int.Parse(parts[1]);
                                seconds = int.Parse(parts[2]);
                            }
                            else
                            {
                                minutes = int.Parse(parts[0]);
                                seconds = int.Parse(parts[1]);
                            }
                            int totalSeconds = hours * 3600 + 60 * minutes + seconds;
                            // This also sets the shared RT target, so probing a file while a
                            // conversion is running changes the target of the timer that job uses.
                            RT.TargetValue = totalSeconds;
                            InfoKnow = true;
                        }
                        else
                        {
                            InfoKnow = false;
                        }
                        break;
                    }
                }
            }
            FFmpegProcessOut.Clear();
        }

        /// <summary>
        /// Handles ffmpeg's stdout. ffmpeg prints its progress on stderr, so most lines reach
        /// ffmpeg_ErrorDataReceived, which keeps them the same way. Empty lines and the closing
        /// null are logged in Debug mode but not stored.
        /// </summary>
        public void ffmpeg_DataReceived(object sender, DataReceivedEventArgs e)
        {
            string data = e.Data;
            if (Debug)
            {
                try
                {
                    StreamWriter writer = new StreamWriter(docs + "\\ViennaOutCMD.txt", true);
                    writer.WriteLine(data);
                    writer.Close();
                }
                catch (Exception)
                {
                }
            }
            Process process = (Process)sender;
            // Each stored line triggers FFInfo and then ConvertingData, so subscribers read the
            // dictionaries after they have been updated for this line.
            if (!string.IsNullOrEmpty(data))
            {
                FFMpegDict[process.Id].Add(data);
                FFInfo(process.Id);
                ConvertingDataTransfer(process.Id);
            }
        }

        /// <summary>
        /// Raised from the stderr handlers with the failed process id as sender.
        /// </summary>
        private void ErrorEvents(int ID)
        {
            EventHandler handler = ErrorEvent;
            if (handler != null) handler(ID, EventArgs.Empty);
        }

        /// <summary>
        /// Handles ffmpeg's stderr. Each line is checked against ErrorCodeDatabase before it is
        /// stored and parsed like a stdout line. Handlers of one stream are called one after
        /// another, so the 200 ms sleep limits this stream to about five lines a second.
        /// </summary>
        private void ffmpeg_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            Thread.Sleep(200);
            Process process = (Process)sender;
            string data = e.Data;
            if (Debug)
            {
                try
                {
                    StreamWriter writer = new StreamWriter(docs + "\\ViennaOutCMD.txt", true);
                    writer.WriteLine(data);
                    writer.Close();
                }
                catch (Exception)
                {
                }
            }
            if (data != null)
            {
                // Table 0 of ErrorCodeDatabase is searched row by row. Column 0 holds text to look
                // for in the line, and column 1 holds extra options for a retry. Every matching
                // row is handled, so two matching rows raise ErrorEvent twice.
                if (ErrorCodeDatabase.Tables != null && ErrorCodeDatabase.Tables.Count > 0)
                {
                    for (int index = 0; index < ErrorCodeDatabase.Tables[0].Rows.Count; index++)
                    {
                        DataRow row = ErrorCodeDatabase.Tables[0].Rows[index];
                        if (data.Contains(row[0].ToString()))
                        {
                            ErrorCode[process.Id] = data;
                            // When a row has extra options, the same job is restarted with them.
                            // ErrorID for the failed id starts at 0, and LasterrorID tells the new
                            // start to write its own id there.
                            if (row[1].ToString() != "")
                            {
                                ErrorRepair = row[1].ToString() + " ";
                                string inputFile = EncodeFileData[process.Id][0];
                                string outputFile = EncodeFileData[process.Id][1];
                                string length = EncodeFileData[process.Id][2];
                                string startCut = EncodeFileData[process.Id][3];
                                string endCut = EncodeFileData[process.Id][4];
                                ErrorID[process.Id] = 0;
                                LasterrorID = process.Id;
                                // The rerun happens inside this handler. SwitchAdd puts
                                // ErrorRepair at the front of the new Commands before ErrorRepair
                                // is cleared on the next line, so later jobs are built without the
                                // repair options.
                                StartConverting(inputFile, outputFile, length, startCut, endCut);
                                ErrorRepair = "";
                            }
                            // ErrorEvent is raised after the rerun has started, with the failed
                            // process id as sender.
                            ErrorEvents(process.Id);
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(data))
            {
                FFMpegDict[process.Id].Add(data);
                FFInfo(process.Id);
                ConvertingDataTransfer(process.Id);
            }
        }

        /// <summary>
        /// Every line is added, including the null that marks end of stream. The duration readers
        /// therefore skip null lines.
        /// </summary>
        public void ffprobe_DataReceived(object sender, DataReceivedEventArgs e)
        {
            string data = e.Data;
            FFmpegProcessOut.Add(data);
        }

        /// <summary>
        /// aDelay and vDelay are read when the process exits, not when it starts, so changing these
        /// static settings during a conversion changes whether the delay remux runs.
        /// </summary>
        private void ffmpegProcess_Exited(object sender, EventArgs e)
        {
            Process process = (Process)sender;
            if (aDelay != "" || vDelay != "")
            {
                // FFMpegOutFilename holds the full path of the file this job wrote.
                Delay(FFMpegOutFilename[process.Id]);
            }
            FFConverting[process.Id] = false;
            // Progress is set to the maximum and the percentage to "100%" whatever the exit code.
            // ErrorCode is the place to check whether the job failed.
            FFProgress[process.Id] = FFProgressMax[process.Id];
            FFPercent[process.Id] = "100%";
            EncodeFinished[process.Id] = true;
            // Deleting the rensalix folder stops FFInfo and RecInfo from parsing progress for any
            // other running job until TempFolderCreate runs again.
            if (EmptyList && Directory.Exists(temp + "\\rensalix"))
            {
                LogExport(process.Id);
                if (Directory.Exists(temp + "\\rensalix") && DeleteTMP)
                {
                    Directory.Delete(temp + "\\rensalix", true);
                }
            }
            ConvertingEnding(process.Id);
        }

        /// <summary>
        /// The event raisers copy the delegate into a local before the null check, so a handler
        /// removed on another thread between the check and the call cannot cause a null call.
        /// </summary>
        private void ConvertingEnding(int ID)
        {
            EventHandler handler = ConvertingEnd;
            if (handler != null) handler(ID, EventArgs.Empty);
        }

        private void ConvertingErrors()
        {
            EventHandler handler = ConvertingError;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private void ConvertingDataTransfer(int ID)
        {
            EventHandler handler = ConvertingData;
            if (handler != null) handler(ID, EventArgs.Empty);
        }

        private void AudioRecEnding()
        {
            EventHandler handler = AudioRecEnd;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private void AudioRecStopping()
        {
            EventHandler handler = AudioRecStopp;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private void VideoRecEnding()
        {
            EventHandler handler = VideoRecEnd;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private void VideoRecStopping()
        {
            EventHandler handler = VideoRecStopp;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        private void HWCheckEnding()
        {
            EventHandler handler = HWCheckEnd;
            if (handler != null) handler(this, EventArgs.Empty);
        }

        /// <summary>
        /// Static parser for the newest output line of a job, used by the conversion and join
        /// handlers. It stores the raw line in FFconvertInfo. Progress lines with "time=" update
        /// position, bitrate and size, and with a known duration also the percentage, projected
        /// size, remaining time and elapsed time.
        /// </summary>
        private static void FFInfo(int ID)
        {
            if (Directory.Exists(temp + "\\rensalix") && FFMpegDict[ID] != null)
            {
                string lastLine = "";
                if (FFMpegDict[ID].Count > 0)
                {
                    lastLine = FFMpegDict[ID].Last();
                    // VideoSizeError is static and shared by all jobs. It is set when ffmpeg
                    // reports an odd frame height and is not reset in this class.
                    if (lastLine.Contains("height not divisible by 2"))
                    {
                        VideoSizeError = true;
                    }
                    FFconvertInfo[ID] = lastLine;
                }
                if (lastLine.Contains("time="))
                {
                    // This takes the first hh:mm:ss group on the line, which is the "time="
                    // position. A "time=N/A" line (ffmpeg 6.1 and later, before the first packet)
                    // has none, and the position is left as it was.
                    Regex timeRegex = new Regex("\\d{2}:\\d{2}:\\d{2}", RegexOptions.IgnoreCase);
                    string position = timeRegex.Match(lastLine).ToString();
                    if (position != "") FFActualPosition[ID] = position;
                    // The bitrate needs two to five digits, a point and one decimal.
                    // "4194.3kbits/s" matches, while "N/A" or a single-digit rate leaves FFBitrate
                    // empty.
                    Regex bitrateRegex = new Regex("\\d{2,5}\\.\\dkbits\\/s", RegexOptions.IgnoreCase);
                    FFBitrate[ID] = bitrateRegex.Match(lastLine).ToString();
                    // This matches only the first run of up to 8 digits followed by "KiB" (ffmpeg
                    // 6.1 and later) or "kB" (earlier ffmpeg) on the progress line. If no size is
                    // present yet, the match is empty.
                    Regex sizeRegex = new Regex("\\d{1,8}(?=KiB|kB)", RegexOptions.IgnoreCase);
                    string size = sizeRegex.Match(lastLine).ToString();
                    string[] sizeParts = Regex.Split(size, "[\\s,KiB]+");
                    // The KiB count from the progress line is divided by 1024 to give MB. Example:
                    // "2048KiB" becomes 2.0, which is shown as "2.000 MB". A line without a size
                    // ("size=N/A") reads as 0.
                    double sizeMB = size == "" ? 0d : double.Parse(sizeParts[0]) / 1024d;
                    FFFilesize[ID] = string.Format("{0:0.000}", sizeMB) + " MB";
                    // Without a known duration there is nothing to divide by, so only the size and
                    // bitrate are updated and the percentage reads "N/A". A line without a time
                    // updates only the size and bitrate too.
                    if (FFProgressKnow[ID] && position != "")
                    {
                        position = position.TrimStart(':', ' ');
                        string[] timeParts = Regex.Split(position, "[\\s,:]+");
                        int hours = int.Parse(timeParts[0]);
                        int minutes = int.Parse(timeParts[1]);
                        int seconds = int.Parse(timeParts[2]);
                        int totalSeconds = hours * 3600 + 60 * minutes + seconds;
                        FFProgress[ID] = totalSeconds;
                        // Example: the line "size= 2048KiB time=00:00:04.00" with a maximum of 60
                        // gives 4 seconds and 6.67 percent done. The projected size is 2.0 / 6.67
                        // * 100, or "30.0 MB". A position of zero divides by zero, which for
                        // doubles gives infinity or NaN rather than an exception.
                        double donePercent = totalSeconds / FFProgressMax[ID] * 100d;
                        double calculatedSize = sizeMB / donePercent * 100d;
                        FFCalcSize[ID] = string.Format("{0:00.0}", calculatedSize) + " MB";
                        // The cast truncates, so 6.67 shows as "6%" and 99.9 shows as "99%".
                        // "100%" appears only when the Exited handler sets it.
                        int percent = (int)(FFProgress[ID] / FFProgressMax[ID] * 100d);
                        FFPercent[ID] = percent.ToString() + "%";
                        // The position in seconds is passed to the shared RemainingTimer. Its text
                        // form becomes FFRemain.
                        RemainingTimers[ID].Mark(totalSeconds);
                        FFRemain[ID] = RemainingTimers[ID].ToString();
                        TimeSpan elapsed = elapsedTime[ID].Elapsed;
                        // Elapsed time comes from the job's own Stopwatch, started in
                        // StartConverting. Only hours, minutes and seconds are shown, so a run of
                        // more than one day wraps.
                        FFElapsedTime[ID] = string.Format("{0:00}:{1:00}:{2:00}", elapsed.Hours, elapsed.Minutes, elapsed.Seconds);
                    }
                    else if (!FFProgressKnow[ID])
                    {
                        FFPercent[ID] = "N/A";
                    }
                }
            }
        }

        /// <summary>
        /// Clears the timing state and ends the whole host process with exit code 0. Nothing here
        /// stops ffmpeg processes that are still running.
        /// </summary>
        public static void Close()
        {
            elapsedTime.Clear();
            RT.StopAndReset();
            RemainingTimers.Clear();
            Environment.Exit(0);
        }

        private void LogExport(int ID)
        {
            if (Logging && LogPath != "")
            {
            }
        }

        /// <summary>
        /// Returns a duration in seconds using the same parsing as StartConverting: a given length
        /// loses three trailing digits, and probed text loses two. It returns 0 when the length is
        /// "N/A" or ffprobe prints no Duration line. It also sets the shared RT target to the
        /// parsed duration.
        /// </summary>
        private double MediaDuration(string filename, string Lenght, bool ProgressKnow)
        {
            double duration = 0d;
            string lengthText = "";
            ProgressKnow = false;
            if (Lenght != "N/A" && Lenght != "" && Lenght != null)
            {
                string length = Regex.Replace(Lenght, ".\\d{3}$", "");
                lengthText = length;
                string[] parts = Regex.Split(length, "[\\s,:]+");
                if (length != "N/A")
                {
                    int hours = 0;
                    int minutes = 0;
                    int seconds = 0;
                    if (parts.Length == 3)
                    {
                        hours = int.Parse(parts[0]);
                        minutes = int.Parse(parts[1]);
                        seconds = int.Parse(parts[2]);
                    }
                    else
                    {
                        minutes = int.Parse(parts[0]);
                        seconds = int.Parse(parts[1]);
                    }
                    int totalSeconds = hours * 3600 + 60 * minutes + seconds;
                    duration = totalSeconds;
                    RT.TargetValue = totalSeconds;
                    ProgressKnow = true;
                }
                else
                {
                    ProgressKnow = false;
                }
            }
            else
            {
                Process probe = new Process();
                probe.StartInfo.FileName = ffprobePath;
                probe.StartInfo.WorkingDirectory = Path.GetDirectoryName(ffprobePath);
                probe.StartInfo.Arguments = "-show_streams -i " + quote + filename + quote;
                probe.StartInfo.CreateNoWindow = true;
                probe.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                probe.StartInfo.UseShellExecute = false;
                probe.EnableRaisingEvents = true;
                probe.StartInfo.RedirectStandardOutput = true;
                probe.StartInfo.RedirectStandardError = true;
                probe.OutputDataReceived += new DataReceivedEventHandler(ffprobe_DataReceived);
                probe.ErrorDataReceived += new DataReceivedEventHandler(ffprobe_DataReceived);
                probe.Start();
                probe.BeginOutputReadLine();
                probe.BeginErrorReadLine();
                probe.WaitForExit();
                foreach (string line in FFmpegProcessOut)
                {
                    if (line != null && line.Contains("Duration:"))
                    {
                        Regex durationRegex = new Regex("\\: ([^,]*)", RegexOptions.IgnoreCase);
                        string durationText = durationRegex.Match(line).ToString();
                        durationText = durationText.TrimStart(':', ' ');
                        string length = Regex.Replace(durationText, ".\\d{2}$", "");
                        lengthText = length;
                        string[] parts = Regex.Split(length, "[\\s,:]+");
                        if (length != "N/A")
                        {
                            int hours = 0;
                            int minutes = 0;
                            int seconds = 0;
                            if (parts.Length == 3)
                            {
                                hours = int.Parse(parts[0]);
                                minutes = int.Parse(parts[1]);
                                seconds = int.Parse(parts[2]);
                            }
                            else
                            {
                                minutes = int.Parse(parts[0]);
                                seconds = int.Parse(parts[1]);
                            }
                            int totalSeconds = hours * 3600 + 60 * minutes + seconds;
                            duration = totalSeconds;
                            RT.TargetValue = totalSeconds;
                            ProgressKnow = true;
                        }
                        else
                        {
                            ProgressKnow = false;
                        }
                        break;
                    }
                }
                FFmpegProcessOut.Clear();
            }
            return duration;
        }

        /// <summary>
        /// Joins the files in MediaJoinList, in list order, into FileName with ffmpeg's concat
        /// filter and without waiting for the result. An empty list starts nothing and raises no
        /// event. Progress comes through join_DataReceived, and VideoJoin_Exited raises
        /// ConvertingEnd when the join finishes.
        /// </summary>
        public void MediaJoin(string FileName, bool IsAudio)
        {
            string arguments = "";
            string filter = "";
            double totalDuration = 0d;
            if (MediaJoinList.Count > 0)
            {
                for (int index = 0; index < MediaJoinList.Count; index++)
                {
                    bool progressKnown = false;
                    // Every file is probed, because the length passed is "", and the durations are
                    // summed to give the progress maximum for the joined output.
                    totalDuration += MediaDuration(MediaJoinList[index], "", progressKnown);
                    arguments = arguments + " -i \"" + MediaJoinList[index] + "\"";
                    if (IsAudio)
                    {
                        filter = filter + "[" + index + ":a]";
                    }
                    else
                    {
                        // In video mode each input contributes one video pad and one audio pad, so
                        // every file must have both kinds of stream for the concat filter to
                        // accept it.
                        filter = filter + "[" + index + ":v][" + index + ":a]";
                    }
                }
                if (IsAudio)
                {
                    arguments = arguments + " -filter_complex \"" + filter + " concat=n=" + MediaJoinList.Count.ToString() + ":v=0:a=1 [a]\" -map \"[a]\" \"";
                }
                else
                {
                    // Example for "a.mp4" and "b.mp4": -i "a.mp4" -i "b.mp4" -filter_complex
                    // "[0:v][0:a][1:v][1:a] concat=n=2:v=1:a=1 [v] [a]" -map "[v]" -map "[a]". The
                    // output path and its closing quote are added when the arguments are set.
                    arguments = arguments + " -filter_complex \"" + filter + " concat=n=" + MediaJoinList.Count.ToString() + ":v=1:a=1 [v] [a]\" -map \"[v]\" -map \"[a]\" \"";
                }
                Process process = new Process();
                process.StartInfo.FileName = ffmpegPath;
                process.StartInfo.WorkingDirectory = Path.GetDirectoryName(ffmpegPath);
                process.StartInfo.Arguments = arguments + FileName + "\"";
                if (HideCMD)
                {
                    process.StartInfo.CreateNoWindow = true;
                    process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
                }
                process.StartInfo.UseShellExecute = false;
                process.EnableRaisingEvents = true;
                process.StartInfo.RedirectStandardOutput = true;
                process.StartInfo.RedirectStandardError = true;
                process.OutputDataReceived += new DataReceivedEventHandler(join_DataReceived);
                process.ErrorDataReceived += new DataReceivedEventHandler(join_DataReceived);
                process.Exited += new EventHandler(VideoJoin_Exited);
                process.Start();
                process.BeginOutputReadLine();
                process.BeginErrorReadLine();
                // ConvertID and LasterrorID are handled as in StartConverting. The join does not
                // set FFConverting, EncodeFinished or FFMpegCommands.
                ConvertID = process.Id;
                RT.Start();
                elapsedTime.Add(ConvertID, Stopwatch.StartNew());
                RemainingTimers.Add(ConvertID, RT);
                // FFProgressKnow is set true without checking whether any probe found a duration.
                // A total of 0 then makes FFInfo's percentage divide by zero.
                FFProgressMax[process.Id] = totalDuration;
                FFProgressKnow[process.Id] = true;
                ErrorCode.Add(ConvertID, null);
                if (LasterrorID > 0)
                {
                    ErrorID[LasterrorID] = ConvertID;
                    LasterrorID = 0;
                }
                FFMpegDict.Add(process.Id, new List<string>() { "Elinditva: " + process.Id.ToString() + " Fájlnév: " + FileName });
                // FFJoin marks the id as a join until VideoJoin_Exited sets it back to false.
                FFJoin[process.Id] = true;
            }
        }

        /// <summary>
        /// Stores and parses join output like ffmpeg_DataReceived does, but raises no
        /// ConvertingData event and does no error matching.
        /// </summary>
        public void join_DataReceived(object sender, DataReceivedEventArgs e)
        {
            string data = e.Data;
            Process process = (Process)sender;
            if (!string.IsNullOrEmpty(data))
            {
                FFMpegDict[process.Id].Add(data);
                FFInfo(process.Id);
            }
        }

        /// <summary>
        /// ConvertingEnd is raised first, so subscribers still see the join list before it is
        /// cleared below.
        /// </summary>
        private void VideoJoin_Exited(object sender, EventArgs e)
        {
            Process process = (Process)sender;
            ConvertingEnding(process.Id);
            FFJoin[process.Id] = false;
            MediaJoinList.Clear();
            // This path relies on temp ending with a separator, unlike the temp + "\\rensalix"
            // paths used elsewhere.
            File.Delete(temp + "rensalix\\fileList.txt");
        }

        /// <summary>
        /// Records from the DirectShow device named SourceAudioCard into outfile and returns
        /// without waiting. Only one recorder runs at a time: a running screen recording is stopped
        /// first, and ScreenRecord stops a running audio recording the same way.
        /// </summary>
        public void AudioRecord(string outfile, string SourceAudioCard)
        {
            if (RecVState)
            {
                VideoRecStop();
            }
            TempFolderCreate();
            // recTimer_Tick is attached to recTimer here, but the timer is not started in this
            // method.
            recTimer.Elapsed += new System.Timers.ElapsedEventHandler(recTimer_Tick);
            Process process = new Process();
            process.StartInfo.FileName = ffmpegPath;
            process.StartInfo.WorkingDirectory = Path.GetDirectoryName(ffmpegPath);
            // With the defaults this gives: -f dshow -y -i audio="<SourceAudioCard>" -c:a mp3 -b:a
            // 128k "outfile". -y overwrites an existing file without asking.
            process.StartInfo.Arguments = "-f dshow -y -i audio=\"" + SourceAudioCard + "\" -c:a " + AudioRecCodecs + " -b:a " + AudioRecBitrate + " " + quote + outfile + quote;
            if (HideCMD)
            {
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }
            process.EnableRaisingEvents = true;
            process.Exited += new EventHandler(RecEncode_Exited);
            RecAState = true;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.OutputDataReceived += new DataReceivedEventHandler(record_DataReceived);
            process.ErrorDataReceived += new DataReceivedEventHandler(record_ErrorDataReceived);
            process.Start();
            AudioRecID = process.Id;
            // The RecDict entry exists before BeginOutputReadLine, so the first lines from the
            // handlers find a list to append to.
            if (!RecDict.ContainsKey(process.Id))
            {
                RecDict.Add(process.Id, new List<string>() { "Elinditva: " + process.Id.ToString() + " Fájlnév: " });
            }
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>
        /// Shared by audio recordings, screen recordings and restarted recordings. Each exit raises
        /// both AudioRecEnd and VideoRecEnd, stops recTimer and clears RecAState, and RecVState is
        /// left as it was.
        /// </summary>
        private void RecEncode_Exited(object sender, EventArgs e)
        {
            AudioRecEnding();
            recTimer.Stop();
            RecAState = false;
            VideoRecEnding();
        }

        /// <summary>
        /// AudioRecStopp is raised before the stop request. RecDict is cleared as a whole, so later
        /// lines from the recorder are skipped or swallowed by the guards in the record handlers.
        /// </summary>
        public void AudioRecStop()
        {
            AudioRecStopping();
            FFMpegStop.StopProgram(AudioRecID);
            RecDict.Clear();
        }

        /// <summary>
        /// Handles stderr of an audio recording. Errors are matched against ErrorCodeDatabase as in
        /// the conversion handler, but no rerun starts here. The line goes to ErrorCode, and
        /// LasterrorID makes the next StartConverting or MediaJoin record its own id as ErrorID for
        /// this recorder.
        /// </summary>
        private void record_ErrorDataReceived(object sender, DataReceivedEventArgs e)
        {
            Thread.Sleep(200);
            Process process = (Process)sender;
            string data = e.Data;
            if (data != null)
            {
                if (ErrorCodeDatabase.Tables != null && ErrorCodeDatabase.Tables.Count > 0)
                {
                    for (int index = 0; index < ErrorCodeDatabase.Tables[0].Rows.Count; index++)
                    {
                        DataRow row = ErrorCodeDatabase.Tables[0].Rows[index];
                        if (data.Contains(row[0].ToString()))
                        {
                            ErrorCode[process.Id] = data;
                            if (row[1].ToString() != "")
                            {
                                ErrorRepair = row[1].ToString() + " ";
                                ErrorID[process.Id] = 0;
                                LasterrorID = process.Id;
                                ErrorRepair = "";
                            }
                            ErrorEvents(process.Id);
                        }
                    }
                }
            }
            if (!string.IsNullOrEmpty(data))
            {
                // After AudioRecStop or a RecInfo restart has cleared RecDict, lines are no longer
                // stored. A missing id throws, and the empty catch swallows it.
                if (RecDict.Count > 0)
                {
                    try
                    {
                        RecDict[process.Id].Add(data);
                        RecInfo(process.Id);
                    }
                    catch (Exception)
                    {
                    }
                }
                if (Debug)
                {
                    try
                    {
                        StreamWriter writer = new StreamWriter(docs + "\\ViennaOutCMD.txt", true);
                        writer.WriteLine(data);
                        writer.Close();
                    }
                    catch (Exception)
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Handles stdout of audio recordings and both streams of screen recordings. RecInfo runs
        /// on every stored line, so a missing-device line seen here triggers the fallback in
        /// RecInfo.
        /// </summary>
        public void record_DataReceived(object sender, DataReceivedEventArgs e)
        {
            string data = e.Data;
            Process process = (Process)sender;
            if (!string.IsNullOrEmpty(data))
            {
                try
                {
                    RecDict[process.Id].Add(data);
                    RecInfo(process.Id);
                }
                catch (Exception)
                {
                }
            }
            if (Debug)
            {
                try
                {
                    StreamWriter writer = new StreamWriter(docs + "\\ViennaOutCMD.txt", true);
                    writer.WriteLine(data);
                    writer.Close();
                }
                catch (Exception)
                {
                }
            }
        }

        /// <summary>
        /// Restarts screen capture with the saved ScreenRecArgs, which RecInfo may have stripped of
        /// the system-audio input. The new process gets a fresh RecDict entry because the caller
        /// cleared the dictionary, and VideoRecID moves to the new id.
        /// </summary>
        private void ReRec()
        {
            Process process = new Process();
            process.StartInfo.FileName = ffmpegPath;
            process.StartInfo.WorkingDirectory = Path.GetDirectoryName(ffmpegPath);
            if (HideCMD)
            {
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }
            process.EnableRaisingEvents = true;
            process.Exited += new EventHandler(RecEncode_Exited);
            process.StartInfo.Arguments = ScreenRecArgs;
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.OutputDataReceived += new DataReceivedEventHandler(record_DataReceived);
            process.ErrorDataReceived += new DataReceivedEventHandler(record_DataReceived);
            process.Start();
            RecVState = true;
            VideoRecID = process.Id;
            if (!RecDict.ContainsKey(process.Id))
            {
                RecDict.Add(process.Id, new List<string>() { "Elinditva: " + process.Id.ToString() + " Fájlnév: " });
            }
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>
        /// The "runas" verb asks Windows to run regsvr32 elevated, which works only with
        /// UseShellExecute set to true, and "/s" suppresses regsvr32's message boxes. The call does
        /// not wait for registration to finish. An exception, such as a refused elevation prompt,
        /// is swallowed.
        /// </summary>
        private void RegSvrDll(string dllPath)
        {
            try
            {
                new Process()
                {
                    StartInfo =
                    {
                        FileName = "regsvr32.exe",
                        WorkingDirectory = system,
                        Arguments = quote + dllPath + quote + " /s",
                        CreateNoWindow = true,
                        UseShellExecute = true,
                        Verb = "runas",
                        WindowStyle = ProcessWindowStyle.Hidden
                    },
                    EnableRaisingEvents = true
                }.Start();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Parses the newest recorder line. When ffmpeg reports that the virtual-audio-capturer
        /// device is missing, the recording is stopped and retried in stages that each run once per
        /// instance. First the capture DLL matching Is64Bit is registered and the same arguments
        /// are restarted. Then the system-audio input is removed and the recording is restarted.
        /// After that nothing more is tried.
        /// </summary>
        public void RecInfo(int ID)
        {
            if (Directory.Exists(temp + "\\rensalix") && RecDict[ID] != null)
            {
                if (RecDict[ID].Count > 0)
                {
                    string lastLine = RecDict[ID].Last();
                    if (lastLine.Contains("Could not find audio only device with name [virtual-audio-capturer]"))
                    {
                        if (RecAState)
                        {
                            AudioRecStop();
                        }
                        if (RecVState)
                        {
                            VideoRecStop();
                        }
                        // regsvrEnd is set before ReRec, so a second missing-device report skips
                        // registration and falls through to the audio-removal stage below.
                        if (!regsvrEnd)
                        {
                            if (Is64Bit)
                            {
                                RegSvrDll(virtualAudioDllsPath + "\\audio_sniffer-x64.dll");
                            }
                            else
                            {
                                RegSvrDll(virtualAudioDllsPath + "\\audio_sniffer.dll");
                            }
                            regsvrEnd = true;
                            RecDict.Clear();
                            ReRec();
                            return;
                        }
                        if (!Noregsvr)
                        {
                            if (ScreenRecArgs.Contains("virtual-audio-capturer"))
                            {
                                // The removed text is exactly the audio input ScreenRecord builds
                                // for "virtual-audio-capturer", so the restarted capture records
                                // the desktop without sound.
                                ScreenRecArgs = ScreenRecArgs.Replace(" -f dshow -i audio=\"virtual-audio-capturer\"", "");
                            }
                            Noregsvr = true;
                            Thread.Sleep(10);
                            RecDict.Clear();
                            ReRec();
                            return;
                        }
                        return;
                    }
                    if (lastLine.Contains("time="))
                    {
                        Regex timeRegex = new Regex("\\d{2}:\\d{2}:\\d{2}", RegexOptions.IgnoreCase);
                        AudioRecordLength = timeRegex.Match(lastLine).ToString();
                        Regex sizeRegex = new Regex("\\d{1,8}(?=KiB|kB)", RegexOptions.IgnoreCase);
                        string size = sizeRegex.Match(lastLine).ToString();
                        string[] sizeParts = Regex.Split(size, "[\\s,KiB]+");
                        // A "time=" line without a size makes double.Parse("") throw. Both record
                        // handlers call RecInfo inside a try that swallows it, so the earlier size
                        // stays on display.
                        double sizeMB = double.Parse(sizeParts[0]) / 1024d;
                        AudioRecordFileSize = string.Format("{0:0.00}", sizeMB) + " MB";
                    }
                }
            }
        }

        /// <summary>
        /// Reads recording progress from a voice-rec.txt log in the rensalix folder. Its paths rely
        /// on temp ending with a separator.
        /// </summary>
        private void recTimer_Tick(object sender, System.Timers.ElapsedEventArgs e)
        {
            // The log is copied and the copy is read, so the two ReadAllLines calls below see the
            // same content even if the log grows in between.
            File.Copy(temp + "rensalix\\voice-rec.txt", temp + "rensalix\\voice-rec2.txt", true);
            string lastLine = "";
            if (new FileInfo(temp + "rensalix\\voice-rec2.txt").Length > 0L)
            {
                lastLine = File.ReadAllLines(temp + "rensalix\\voice-rec2.txt").Last();
                // A trailing "Warning:" line is skipped by taking the line before it.
                // Reverse().Take(2) yields the last two lines, newest first.
                if (lastLine.Contains("Warning:"))
                {
                    List<string> lastLines = File.ReadAllLines(temp + "rensalix\\voice-rec2.txt").Reverse().Take(2).ToList();
                    lastLine = lastLines[1];
                }
                if (lastLine.Contains("time="))
                {
                    Regex timeRegex = new Regex("\\d{2}:\\d{2}:\\d{2}", RegexOptions.IgnoreCase);
                    AudioRecordLength = timeRegex.Match(lastLine).ToString();
                    // This parser expects "kB" units, while the stderr parser in RecInfo takes
                    // "KiB" and "kB".
                    Regex sizeRegex = new Regex("\\d{1,8}kB", RegexOptions.IgnoreCase);
                    string size = sizeRegex.Match(lastLine).ToString();
                    string[] sizeParts = Regex.Split(size, "[\\s,kB]+");
                    double sizeMB = double.Parse(sizeParts[0]) / 1024d;
                    // Here the size is shown with three decimals, while RecInfo writes the same
                    // field with two.
                    AudioRecordFileSize = string.Format("{0:0.000}", sizeMB) + " MB";
                }
            }
        }

        /// <summary>
        /// Captures the desktop, or a region of it, with gdigrab into outfile and returns without
        /// waiting. Progress and missing-device handling go through record_DataReceived and
        /// RecInfo, and ReRec can restart the capture from the saved arguments.
        /// </summary>
        public void ScreenRecord(string outfile, string videoInput, string SourceAudioCard, string framerate)
        {
            if (RecAState)
            {
                AudioRecStop();
            }
            // The audio input comes before the gdigrab input, so in the ffmpeg command input 0 is
            // the sound card and input 1 the desktop. VideoRecAudioDisable removes the audio
            // input, and the capture then has no sound.
            string audioInput = " -f dshow -i audio=\"" + SourceAudioCard + "\"";
            if (VideoRecAudioDisable)
            {
                audioInput = "";
            }
            string captureSource = "desktop";
            string captureRegion = "";
            if (videoInput == "selection")
            {
                // The offsets and size are input options and must come before "-i desktop".
                // Example: X 100, Y 50, width 1280 and height 720 give " -offset_x 100 -offset_y
                // 50 -video_size 1280x720".
                captureRegion = " -offset_x " + CaptureSize_X.ToString() + " -offset_y " + CaptureSize_Y.ToString() +
                    " -video_size " + CaptureSize_Width.ToString() + "x" + CaptureSize_Height.ToString();
            }
            TempFolderCreate();
            recTimer.Elapsed += new System.Timers.ElapsedEventHandler(recTimer_Tick);
            Process process = new Process();
            process.StartInfo.FileName = ffmpegPath;
            process.StartInfo.WorkingDirectory = Path.GetDirectoryName(ffmpegPath);
            // Full desktop example with the defaults and framerate "30": -y -f dshow -i
            // audio="<SourceAudioCard>" -f gdigrab -framerate 30 -i desktop -vcodec h264 -b:v
            // 2000k "outfile".
            process.StartInfo.Arguments = "-y" + audioInput + " -f gdigrab -framerate " + framerate + captureRegion + " -i " + captureSource +
                " -vcodec " + VideoRecCodecs + " -b:v " + VideoRecBitrate + " " + quote + outfile + quote;
            // ScreenRecArgs keeps these exact arguments for ReRec and for the audio-removal stage
            // in RecInfo.
            ScreenRecArgs = process.StartInfo.Arguments;
            if (HideCMD)
            {
                process.StartInfo.CreateNoWindow = true;
                process.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
            }
            process.EnableRaisingEvents = true;
            process.Exited += new EventHandler(RecEncode_Exited);
            process.StartInfo.UseShellExecute = false;
            process.StartInfo.RedirectStandardOutput = true;
            process.StartInfo.RedirectStandardError = true;
            process.OutputDataReceived += new DataReceivedEventHandler(record_DataReceived);
            process.ErrorDataReceived += new DataReceivedEventHandler(record_DataReceived);
            if (Debug)
            {
                try
                {
                    StreamWriter writer = new StreamWriter(docs + "\\ViennaOutCMD.txt", true);
                    writer.WriteLine(process.StartInfo.Arguments);
                    writer.Close();
                }
                catch (Exception)
                {
                }
            }
            process.Start();
            RecVState = true;
            VideoRecID = process.Id;
            if (!RecDict.ContainsKey(process.Id))
            {
                RecDict.Add(process.Id, new List<string>() { "Elinditva: " + process.Id.ToString() + " Fájlnév: " + outfile });
            }
            process.BeginOutputReadLine();
            process.BeginErrorReadLine();
        }

        /// <summary>
        /// A suspended recorder is resumed first, so it is running when StopProgram is called and
        /// RecPaused does not stay true after the stop. VideoRecStopp is raised before the stop
        /// request.
        /// </summary>
        public void VideoRecStop()
        {
            if (RecPaused)
            {
                SuspendExitProcess.ResumeProcess(VideoRecID);
                RecPaused = false;
            }
            VideoRecStopping();
            FFMpegStop.StopProgram(VideoRecID);
        }

        public void VideoRecPause(bool resume)
        {
            try
            {
                // false suspends the recorder process and true resumes it. RecPaused records which
                // state it is in.
                if (!resume)
                {
                    // Any exception from SuspendExitProcess is swallowed by the catch below.
                    // RecPaused is set only after a successful call, so it then keeps its earlier
                    // value.
                    SuspendExitProcess.SuspendProcess(VideoRecID);
                    resume = true;
                    RecPaused = true;
                    return;
                }
                if (resume)
                {
                    SuspendExitProcess.ResumeProcess(VideoRecID);
                    RecPaused = false;
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// The double-quote character placed around paths. StartConverting copies it into a local,
        /// so clearing it for a first pass does not change the field.
        /// </summary>
        private string quote = "\"";
        /// <summary>
        /// Lines gathered by ffprobe_DataReceived for the current probe, including the null that
        /// marks end of stream. The duration readers scan it after WaitForExit and then clear it.
        /// </summary>
        private List<string> FFmpegProcessOut = new List<string>();
        /// <summary>
        /// Maps a conversion's process id to the output path actually used after numbering or
        /// timestamping. It is empty for a first pass.
        /// </summary>
        private Dictionary<int, string> FFMpegOutFilename = new Dictionary<int, string>();
        /// <summary>
        /// Written by SwitchAdd and read right afterwards by StartConverting, so each job starts
        /// with the command built for it.
        /// </summary>
        private string Commands = "";
        private string disableVid = "";
        private string disableAud = "";
        private string copyVid = "";
        private string copyAud = "";
        private string overwriteFile = "";
        private string Flagsx264 = "";
        private string openclx264 = "";
        private string openclx265 = "";
        private string StartVideos = "";
        private string EndVideos = "";
        private string hwacc = "";
        private string ACodec1 = "";
        private string VCodec1 = "";
        private string Resolution1 = "";
        private string ABitrate1 = "";
        private string VBitrate1 = "";
        private string AChannels1 = "";
        private string Asample1 = "";
        private string Avol1 = "";
        private string Extension1 = "";
        private string videoaspect1 = "";
        private string title1 = "";
        private string author1 = "";
        private string comment1 = "";
        private string album1 = "";
        private string composer1 = "";
        private string year1 = "";
        private string track1 = "";
        private string description1 = "";
        private string idv31 = "";
        private string cover1 = "";
        private string colorspace1 = "";
        private string fps1 = "";
        private string subtitle1 = "";
        private string CommandFFMpeg1 = "";
        private string x264crf1 = "";
        private string disable_sub1 = "";
        private string tuning1 = "";
        private string presets1 = "";
        private string stereoscopic1 = "";
        private string stereoscopicInput1 = "";
        private string pass11 = "";
        private string pass21 = "";
        private string yadif1 = "";
        private string vidminrate1 = "";
        private string vidmaxrate1 = "";
        private string vidRotate1 = "";
        private string Threads1 = "";
        private string x264Profile1 = "";
        private string x264ProfileLevel1 = "";
        private string atempo1 = "";
        private string aDelay1 = "";
        private string vDelay1 = "";
        private string interlace = "";
        /// <summary>
        /// Extra options from an ErrorCodeDatabase row. It is non-empty only while
        /// ffmpeg_ErrorDataReceived runs its rerun, during which SwitchAdd puts it at the front of
        /// Commands.
        /// </summary>
        private string ErrorRepair = "";
        private string EffectFadeIn1 = "";
        private string EffectFadeOut1 = "";
        private string EffectBW1 = "";
        private string EffectSepia1 = "";
        private string EffectFadeAudio1 = "";
        private string Brightness1 = "";
        private string AudioPath1 = "";
        /// <summary>
        /// Maps a process id to the five StartConverting arguments in call order, so a job can be
        /// rerun after a matched error.
        /// </summary>
        private Dictionary<int, List<string>> EncodeFileData = new Dictionary<int, List<string>>();
        private bool EnableCut = false;
        /// <summary>
        /// Id of a process whose error was just matched. The next process started by
        /// StartConverting or MediaJoin stores its own id in ErrorID under this key and resets the
        /// field to 0.
        /// </summary>
        private int LasterrorID = 0;
        /// <summary>
        /// Personal is the user's Documents folder. Debug output is appended to ViennaOutCMD.txt
        /// there.
        /// </summary>
        private string docs = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
        /// <summary>
        /// The interval is 200 ms. Elapsed runs recTimer_Tick on a thread-pool thread, and the
        /// handlers are attached by AudioRecord and ScreenRecord.
        /// </summary>
        public System.Timers.Timer recTimer = new System.Timers.Timer(200d);
        /// <summary>
        /// The encoder names tested by GPU_HWAcc, in this order. HWAccCheck recognises exactly
        /// these six names.
        /// </summary>
        public string[] HWAccList = new string[] { "h264_amf", "hevc_amf", "h264_nvenc", "hevc_nvenc", "h264_qsv", "hevc_qsv" };
        /// <summary>
        /// regsvrEnd and Noregsvr record which fallback stages RecInfo has used. Nothing resets
        /// them, so each stage runs at most once per instance.
        /// </summary>
        private bool regsvrEnd = false;
        private bool Noregsvr = false;
        private string ScreenRecArgs = "";
        /// <summary>
        /// True while the screen recorder is suspended by VideoRecPause. VideoRecStop resumes it
        /// before stopping.
        /// </summary>
        private bool RecPaused = false;

        public FFMPEG()
        {
        }

        /// <summary>
        /// GetTempPath returns a path ending in a separator. That is why both temp + "\\rensalix"
        /// and temp + "rensalix\\…" lead into the same folder.
        /// </summary>
        public static string temp = Path.GetTempPath();
        public static string windir = Environment.GetEnvironmentVariable("WINDIR");
        public static string programfiles = Environment.GetEnvironmentVariable("PROGRAMFILES");
        public static string allusers = Environment.GetEnvironmentVariable("USERPROFILE");
        public static string desktop = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
        public static string system = Environment.GetFolderPath(Environment.SpecialFolder.System);
        /// <summary>
        /// RootPath must stay above ffmpegPath, ffprobePath and virtualAudioDllsPath. Static
        /// initializers run in text order, and moving it below them would build those paths from
        /// null.
        /// </summary>
        private static string RootPath = Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
        public static string PublicCommands = "";
        public static bool DeleteTMP = false;
        public static bool disable_video = false;
        public static bool disable_audio = false;
        public static string ACodec = "";
        public static string VCodec = "";
        public static string Resolution = "";
        public static string ABitrate = "";
        public static string VBitrate = "";
        public static string AChannels = "";
        public static string Asample = "";
        public static string Avol = "";
        public static string Extension = "";
        public static bool copyvideocodecs = false;
        public static bool copyaudiocodecs = false;
        public static string videoaspect = "";
        public static string title = "";
        public static string author = "";
        public static string comment = "";
        public static string album = "";
        public static string composer = "";
        public static string year = "";
        public static string track = "";
        public static string description = "";
        public static bool idv3 = false;
        public static string cover = "";
        public static string colorspace = "";
        public static string fps = "";
        public static string subtitle = "";
        public static string CommandFFMpeg = "";
        public static string x264crf = "";
        public static string disable_sub = "";
        public static string tuning = "";
        public static string presets = "";
        public static string stereoscopic = "";
        public static string stereoscopicInput = "";
        public static string pass1 = "";
        public static string pass2 = "";
        public static string yadif = "";
        public static string vidminrate = "";
        public static string vidmaxrate = "";
        public static string vidRotate = "";
        public static bool Flagsx264B = false;
        public static string Threads = "";
        public static string x264Profile = "";
        public static string x264ProfileLevel = "";
        public static string atempo = "";
        public static string aDelay = "";
        public static string vDelay = "";
        /// <summary>
        /// Chooses how StartConverting treats an existing output: 0 refuses it, 1 overwrites it, 2
        /// appends a number and 3 appends a timestamp.
        /// </summary>
        public static int OutfileAccess = 0;
        /// <summary>
        /// When this is 1, StartConverting appends no output path. The target must then come from
        /// pass1, pass2 or CommandFFMpeg.
        /// </summary>
        public static int pass = 0;
        public static bool IsPass = false;
        /// <summary>
        /// Applies to conversions, joins and recordings. The encoder probe, the ffprobe runs and
        /// the delay remux hide their window regardless of this setting.
        /// </summary>
        public static bool HideCMD = true;
        /// <summary>
        /// When true and the rensalix folder exists, each conversion exit calls LogExport and, with
        /// DeleteTMP also set, deletes the folder.
        /// </summary>
        public static bool EmptyList = true;
        public static bool Logging = false;
        public static string LogPath = "";
        public static bool HWOpenCLX264 = false;
        public static bool HWOpenCLX265 = false;
        public static bool HWAccels = false;
        public static bool HWCuda = false;
        public static bool HWDxVa2 = false;
        public static bool HWNvenc = false;
        public static bool HWIntelQSync = false;
        public static bool HWAMDvce = false;
        public static bool HWNvencHEVC = false;
        public static bool HWIntelQSyncHEVC = false;
        public static bool HWAMDvceHEVC = false;
        public static bool RecAState = false;
        public static string AudioRecordLength = "";
        public static string AudioRecordFileSize = "";
        public static string AudioRecCodecs = "mp3";
        public static string AudioRecBitrate = "128k";
        public static bool RecVState = false;
        public static string VideoRecCodecs = "h264";
        public static string VideoRecBitrate = "2000k";
        public static bool VideoRecAudioDisable = false;
        public static int InterlacedScanOrder = 0;
        public static int InterlacedScanMethod = 0;
        public static bool HWInterlacedDV = false;
        /// <summary>
        /// Expected to hold a table 0 whose column 0 is text to find in ffmpeg's stderr and whose
        /// column 1 holds options for a retry, with empty meaning no retry. With no tables, no line
        /// is matched.
        /// </summary>
        public static DataSet ErrorCodeDatabase = new DataSet("ErorDataSet");
        public static string EffectFadeIn = "";
        public static string EffectFadeOut = "";
        public static string EffectBW = "";
        public static string EffectSepia = "";
        public static bool EffectFadeAudio = false;
        /// <summary>
        /// The defaults 0, 1 and 1 are the eq filter's neutral values, so SwitchAdd adds no eq
        /// filter until one of them changes.
        /// </summary>
        public static double Brightness = 0d;
        public static double Contrast = 1d;
        public static double Saturation = 1d;
        public static string AudioPath = "";
        public static string MetaData = "";
        public static bool SubDisable = false;
        public static bool Debug = false;
        public static int CaptureSize_X = 0;
        public static int CaptureSize_Y = 0;
        public static int CaptureSize_Width = 0;
        public static int CaptureSize_Height = 0;
        public static bool Is64Bit = false;
        public static bool VideoSizeError = false;
        /// <summary>
        /// Per-job state keyed by ffmpeg process id. FFConverting and EncodeFinished change when
        /// the process exits, and the string dictionaries hold display text written by FFInfo.
        /// </summary>
        public static Dictionary<int, bool> FFConverting = new Dictionary<int, bool>();
        public static Dictionary<int, bool> FFJoin = new Dictionary<int, bool>();
        public static Dictionary<int, bool> FFProgressKnow = new Dictionary<int, bool>();
        public static Dictionary<int, double> FFProgress = new Dictionary<int, double>();
        public static Dictionary<int, double> FFProgressMax = new Dictionary<int, double>();
        public static Dictionary<int, string> FFConvertLength = new Dictionary<int, string>();
        public static Dictionary<int, string> FFActualPosition = new Dictionary<int, string>();
        public static Dictionary<int, string> FFPercent = new Dictionary<int, string>();
        public static Dictionary<int, string> FFBitrate = new Dictionary<int, string>();
        public static Dictionary<int, string> FFFilesize = new Dictionary<int, string>();
        public static Dictionary<int, string> FFCalcSize = new Dictionary<int, string>();
        public static Dictionary<int, string> FFRemain = new Dictionary<int, string>();
        public static Dictionary<int, string> FFElapsedTime = new Dictionary<int, string>();
        public static Dictionary<int, string> FFconvertInfo = new Dictionary<int, string>();
        public static Dictionary<int, string> ErrorCode = new Dictionary<int, string>();
        /// <summary>
        /// Maps a process id to its label line followed by each non-empty line ffmpeg printed.
        /// FFInfo and RecInfo parse the last entry of a list.
        /// </summary>
        public static Dictionary<int, List<string>> FFMpegDict = new Dictionary<int, List<string>>();
        public static Dictionary<int, bool> EncodeFinished = new Dictionary<int, bool>();
        public static Dictionary<int, string> FFMpegCommands = new Dictionary<int, string>();
        /// <summary>
        /// Maps a failed process id to the id of its rerun, or 0 until the rerun has started.
        /// </summary>
        public static Dictionary<int, int> ErrorID = new Dictionary<int, int>();
        /// <summary>
        /// Recorder process id to its output lines, keyed like FFMpegDict. AudioRecStop and RecInfo
        /// clear it completely.
        /// </summary>
        public static Dictionary<int, List<string>> RecDict = new Dictionary<int, List<string>>();
        public static Dictionary<int, Stopwatch> elapsedTime = new Dictionary<int, Stopwatch>();
        /// <summary>
        /// Every value stored here is the static RT, so the per-id entries share one timer.
        /// </summary>
        public static Dictionary<int, RemainingTimer> RemainingTimers = new Dictionary<int, RemainingTimer>();
        /// <summary>
        /// ffmpeg.exe and ffprobe.exe are expected in the folder of the executing assembly. A
        /// process start fails if they are missing there.
        /// </summary>
        public static string ffmpegPath = string.Concat(RootPath, "\\ffmpeg.exe");
        public static string ffprobePath = string.Concat(RootPath, "\\ffprobe.exe");
        /// <summary>
        /// Shared by every conversion, join and probe. Each of them may overwrite TargetValue.
        /// </summary>
        public static RemainingTimer RT = new RemainingTimer();
        public static string virtualAudioDllsPath = RootPath;
        /// <summary>
        /// InfoKnow and InfoLength are written only by ffprobeInfo, for callers that need a
        /// duration without starting a conversion.
        /// </summary>
        public static bool InfoKnow = false;
        public static string InfoLength = "";
    }
}
