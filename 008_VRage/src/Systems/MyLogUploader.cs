/*
 * Uploads crash logs to a remote endpoint. It can also start itself as a separate process to do
 * so. InvokeLogUploader builds a command line from the option constants, and RunUploader in the
 * child process parses that command line back into a URL and file list. RunUploader then lets an
 * optional IErrorReportHandler accept or reject the report and calls UploadLogs. UploadLogs picks
 * one file as the main log by scanning for analytics metadata and attaches the rest as raw bytes.
 * It then posts them in a binary format to the main URL and, if one is given, in an older format
 * to a second URL.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;

using RestSharp;

namespace VRage.Systems
{
	public static class MyLogUploader
	{
		public const string GameIDOption = "--vrage-error-gameid";

		/// <summary>
		/// Error dialog will call when uploading crash logs.
		/// followed by URL 
		/// </summary>
		public const string UploadOption = "--vrage-error-log-upload";
		
		/// <summary>
		/// Url for an older crash log generator.
		/// </summary>
		public const string UploadOptionOld = "--vrage-error-log-upload-old";

		/// <summary>
		/// Close uploader when done.
		/// </summary>
		public const string CloseOnSubmitOption = "--vrage-error-log-auto-close";

		/// <summary>
		/// Path to log to upload.
		/// </summary>
		public const string LogPathOption = "--vrage-error-log-path";

		/// <summary>
		/// Parses the option/value pairs in args. Exits the process with -1 if a URL or path option
		/// has no value. When the handler is null or approves the file list, it uploads and reports
		/// the result back to the handler. exitWhenDone can only be turned on by the command line,
		/// never off.
		/// </summary>
		public static void RunUploader(string[] args, IErrorReportHandler handler = null, bool exitWhenDone = true)
		{
			var files = new List<string>();
			string uploadUrl = null;
			string oldUrl = null;
			for (int i = 0; i < args.Length; ++i)
			{
				if (args[i] == UploadOption)
				{
					if (args.Length == i + 1)
					{
						Console.Error.WriteLine("Missing error reporting target url.");
						Environment.Exit(-1);
					}
					uploadUrl = args[i + 1];
					// Skips the value just consumed, so a URL is not examined as an option on the
					// next pass.
					i++;
				}
				else if (args[i] == UploadOptionOld)
				{
					if (args.Length == i + 1)
					{
						Console.Error.WriteLine("Missing error reporting target url.");
						Environment.Exit(-1);
					}
					oldUrl = args[i + 1];
					i++;
				}
				else if (args[i] == LogPathOption)
				{
					if (args.Length == i + 1)
					{
						Console.Error.WriteLine("Missing value for log path option.");
						Environment.Exit(-1);
					}
					string filePath = args[i + 1];
					if (!File.Exists(filePath))
					{
						Console.Error.WriteLine("Log file \"{0}\" does not exist.", filePath);
						continue;
					}
					files.Add(filePath);
					i++;
				}
				else if (args[i] == CloseOnSubmitOption)
				{
					exitWhenDone = true;
				}
			}

			// Without an upload URL nothing is sent, and the method returns without exiting even
			// when exitWhenDone is set.
			if (uploadUrl == null) return;

			if (files.Count() == 0)
			{
				Console.Error.WriteLine("No log files provided.");
				if (exitWhenDone) Environment.Exit(-1);
			}

			if (handler == null || handler.Handle(files))
			{
				// With no handler the info is the struct default, so its GameID is empty and
				// TrySendLogs refuses the primary upload; only the old-format URL can then
				// succeed.
				ErrorReportAdditionalInfo? reportInfo = handler != null ? new ErrorReportAdditionalInfo?(handler.GetAdditionalInfo()) : null;
				var sent = UploadLogs(files, uploadUrl, oldUrl, reportInfo.GetValueOrDefault());
				if (!sent) Console.Error.WriteLine("Could not upload logs to remote location: {0}", uploadUrl);

				// The handler learns the outcome whether or not the upload worked.
				if (handler != null) handler.OnReportSubmitted(sent, files);
			}

			if (exitWhenDone) Environment.Exit(0);
		}

		/// <summary>
		/// Starts executablePath with arguments that RunUploader can parse, and does not wait for
		/// it to finish.
		/// </summary>
		public static void InvokeLogUploader(string executablePath, IEnumerable<string> files, string destinationUrl, string destinationUrlOld)
		{
			var args = new StringBuilder();

			args.Append($"{UploadOption} \"{destinationUrl}\"");
			if (!string.IsNullOrWhiteSpace(destinationUrlOld))
			{
				args.Append($" {UploadOptionOld} \"{destinationUrlOld}\"");
			}
			// Each path gets its own option, e.g. files a.log and b.log give:
			// --vrage-error-log-path "a.log" --vrage-error-log-path "b.log".
			args.Append($" {string.Join(" ", files.Select(x => string.Format("{0} \"{1}\"", LogPathOption, x)))}");
			args.Append($" {CloseOnSubmitOption}");

			var startInfo = new ProcessStartInfo
			{
				Arguments = args.ToString(),
				FileName = executablePath,
				UseShellExecute = false,
				WindowStyle = ProcessWindowStyle.Hidden,
				RedirectStandardInput = true
			};
			// Standard input is redirected only so it can be closed at once, leaving the child
			// with an empty, already-ended input stream.
			Process.Start(startInfo).StandardInput.Close();
		}

		/// <summary>
		/// Returns true if either destination accepted the upload. Read errors on extra files are
		/// swallowed, but reading the chosen main log is not guarded.
		/// </summary>
		public static bool UploadLogs(IEnumerable<string> files, string destination, string destinationOld, ErrorReportAdditionalInfo additionalInfo)
		{
			var metadata = default(SessionMetadata);
			Tuple<string, string> log = null;
			var additionalFiles = new Dictionary<string, byte[]>();
			foreach (var logPath in files)
			{
				// A file becomes the main log only if it changed the accumulated metadata. A later
				// file that changes it again replaces the earlier choice, which is then not kept
				// as an extra file.
				if (TryExtractMetadataFromLog(logPath, ref metadata))
				{
					string text = File.ReadAllText(logPath);
					log = new Tuple<string, string>(Path.GetFileName(logPath), text);
				}
				else
				{
					string filename = Path.GetFileName(logPath);
					try
					{
						var bytes = File.ReadAllBytes(logPath);
						additionalFiles[filename] = bytes;
					}
					catch { }
				}
			}

			// default to first file
			if (log == null)
			{
				// With no metadata found, the first file is the main log and is dropped from the
				// extras so it is not sent twice.
				var first = files.First();
				var firstKey = Path.GetFileName(first);
				string text = File.ReadAllText(first);
				log = new Tuple<string, string>(Path.GetFileName(first), text);
				additionalFiles.Remove(firstKey);
			}

			var primarySent = TrySendLogs(destination, ref metadata, log, additionalFiles, ref additionalInfo);
			var secondarySent = false;
			if (!string.IsNullOrWhiteSpace(destinationOld))
			{
				// The game ID is appended directly to the old URL, so the old URL must end where
				// the ID belongs.
				secondarySent = TrySendLogsOldFormat(destinationOld + additionalInfo.GameID, ref metadata, log, additionalFiles, additionalInfo.Email, additionalInfo.Feedback);
			}
			return primarySent || secondarySent;
		}

		public struct SessionMetadata
		{
			public string UniqueUserIdentifier;
			public long SessionId;

			/// <summary>
			/// Built once per process, so every use of DEFAULT shares the same random identifier.
			/// </summary>
			public static readonly SessionMetadata DEFAULT = new SessionMetadata { UniqueUserIdentifier = Guid.NewGuid().ToString(), SessionId = 0 };
		}

		private const string UUID_LINE_BEGIN = "Analytics uuid:";
		private const string SESSION_LINE_BEGIN = "Analytics session:";
		/// <summary>
		/// Reads every line and keeps the last "Analytics uuid:" and last parseable "Analytics
		/// session:" value. Returns true only when the result differs from the incoming metadata,
		/// which is then updated. Example: incoming (null, 0) and a line "Analytics session: 42"
		/// give (null, 42) and true.
		/// </summary>
		public static bool TryExtractMetadataFromLog(string logFilePath, ref SessionMetadata metadata)
		{
			var uuid = metadata.UniqueUserIdentifier;
			var session = metadata.SessionId;
			// Scan log file for UUID.
			try
			{
				using (var f = new StreamReader(logFilePath))
				{
					for (var line = f.ReadLine(); line != null; line = f.ReadLine())
					{
						var indexOfUuid = line.IndexOf(UUID_LINE_BEGIN);
						if (indexOfUuid >= 0)
						{
							uuid = line.Substring(indexOfUuid + UUID_LINE_BEGIN.Length).Trim();
						}
						var indexOfSession = line.IndexOf(SESSION_LINE_BEGIN);
						if (indexOfSession >= 0)
						{
							long newSession;
							if (long.TryParse(line.Substring(indexOfSession + SESSION_LINE_BEGIN.Length).Trim(), out newSession))
							{
								session = newSession;
							}
						}
					}
				}
			}
			catch { }

			if (metadata.UniqueUserIdentifier == uuid && metadata.SessionId == session)
			{
				return false;
			}
			metadata.UniqueUserIdentifier = uuid;
			metadata.SessionId = session;
			return true;
		}

		/// <summary>
		/// Sends the main log text, the text of an extra file named VRageRender.log (or an empty
		/// string), and an extra named Minidumps.zip if present. All other extras are ignored.
		/// </summary>
		public static bool TrySendLogsOldFormat(string destination, ref SessionMetadata metadata, Tuple<string, string> log, Dictionary<string, byte[]> additionalFiles, string email, string feedback)
		{
			if (log == null || string.IsNullOrWhiteSpace(log.Item1) || string.IsNullOrWhiteSpace(log.Item2))
			{
				return false;
			}

			string renderLog = "";
			byte[] tempVal;
			if (additionalFiles.TryGetValue("VRageRender.log", out tempVal))
			{
				renderLog = Encoding.UTF8.GetString(tempVal);
			}

			byte[] miniDumps;
			additionalFiles.TryGetValue("Minidumps.zip", out miniDumps);

			try
			{
				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(destination);
				request.Method = "POST";
				request.ContentType = "application/octet-stream";

				using (var requestStream = request.GetRequestStream())
				{
					using (BinaryWriter writer = new BinaryWriter(requestStream))
					{
						// BinaryWriter writes each string as a length-prefixed UTF-8 value, so the
						// receiver reads the fields back in this exact order.
						writer.Write(log.Item2);
						writer.Write(renderLog);
						// The dump is sent as a 4-byte length plus bytes. When it is absent
						// nothing is written, and the stream simply ends after the render log.
						if (miniDumps != null)
						{
							writer.Write(miniDumps.Length);
							writer.Write(miniDumps);
						}
					}
				}

				using (var response = (HttpWebResponse)request.GetResponse())
				{
					if (response.StatusCode == HttpStatusCode.OK)
					{
						return true;
					}
				}
			}
			catch { }

			return false;
		}

		public class MyCrashInfo
		{
			public long SessionID;
			public string ReportVersion = "1.0";
			public string UniqueUserIdentifier = String.Empty;
			public string GameID = String.Empty;
			public string GameVersion = String.Empty;
			public string Feedback = String.Empty;
			public string Email = String.Empty;
			public string ReportType = String.Empty;
		}

		public static bool TrySendLogs(string destination, ref SessionMetadata metadata, Tuple<string, string> log, Dictionary<string, byte[]> additionalFiles, ref ErrorReportAdditionalInfo additionalInfo)
		{
			// A game ID is required here because it goes into the metadata.
			if (log == null || string.IsNullOrWhiteSpace(log.Item1) || string.IsNullOrWhiteSpace(log.Item2) || string.IsNullOrWhiteSpace(additionalInfo.GameID))
			{
				return false;
			}

			try
			{
				var crashMetadata = new MyCrashInfo
				{
					UniqueUserIdentifier = metadata.UniqueUserIdentifier,
					SessionID = metadata.SessionId,
					GameID = additionalInfo.GameID,
					GameVersion = additionalInfo.GameVersion,
					Email = additionalInfo.Email,
					Feedback = additionalInfo.Feedback,
					ReportType = "crash"
				};
				// The field names of MyCrashInfo become the JSON keys the server receives.
				string metadataJson = SimpleJson.SerializeObject(crashMetadata);

				HttpWebRequest request = (HttpWebRequest)WebRequest.Create(destination);
				request.Method = "POST";
				request.ContentType = "application/octet-stream";
				using (var requestStream = request.GetRequestStream())
				{
					using (BinaryWriter writer = new BinaryWriter(requestStream))
					{
						// The stream is a sequence of tagged records: "metadata" with JSON, "log"
						// with name and text, then one "file" record per extra with name, 4-byte
						// length and bytes.
						writer.Write("metadata");
						writer.Write(metadataJson);
						writer.Write("log");
						writer.Write(log.Item1);
						writer.Write(log.Item2);
						foreach (var additionalFile in additionalFiles)
						{
							writer.Write("file");
							writer.Write(additionalFile.Key);
							writer.Write(additionalFile.Value.Length);
							writer.Write(additionalFile.Value);
						}
					}
				}

				using (var response = (HttpWebResponse)request.GetResponse())
				{
					if (response.StatusCode == HttpStatusCode.OK)
					{
						return true;
					}
				}
			}
			catch (WebException e)
			{
				// HttpWebRequest raises WebException for non-success statuses. When a response
				// exists, its status and body are written to standard error before returning.
				var response = e.Response as HttpWebResponse;
				if (response != null)
				{
					Console.Error.WriteLine("Opicka returned the following: {0}", response.StatusCode);

					if (response.ContentLength > 0)
					{
						using (var responseStream = new StreamReader(response.GetResponseStream()))
						{
							Console.Error.WriteLine("{0} - {1}", response.StatusCode, responseStream.ReadToEnd());
						}
					}

					return response.StatusCode == HttpStatusCode.OK;
				}

			}
			catch { }
			return false;
		}
	}
}
