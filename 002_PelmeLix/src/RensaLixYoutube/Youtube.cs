/*
 * Runs an external command-line downloader, whose path is in YoutubePath, as child processes and
 * turns their redirected output lines into status data. VideoInfo collects output lines into
 * InfoOut under the process ID. When that process exits, Information turns them into Infodata and
 * raises YouTubeInfoEnd. YoutubeVideoResInfo gathers the format listing into AvailableFormats and
 * raises VideoResData. YoutubeDownload registers its process ID in every static status dictionary;
 * each output line then passes through myProcess_DataReceived into YTInfo, which updates progress,
 * speed, size, remaining time and a localized message, and on exit YouTubeEnd is raised. The
 * option fields are static, so every instance shares them.
 */
using System;
using System.Diagnostics;
using System.Collections.Generic;
using System.IO;
using System.Text.RegularExpressions;
using System.Globalization;

namespace RensaLixYoutube
{	
	public class Youtube
	{
		private string quote = "\"";
		public static string temp = Path.GetTempPath();
		public static bool HideCMD = true;
		/// <summary>
		/// Used as the process file name, and its directory as the working directory, so it must
		/// hold the full path of the executable.
		/// </summary>
		public static string YoutubePath = Environment.CurrentDirectory;
		public static string FFMpegPath = Environment.CurrentDirectory;
		/// <summary>
		/// Passed with -u and -p only when YoutubeDownload is called with registered set to true.
		/// </summary>
		public string UserName = "", PassWord = "";
		public static bool OnlyAudio = false, OnlyVideo = false;
		public static string AudioFormat = "mp3", AudioBitrate = "128k";
		/// <summary>
		/// VideoExt is only compared with "webm" to choose an mkv merge container.
		/// </summary>
		public static string VideoFormat = "mp4", VideoExt = "webm";
		public static bool IsThumbnail = false;
		public static string ThumbnailUrl = "", VideoName = "", VideoDuration = "";
		public static bool AudioCover = false;
		/// <summary>
		/// Keyed by the process ID of a VideoInfo run. Each list holds the URL, then the non-empty
		/// stdout and stderr lines in arrival order. The thumbnail listing may append one more
		/// entry under thumbID.
		/// </summary>
		private Dictionary<int, List<string>> InfoOut = new Dictionary<int, List<string>>();
		/// <summary>
		/// Holds the last download's argument string without the login and Certificate parts.
		/// </summary>
		public static string SWCommands = "";
		/// <summary>
		/// CertError is set by any ID whose output mentions "certificate verify failed", and
		/// nothing in this class clears it.
		/// </summary>
		public static bool Error = false, IsOriginal = false, CertError = false;
		/// <summary>
		/// Inserted raw in front of the quoted URL, so any separating space must be part of the
		/// value.
		/// </summary>
		public static string Certificate = "";
		/// <summary>
		/// Holds the process ID of the most recently started download.
		/// </summary>
		public static int YTDownID;
			
		/// <summary>
		/// YoutubeDict holds the latest raw output line of each download; the dictionaries below
		/// hold values that YTInfo derives from it, all keyed by process ID.
		/// </summary>
		public static Dictionary<int,string> YoutubeDict = new Dictionary<int,string>();
		public static Dictionary<int,string> YoutubeRemain = new Dictionary<int, string>();
		public static Dictionary<int,string> YoutubeDownSpeed = new Dictionary<int, string>();
		public static Dictionary<int,string> YoutubeConvertInfo = new Dictionary<int, string>();
		public static Dictionary<int,string> YoutubeConvertMSG = new Dictionary<int, string>();
		public static Dictionary<int,string> YoutubeFilesize = new Dictionary<int,string>();
		public static Dictionary<int,double> YTProgress = new Dictionary<int, double>();
		public static Dictionary<int,bool> YTIsNoData = new Dictionary<int, bool>();
		public static Dictionary<int,bool> DownloadEnd = new Dictionary<int, bool>();
		
		/// <summary>
		/// These are the localized status texts written into YoutubeConvertMSG; lang swaps them.
		/// </summary>
		static string WaitString = "Várakozik...", EndString = "Kész!", AlreadyString = "A fájl már letöltve!", ErrorString = "Hiba!", DownloadString = "Letöltés...", DataString = "Adatfolyam...", ConvertString = "Konvertálás...";
		
		public static List<string> AvailableFormats = new List<string>();
		private List<string> AvailableFormatList = new List<string>();
		private List<string> availableThumbs = new List<string>();
		private List<string> InfoThumb = new List<string>();
		/// <summary>
		/// Sets which InfoOut list youTubeThumbInfo_Exited appends to. Information sets it just
		/// before the blocking thumbnail query.
		/// </summary>
		private int thumbID = 0;
		public class ListEventArgs : EventArgs
		{
			public int Data { get; set; }
			public ListEventArgs(int data)
			{
				Data = data;
			}
		}
	
		/// <summary>
		/// YouTubeData and YouTubeEnd are raised with the boxed process ID as sender and empty
		/// args.
		/// </summary>
		public event EventHandler YouTubeData;
		public event EventHandler YouTubeEnd;
		/// <summary>
		/// It is invoked without a null check, so a subscriber is needed. Otherwise the call
		/// throws, and youTubeInfo_Exited swallows the exception.
		/// </summary>
		public event System.EventHandler<Youtube.ListEventArgs> YouTubeInfoEnd;
		public event EventHandler VideoResData;

		/// <summary>
		/// For each info query it holds the URL, then either one error line, or the title, the
		/// duration (when the raw list has at least four entries) and the thumbnail URL (when it
		/// has at least three).
		/// </summary>
		public static Dictionary<int,List<string>> Infodata = new Dictionary<int,List<string>>();
			
		
		/// <summary>
		/// YTInfo parses output only while this folder exists, so YoutubeDownload creates it first.
		/// </summary>
		private static void TempFolderCreate()
		{
			if(!Directory.Exists(temp+"\\rensalix"))
			{
				Directory.CreateDirectory(temp+"\\rensalix");
			}
		}
		
		/// <summary>
		/// Quotes one argument for Windows command-line parsing: backslashes before a quote are
		/// doubled and the quote is escaped, and trailing backslashes are doubled so they do not
		/// escape the closing quote. For example, a"b becomes "a\"b", and C:\d\ becomes "C:\d\\". A
		/// null value gives "".
		/// </summary>
		private static string QuoteArgument(string value)
		{
			string text = value ?? "";
			text = Regex.Replace(text, @"(\\*)""", "$1$1\\\"");
			text = Regex.Replace(text, @"(\\+)$", "$1$1");
			return "\"" + text + "\"";
		}
			
		public sealed class AudioFormats
		{
			public static readonly string MP3 = "mp3";
			public static readonly string M4A = "m4a";
			public static readonly string FLAC = "flac";
			public static readonly string VORBIS = "vorbis";
			public static readonly string AAC = "aac";
		}
		
		public sealed class VideoFormats
		{
			public static readonly string MP4 = "mp4";
			public static readonly string FLV = "flv";
			public static readonly string OGG = "ogg";
			public static readonly string WEBM = "webm";
			public static readonly string MKV = "mkv";
			public static readonly string AVI = "avi";
			public static readonly string BEST = "best";
		}
		
		/// <summary>
		/// Only "hu" and "en" are recognized; any other value keeps the current texts. Messages
		/// already stored in YoutubeConvertMSG are not rewritten.
		/// </summary>
		public static void lang(string Language)
		{
			switch (Language) 
			{
				case "hu":
					WaitString = "Várakozik...";
					EndString = "Kész!";
					AlreadyString = "A fájl már letöltve!";
					ErrorString = "Hiba!";
					DownloadString = "Letöltés...";
					DataString = "Adatfolyam...";
					ConvertString = "Konvertálás...";
					break;
				case "en":
					WaitString = "Wait...";
					EndString = "Finished!";
					AlreadyString = "Already downloaded!";
					ErrorString = "Error!";
					DownloadString = "Downloading...";
					DataString = "Data stream...";
					ConvertString = "Encoding...";
					break;
			}
			
		}			
		
		/// <summary>
		/// Starts the cache removal and returns at once, without waiting for the process or reading
		/// its output.
		/// </summary>
		public static void CacheCleanup()
		{
			System.Diagnostics.Process myProcessYT = new System.Diagnostics.Process();
				myProcessYT.StartInfo.FileName = "\""+YoutubePath+"\"";
				myProcessYT.StartInfo.WorkingDirectory = Path.GetDirectoryName(YoutubePath);
				myProcessYT.StartInfo.Arguments = "--rm-cache-dir";
				if(HideCMD)
				{
					myProcessYT.StartInfo.CreateNoWindow = true;
			      	myProcessYT.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				}
				myProcessYT.Start();			
		}
		
		
		/// <summary>
		/// Must be called before a reused process ID can be added again. Remove on a missing key
		/// does nothing, so calling it twice is harmless.
		/// </summary>
		public static void DeleteIDInfo(int ID)
		{
			Infodata.Remove(ID);
			YoutubeConvertMSG.Remove(ID);
			YTIsNoData.Remove(ID);
			YTProgress.Remove(ID);
			YoutubeFilesize.Remove(ID);
			YoutubeConvertInfo.Remove(ID);
			YoutubeDownSpeed.Remove(ID);
			YoutubeRemain.Remove(ID);
			YoutubeDict.Remove(ID);
			DownloadEnd.Remove(ID);
		}
		
		
		/// <summary>
		/// The result arrives asynchronously through youTubeInfo_Exited. If the process fails to
		/// start, the exception is swallowed and no event is raised.
		/// </summary>
		public void VideoInfo(string URL)
		{		
			TempFolderCreate();
			string Thumbnail = "";
			if(IsThumbnail) Thumbnail = "--get-thumbnail ";
			string cim = "-e ";
			string hossz = "--get-duration ";
			try
			{
				System.Diagnostics.Process myProcessYT = new System.Diagnostics.Process();
				myProcessYT.StartInfo.FileName = quote+YoutubePath+quote;
				myProcessYT.StartInfo.WorkingDirectory = Path.GetDirectoryName(YoutubePath);
				myProcessYT.StartInfo.Arguments = cim+hossz+Thumbnail+Certificate+QuoteArgument(URL);
				if(HideCMD)
				{
					myProcessYT.StartInfo.CreateNoWindow = true;
			      	myProcessYT.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				}		
				myProcessYT.StartInfo.UseShellExecute = false;
				myProcessYT.EnableRaisingEvents = true;			
				myProcessYT.StartInfo.RedirectStandardOutput = true;
				myProcessYT.StartInfo.RedirectStandardError = true;
				// Stdout and stderr share one handler, so warnings and errors land in the same
				// list between the data lines, and Information reads them by position.
				myProcessYT.OutputDataReceived += new DataReceivedEventHandler(videoInfo_DataReceived);
				myProcessYT.ErrorDataReceived += new DataReceivedEventHandler(videoInfo_DataReceived); 
				myProcessYT.Exited += new System.EventHandler(youTubeInfo_Exited);			
				myProcessYT.Start();	
	      		List<string> Info = new List<string>();
	      		Info.Add(URL);
	      		// The list is keyed by process ID and starts with the URL. It is added after
	      		// Start and before the output is read, so every line finds its key.
	      		InfoOut.Add(myProcessYT.Id,Info);
				myProcessYT.BeginOutputReadLine();
	      		myProcessYT.BeginErrorReadLine();
			}
			catch{}			
		}
		
		/// <summary>
		/// Only AvailableFormatList is cleared here. AvailableFormats keeps earlier results until a
		/// caller clears it.
		/// </summary>
		public void YoutubeVideoResInfo(string URL)
		{
			AvailableFormatList.Clear();
			try
			{
			System.Diagnostics.Process myProcessYT = new System.Diagnostics.Process();
				myProcessYT.StartInfo.FileName = quote+YoutubePath+quote;
				myProcessYT.StartInfo.WorkingDirectory = Path.GetDirectoryName(YoutubePath);
				myProcessYT.StartInfo.Arguments = "-F "+Certificate+QuoteArgument(URL);
				if(HideCMD)
				{
					myProcessYT.StartInfo.CreateNoWindow = true;
			      	myProcessYT.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				}		
				myProcessYT.StartInfo.UseShellExecute = false;
				myProcessYT.EnableRaisingEvents = true;			
				myProcessYT.StartInfo.RedirectStandardOutput = true;
				myProcessYT.StartInfo.RedirectStandardError = true;
				myProcessYT.OutputDataReceived += new DataReceivedEventHandler(youTubeResInfo_DataReceived);
				myProcessYT.ErrorDataReceived += new DataReceivedEventHandler(youTubeResInfo_DataReceived); 
				myProcessYT.Exited += new System.EventHandler(youTubeResInfo_Exited);			
				myProcessYT.Start();	
				myProcessYT.BeginOutputReadLine();
	      		myProcessYT.BeginErrorReadLine();
			}
			catch{}		
		}
		
		/// <summary>
		/// Unlike the other queries, this one blocks in WaitForExit until the listing process ends,
		/// so Information can read the appended thumbnail right afterwards.
		/// </summary>
		public void YoutubeVideoThumbInfo(string URL)
		{
			InfoThumb.Clear();
			availableThumbs.Clear();
			try
			{
			System.Diagnostics.Process myProcessYT = new System.Diagnostics.Process();
				myProcessYT.StartInfo.FileName = quote+YoutubePath+quote;
				myProcessYT.StartInfo.WorkingDirectory = Path.GetDirectoryName(YoutubePath);
				myProcessYT.StartInfo.Arguments = "--list-thumbnail "+Certificate+QuoteArgument(URL);
				if(HideCMD)
				{
					myProcessYT.StartInfo.CreateNoWindow = true;
			      	myProcessYT.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				}		
				myProcessYT.StartInfo.UseShellExecute = false;
				myProcessYT.EnableRaisingEvents = true;			
				myProcessYT.StartInfo.RedirectStandardOutput = true;
				myProcessYT.StartInfo.RedirectStandardError = true;
				myProcessYT.OutputDataReceived += new DataReceivedEventHandler(youTubeThumbInfo_DataReceived);
				myProcessYT.ErrorDataReceived += new DataReceivedEventHandler(youTubeThumbInfo_DataReceived); 
				myProcessYT.Exited += new System.EventHandler(youTubeThumbInfo_Exited);			
				myProcessYT.Start();	
				myProcessYT.BeginOutputReadLine();
	      		myProcessYT.BeginErrorReadLine();
				myProcessYT.WaitForExit();
			}
			catch{}		
		}
		
		
		private void youTubeThumbInfo_DataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
		{
			try
			{
				// The null end-of-stream marker is stored too; the exit handler skips nulls.
				InfoThumb.Add(e.Data);
			}
			catch(Exception)
			{}
		}	
		
		private void youTubeThumbInfo_Exited(object sender, System.EventArgs e)
		{
			
			for(int i = 0; i < InfoThumb.Count; i++)
			{
				try
				{
				if(InfoThumb[i] != null)
				{
					 if(InfoThumb[i].Contains("height"))
					{
						for(int j = 0; j < InfoThumb.Count; j++)
						{
							if(i < j)
							{
								if(InfoThumb[j] != null)
								{
									if(!InfoThumb[j].Contains("height"))
									{
										if(!InfoThumb[j].Contains(".webp"))
										{
											int adat = InfoThumb[j].IndexOf("http");
											string cut = InfoThumb[j].Substring(adat);
											availableThumbs.Add(cut.Substring(0,cut.IndexOf(".jpg"))+".jpg"); 
										}
									}							}
							}
						}
					}
				}
				}catch(Exception){}
			}
			// Only the first collected URL is added to InfoOut.
			if(availableThumbs.Count > 0)
			{
				InfoOut[thumbID].Add(availableThumbs[0]);
			}	
		}
		
		
		private void videoInfo_DataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
		{
			try
			{
				// A null line marks the end of the stream; empty lines are skipped too. A missing
				// key throws, and the exception is swallowed.
				if(e.Data != null)
				{
					System.Diagnostics.Process p = (System.Diagnostics.Process)sender;
					if(!string.IsNullOrEmpty(e.Data))
				{
					InfoOut[p.Id].Add(e.Data);
				}
				}				
			}
			catch(Exception)
			{}
		}
		
		private void youTubeResInfo_DataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
		{
			try
			{
				AvailableFormatList.Add(e.Data);
			}
			catch(Exception)
			{}
		}
		
		public void YoutubeDownload(string URL, string OutPath, bool registered)
		{
			TempFolderCreate();
			string login = "";
			string videoformat = "";
			string audioformat = "";
			string audioquality = "";
			// OutPath is joined directly with the output template, so it needs a trailing
			// separator to place files inside that folder.
			string outfolder = "--output "+quote+OutPath+"%(title)s.%(ext)s"+quote+" ";
			// Progress updates are asked for as separate lines so the line-based reader sees each
			// one.
			string newline = "--newline ";
			string FFMPEG = "--ffmpeg-location "+quote+FFMpegPath+quote+" ";
			if(registered)
			{
				login = "-u "+QuoteArgument(UserName)+" -p "+QuoteArgument(PassWord)+" ";
			}
			if(OnlyAudio)
			{
				// This clears the shared static VideoFormat, so it must be set again before a
				// later video download.
				VideoFormat = "";
				videoformat = "";
				string cover = "--embed-thumbnail --postprocessor-args "+quote+"-id3v2_version 3"+quote+" ";

				if(AudioCover)
				{
					audioformat = "-x --audio-format " + AudioFormat+" "+cover;
					audioquality = "--audio-quality " + AudioBitrate + " ";
				}
				else
				{
					audioformat = "-x --audio-format " + AudioFormat+" ";
					audioquality = "--audio-quality " + AudioBitrate + " ";				
				}
			}
			else
			{
				if(!OnlyVideo)
				{
					string mergeext = "";
					// A webm extension makes the video plus best-audio download merge into an mkv
					// container.
					if(VideoExt == "webm" || VideoExt == "WEBM")
					{
						mergeext = "--merge-output-format mkv ";
					}
					videoformat = "-f " + VideoFormat + "+bestaudio " + mergeext;
				}
				else
				{
					videoformat = "-f " + VideoFormat+" ";
				}
				
				// With "best", a single combined format is requested and no audio options are
				// added.
				if(VideoFormat == VideoFormats.BEST)
				{
					videoformat = "-f best ";
					audioformat = "";
					audioquality = "";
				}
				
				// For mp4, avi and mkv the -f selection is dropped in favor of recoding. With the
				// defaults, the final arguments are: --newline --recode-video mp4 --audio-format
				// mp3 --audio-quality 128k --ffmpeg-location "<path>" <Certificate>--output
				// "<OutPath>%(title)s.%(ext)s" "<URL>".
				if(VideoFormat == VideoFormats.MP4 || VideoFormat == VideoFormats.AVI || VideoFormat == VideoFormats.MKV)
				{
					videoformat = "--recode-video " + VideoFormat+" ";
					audioformat = "--audio-format " + AudioFormat+" ";
					audioquality = "--audio-quality " + AudioBitrate+" ";
				}

			}
			// In original mode every format and audio option is dropped, leaving only newline,
			// ffmpeg, login, certificate and output options.
			if(IsOriginal)
			{
				videoformat = "";
				audioformat = "";
				audioquality = "";
			}
			try
			{
			System.Diagnostics.Process myProcessYT = new System.Diagnostics.Process();
				myProcessYT.StartInfo.FileName = quote+YoutubePath+quote;
				myProcessYT.StartInfo.WorkingDirectory = Path.GetDirectoryName(YoutubePath);
					myProcessYT.StartInfo.Arguments = newline+videoformat+audioformat+audioquality+FFMPEG+login+Certificate+outfolder+QuoteArgument(URL);
				if(HideCMD)
				{
					myProcessYT.StartInfo.CreateNoWindow = true;
			      	myProcessYT.StartInfo.WindowStyle = ProcessWindowStyle.Hidden;
				}		
				myProcessYT.StartInfo.UseShellExecute = false;
				myProcessYT.EnableRaisingEvents = true;			
				myProcessYT.StartInfo.RedirectStandardOutput = true;
				myProcessYT.StartInfo.RedirectStandardError = true;
				myProcessYT.OutputDataReceived += new DataReceivedEventHandler(myProcess_DataReceived);
				myProcessYT.ErrorDataReceived += new DataReceivedEventHandler(myProcess_DataReceived); 
				myProcessYT.Exited += new System.EventHandler(myProcess_Exited);			
				myProcessYT.Start();	
	      		// Each status dictionary gets an entry keyed by process ID after Start, and the
	      		// output is read only after these Adds. A reused ID throws until DeleteIDInfo
	      		// clears it.
	      		YoutubeDict.Add(myProcessYT.Id,"");
				YoutubeConvertMSG.Add(myProcessYT.Id,WaitString);
				YTDownID = myProcessYT.Id;
				YTProgress.Add(myProcessYT.Id,0.00);
				YoutubeConvertInfo.Add(myProcessYT.Id,"");
				YoutubeDownSpeed.Add(myProcessYT.Id,"");
				YoutubeFilesize.Add(myProcessYT.Id,"");	
				YoutubeRemain.Add(myProcessYT.Id,"");
				YTIsNoData.Add(myProcessYT.Id,false);
				DownloadEnd.Add(myProcessYT.Id,false);
				myProcessYT.BeginOutputReadLine();
	      		myProcessYT.BeginErrorReadLine();
				SWCommands = newline+videoformat+audioformat+audioquality+FFMPEG+outfolder+QuoteArgument(URL);
			}
			catch
			{
			}
			
		}
		
		/// <summary>
		/// The delegate is copied to a local before the null check, so an unsubscribe between the
		/// check and the call cannot leave a null to invoke.
		/// </summary>
		private void YouTubeDataTransfer(int ID)
		{
			EventHandler handler = YouTubeData;
			if (null != handler) handler.Invoke(ID, EventArgs.Empty);
		}
		
		private void YouTubeEnding(int ID)
		{
			EventHandler handler = YouTubeEnd;
			if (null != handler) handler.Invoke(ID, EventArgs.Empty);
		}
		
		
		
		/// <summary>
		/// YouTubeEnd is raised before DownloadEnd and the final message are set, so its handlers
		/// still see the earlier values.
		/// </summary>
		private void myProcess_Exited(object sender, System.EventArgs e)
		{
			System.Diagnostics.Process p = (System.Diagnostics.Process)sender;
			YouTubeEnding(p.Id);
			DownloadEnd[p.Id] = true;
			// A finished "already downloaded" state is kept rather than replaced by the end
			// message, and a failed run shows the error message.
			if(YoutubeConvertMSG[p.Id] != AlreadyString)
			{
				YoutubeConvertMSG[p.Id] = p.ExitCode == 0 ? EndString : ErrorString;
			}
		}
		
		/// <summary>
		/// Each non-empty line replaces the stored latest line, is parsed, and then YouTubeData is
		/// raised, always in that order.
		/// </summary>
		public void myProcess_DataReceived(object sender, System.Diagnostics.DataReceivedEventArgs e)
		{
			string info = e.Data;
			System.Diagnostics.Process p = (System.Diagnostics.Process)sender;
			if(!string.IsNullOrEmpty(info))
			{
				YoutubeDict[p.Id] = info;
				YTInfo(p.Id);
				YouTubeDataTransfer(p.Id);
			}
		}
		
		/// <summary>
		/// The checks run in sequence, and each later match overwrites YoutubeConvertMSG, so for a
		/// line that matches several checks the last one wins. For "[download] 45.3% of 12.34MiB at
		/// 1.23MiB/s ETA 00:07" the results are: remaining "00:07", speed "1.23MiB/s", size
		/// "12.34M" (the split strips only i and B), and progress 45.3.
		/// </summary>
		private static void YTInfo(int ID)
		{
			if(Directory.Exists(temp+"\\rensalix"))
			{
			string convert = "";
			if(YoutubeDict[ID].Length > 0)
			{
				convert = YoutubeDict[ID];
				if(convert.Contains("Warning:"))
				{
					convert = YoutubeDict[ID];
					YoutubeConvertMSG[ID] = ErrorString;
				}
				// YoutubeConvertInfo receives the raw line, unchanged.
				YoutubeConvertInfo[ID] = convert;
			}
				if(convert.Contains("[download]"))
				{
					string remspattern = @"\d{2}:\d{2}";
			        Regex remRegEx = new Regex(remspattern, RegexOptions.IgnoreCase);
			        Match remMatch = remRegEx.Match(convert);
			        string rem = remMatch.ToString();
					YoutubeRemain[ID] = rem;
					
					string speedpattern = @"\d{1,5}\.\d+.?iB\/s";
			        Regex speedRegEx = new Regex(speedpattern, RegexOptions.IgnoreCase);
			        Match speedMatch = speedRegEx.Match(convert);
			        string speed = speedMatch.ToString();
			        YoutubeDownSpeed[ID] = speed;
					
					string sizepattern = @"\d{1,8}\.\d+.?iB";
			        Regex sizeRegEx = new Regex(sizepattern, RegexOptions.IgnoreCase);
			        Match sizeMatch = sizeRegEx.Match(convert);
			        string size = sizeMatch.ToString();
			        if(size != "")
			        {
			        	string[] f = Regex.Split(size, "[\\s,?iB]+");
			        	YoutubeFilesize[ID] = f[0];
			        }
					
			        
					// Up to three integer digits are accepted, so 100.0% is read whole.
					string pattern = @"\d{1,3}\.\d%";
			        Regex rRegEx = new Regex(pattern, RegexOptions.IgnoreCase);
			        Match rMatch = rRegEx.Match(convert);
			        if(rMatch.ToString() != "")
			        {
			        YTIsNoData[ID] = false;
			        string prg = rMatch.ToString().TrimEnd('%');
			        YTProgress[ID] = double.Parse(prg,CultureInfo.InvariantCulture);
			        }
			        // Until a percentage is seen, progress stays 0 and the download is flagged as
			        // having no data.
			        if(YTProgress[ID] == 0.00)
			        {
			        	YTIsNoData[ID] = true;
			        }
					YoutubeConvertMSG[ID] = DownloadString;
				}
				if(convert.StartsWith("[https"))
				{
					YTIsNoData[ID] = true;
					YoutubeConvertMSG[ID] = DataString;
				}
				if(convert.Contains("[ffmpeg]"))
				{
					// During conversion the size is blanked because it no longer describes the
					// output.
					YoutubeFilesize[ID] = "";
					YoutubeConvertMSG[ID] = ConvertString;
				}
				if(convert.Contains("has already been downloaded and merged"))
				{
					YoutubeConvertMSG[ID] = AlreadyString;
				}
				if(convert.Contains("ERROR: This video is only available for registered users."))
				{
					convert = YoutubeDict[ID];
					YoutubeConvertMSG[ID] = ErrorString;
				}
				if(convert.Contains("HTTP Error 404: Not Found"))
				{
					convert = YoutubeDict[ID];
					YoutubeConvertMSG[ID] = ErrorString;
				}
				if(convert.Contains("certificate verify failed"))
				{
					CertError = true;
				}
			}
		}
		
		private void YouTubeInfoEnding()
		{
		}
		
		/// <summary>
		/// Uses the InfoOut list of this process ID. It writes the results into Infodata and the
		/// static VideoName, ThumbnailUrl and VideoDuration fields, then raises YouTubeInfoEnd,
		/// with Error telling whether an error line was stored instead.
		/// </summary>
		private void Information(int ID)
		{
			string URL = "";
			List<string> infos = new List<string>();
			Error = false;
			if(InfoOut.Count > 0)
			{
			URL = InfoOut[ID][0];
			infos.Add(URL);
			// Add throws if Infodata already holds this ID, so DeleteIDInfo must run between
			// reuses.
			Infodata.Add(ID , infos);
				if(InfoOut[ID].Count > 2)
				{
					// An unsupported-URL message at index 2 is stored as the result, and
					// processing stops there.
					if(InfoOut[ID][2].Contains("ERROR: Unsupported URL:"))
					{
						Infodata[ID].Add(InfoOut[ID][2]);
						Error = true;
						YouTubeInfoEnd(this, new ListEventArgs(ID));
						return;
					}
				}
				// Index 1 is read before the null check, so a list holding only the URL throws
				// here. After a leading warning the later WARNING lines are removed, so the title
				// is at index 2 and the thumbnail at 3; an error is the last line.
				if(InfoOut[ID][1].Contains("WARNING:") && InfoOut[ID][1] != null)
				{
					for(int i = InfoOut[ID].Count - 1; i > 1; i--)
					{
						if(InfoOut[ID][i].Contains("WARNING:")) InfoOut[ID].RemoveAt(i);
					}
					if(InfoOut[ID][InfoOut[ID].Count - 1].Contains("ERROR:") && InfoOut[ID][1] != null)
					{
					if(InfoOut[ID][InfoOut[ID].Count - 1].Contains("certificate verify failed"))
					{
						CertError = true;
					}
					Infodata[ID].Add(InfoOut[ID][InfoOut[ID].Count - 1]);
					Error = true;
					YouTubeInfoEnd(this, new ListEventArgs(ID));
					return;
					}
					VideoName = InfoOut[ID][2];
					if(IsThumbnail)
					{
						VideoName = InfoOut[ID][2];
						ThumbnailUrl = InfoOut[ID].Count > 3 ? InfoOut[ID][3] : "";
						if(InfoOut[ID].Count > 4)
						{
							VideoDuration = InfoOut[ID][4];
						}
					}
				}
				else
				{
					if(InfoOut[ID][1].Contains("ERROR:") && InfoOut[ID][1] != null)
					{
					Infodata[ID].Add(InfoOut[ID][1]);
					Error = true;
					YouTubeInfoEnd(this, new ListEventArgs(ID));
					return;
					}
					
					VideoName = InfoOut[ID][1];
					if(IsThumbnail)
					{
						VideoName = InfoOut[ID][1];
						if(InfoOut[ID].Count >= 3)
						{
							// Index 2 counts as a thumbnail only when it is an http or https URL;
							// otherwise ThumbnailUrl keeps its earlier value.
							if(InfoOut[ID][2].StartsWith("http://") || InfoOut[ID][2].StartsWith("https://"))
							{
								if(InfoOut[ID][2].Contains(".webp"))
								{
									thumbID = ID;
									// This runs a blocking listing that fills availableThumbs and
									// writes the first .jpg into InfoOut[thumbID]. If that raises
									// the count to 5, the added entry becomes the thumbnail.
									YoutubeVideoThumbInfo(URL);
									if(InfoOut[ID].Count == 5)
									ThumbnailUrl = InfoOut[ID][4];
								}
								else
								{
									if(InfoOut[ID][2].Contains(".jpg"))
									{
										int endadat = InfoOut[ID][2].IndexOf(".jpg");
										ThumbnailUrl = InfoOut[ID][2].Substring(0,endadat)+".jpg";
									}
									else
									{
										ThumbnailUrl = InfoOut[ID][2];
									}
								}
							}
						}

						if(InfoOut[ID].Count >= 4)
						{
							VideoDuration = InfoOut[ID][3];
						}
					}
				}
				// With four raw entries [URL, title, thumb, duration], Infodata becomes [URL,
				// title, duration, thumb]. With three, it becomes [URL, title, thumb].
				Infodata[ID].Add(VideoName);
				
				if(InfoOut[ID].Count >= 4)
				{
					Infodata[ID].Add(VideoDuration);
				}
				
				if(InfoOut[ID].Count >= 3)
				{
					Infodata[ID].Add(ThumbnailUrl);
				}

			}
			Error = false;
			YouTubeInfoEnd(this, new ListEventArgs(ID));
		}
		
		/// <summary>
		/// Any exception in Information is swallowed here, and in that case YouTubeInfoEnd may not
		/// be raised for the ID.
		/// </summary>
		private void youTubeInfo_Exited(object sender, System.EventArgs e)
		{		
			try
			{
				Information((sender as System.Diagnostics.Process).Id);
			}
			catch(Exception)
			{}
		}
		
		private void OnVideoResData(int ID)
		{
			EventHandler handler = VideoResData;
			if (null != handler) handler.Invoke(ID, EventArgs.Empty);
		}
		
		private void youTubeResInfo_Exited(object sender, System.EventArgs e)
		{
			// ID stays 0 if the sender is not a Process.
			int ID = 0;
			try
			{
				ID = (sender as System.Diagnostics.Process).Id;
			}
			catch(Exception)
			{}

			// Lines after the first "[info]" line, apart from other "[info]" lines, are appended
			// to the static AvailableFormats. AvailableFormatList is emptied when each query starts;
			// AvailableFormats is cleared by the callers.
			for(int j = 0; j < AvailableFormatList.Count; j++)
			{
				try
				{
					if(AvailableFormatList[j] != null)
					{
						if(AvailableFormatList[j].Contains("[info]"))
						{
						for(int i = 0; i < AvailableFormatList.Count; i++)
							{
								if(j < i)
								{
									if(AvailableFormatList[i] != null)
									{
										if(!AvailableFormatList[i].Contains("[info]"))
										{
											AvailableFormats.Add(AvailableFormatList[i]);
										}
										}
								}
							}
							// VideoResData is raised once, at the first "[info]" line. A listing
							// without such a line raises no event.
							OnVideoResData(ID);
							return;
						}
					}
				}
				catch(Exception){}
			}
		}
	}	
}
