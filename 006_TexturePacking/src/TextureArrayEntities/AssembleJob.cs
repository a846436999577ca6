using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using TexturePacking.Entities;
using TexturePacking.Utils;

namespace TexturePacking.TextureArrayEntities
{
	/// <summary>
	/// Runs texassemble on dropped images with the assembler window's settings. The images are
	/// taken in the given order (cube faces +X, -X, +Y, -Y, +Z, -Z), and the output goes to the
	/// local output folder as the first image's base name plus the mode, e.g. "sky_Cube.dds".
	/// </summary>
	public class AssembleJob
	{
		public string OutputFile { get; private set; }

		public event NewMessageEventHandler Message;

		public event NewMessageEventHandler ErrorMessage;

		public event EventHandler Finished;

		private string m_arguments;

		/// <summary>
		/// The image-count rule of each mode, as the assembler window's captions give it.
		/// </summary>
		public static bool HasValidImageCount(AssemblerMode mode, int count)
		{
			switch (mode)
			{
				case AssemblerMode.Cube: return count == 6;
				case AssemblerMode.CubeArray: return count > 0 && count % 6 == 0;
				default: return count >= 2;
			}
		}

		/// <summary>
		/// A null or 0 size keeps the first image's; format is a key of
		/// TextureConfig.GetTextureFormats(), or null for no compression.
		/// </summary>
		public AssembleJob(List<string> files, AssemblerMode mode, int? width, int? height, int mipmapsCount, string format, bool isInputLinear)
		{
			var outputPath = Path.Combine(Directory.GetCurrentDirectory(), MySettingsProvider.Instance.LocalSettings.OutputFilePath ?? "Output");
			Directory.CreateDirectory(outputPath);
			var name = Path.GetFileNameWithoutExtension(files[0]);
			var cut = name.LastIndexOf('_');
			OutputFile = Path.Combine(outputPath, (cut > 0 ? name.Substring(0, cut) : name) + "_" + mode + ".dds");

			m_arguments = mode.ToString().ToLower() + " -nologo -y";
			if (width > 0) m_arguments += " -w " + width;
			if (height > 0) m_arguments += " -h " + height;
			m_arguments += " -m " + mipmapsCount;
			m_arguments += " -f " + (format != null ? TextureConfig.GetCompressFormat(format, 4) : "R8G8B8A8_UNORM");
			if (!isInputLinear) m_arguments += " -srgb";
			m_arguments += " -o \"" + OutputFile + "\" " + string.Join(" ", files.Select(f => "\"" + f + "\""));
		}

		public void Start()
		{
			File.Delete(OutputFile);
			var helper = new ProcessHelper(Send, (s, e) => Send(e.Data), (s, e) => Send(e.Data), Process_Exited);
			helper.StartProcess(Profile.TOOL_ASSEMBLE, m_arguments, MySettingsProvider.Instance.Active.ToolsPath);
		}

		private void Process_Exited(object sender, EventArgs e)
		{
			((Process)sender).Close();
			if (!File.Exists(OutputFile))
			{
				if (ErrorMessage != null) ErrorMessage(this, new NewMessageEventArgs { Content = "Fatal Error! " + OutputFile + " was not assembled." });
			}
			else if (Finished != null)
			{
				Finished(this, EventArgs.Empty);
			}
		}

		private void Send(string message)
		{
			if (!string.IsNullOrEmpty(message) && Message != null) Message(this, new NewMessageEventArgs { Content = message });
		}
	}
}
