using System;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace TexturePacking.Utils
{
	/// <summary>
	/// Starts a tool with its output lines and exit sent to the caller's handlers. Tool paths such
	/// as "Tools\texconv.exe" are found beside the application; on Linux the tool runs under mono.
	/// </summary>
	public class ProcessHelper
	{
		private Action<string> m_message;
		private DataReceivedEventHandler m_output;
		private DataReceivedEventHandler m_error;
		private EventHandler m_exited;

		public ProcessHelper(Action<string> message, DataReceivedEventHandler output, DataReceivedEventHandler error, EventHandler exited)
		{
			m_message = message;
			m_output = output;
			m_error = error;
			m_exited = exited;
		}

		/// <summary>
		/// The exit handler gets the Process as sender, after its output has been read. A tool that
		/// cannot start is reported and ends as an exit.
		/// </summary>
		public void StartProcess(string fileName, string arguments, string workingDirectory)
		{
			var path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, fileName.Replace('\\', Path.DirectorySeparatorChar));
			var info = new ProcessStartInfo(path, arguments)
			{
				WorkingDirectory = Directory.Exists(workingDirectory) ? workingDirectory : AppDomain.CurrentDomain.BaseDirectory,
				UseShellExecute = false,
				CreateNoWindow = true,
				RedirectStandardOutput = true,
				RedirectStandardError = true
			};
			if (Environment.OSVersion.Platform == PlatformID.Unix)
			{
				info.FileName = "mono";
				info.Arguments = "\"" + path + "\" " + arguments;
			}
			m_message(info.FileName + " " + info.Arguments);

			var process = new Process { StartInfo = info };
			process.OutputDataReceived += m_output;
			process.ErrorDataReceived += m_error;
			try
			{
				process.Start();
			}
			catch (Exception e)
			{
				m_message("ERROR: cannot start " + path + ": " + e.Message);
				m_exited(process, EventArgs.Empty);
				return;
			}
			process.BeginOutputReadLine();
			process.BeginErrorReadLine();
			// WaitForExit also waits for the last output lines.
			Task.Run(() =>
			{
				process.WaitForExit();
				m_exited(process, EventArgs.Empty);
			});
		}
	}
}
