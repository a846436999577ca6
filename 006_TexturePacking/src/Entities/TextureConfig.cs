using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Xml;
using TexturePacking.Annotations;

namespace TexturePacking.Entities
{
	
	/// <summary>
	/// Contains necessary information to build the output textures
	/// </summary>
	public class TextureConfig : INotifyPropertyChanged
	{
		#region Static

		// Available formats for compressed textures must be in this dictionary
		// The field is made visible externally
		private static Dictionary<String, String> Formats { get; set; }

		/// <summary>
		/// Initialisation of the available formats for compressed textures
		/// </summary>
		static TextureConfig()
		{    
            Formats = new Dictionary<string, string>();
            string UNORM = "_UNORM";

			Formats.Add("BC1", "BC1" + UNORM);
			Formats.Add("BC1_SRGB", "BC1" + UNORM + "_SRGB");

			Formats.Add("BC2", "BC2" + UNORM);
			Formats.Add("BC2_SRGB", "BC2" + UNORM + "_SRGB");

			Formats.Add("BC3", "BC3" + UNORM);
			Formats.Add("BC3_SRGB", "BC3" + UNORM + "_SRGB");

			Formats.Add("BC4", "BC4" + UNORM);

			Formats.Add("BC7", "BC7" + UNORM);
			Formats.Add("BC7_SRGB", "BC7" + UNORM + "_SRGB");

			Formats.Add("RAW", "RAW");
        }
		#endregion // Static


        /// <summary>
        /// Creator
        /// </summary>
		/// <param name="suffix">Suffix to be added to the name of the output texture files</param>
		/// <param name="compressFormat">Name of the texture format</param>
		public TextureConfig(string suffix, TextureResizeMode? resizeMode, string compressFormat, string width = null, string height = null)
		{
			Suffix = suffix;
			// The flags are only ever set to true here; a null or unknown mode leaves all three
			// false.
			if (resizeMode != null)
			{
				switch (resizeMode)
				{ 
					case TextureResizeMode.Input: ResizeModeInput = true;
						break;
					case TextureResizeMode.Quarter: ResizeModeQuarter = true;
						break;
					case TextureResizeMode.Half: ResizeModeHalf = true;
						break;
				}
			}
			Width = width;
			Height = height;
			CompressFormat = compressFormat;
			Streams = new List<StreamConfig>();
			// A new config starts with one empty stream, so editors always have a row to fill in.
			Streams.Add(new StreamConfig(String.Empty, String.Empty, null, false, false, false, null));
		}

		#region Public Members

		public string Suffix { get; set; }

        /// <summary>
        /// Contains all stream elements (List of <see cref="StreamConfig">StreamConfig</see> elements)
        /// </summary>
        public List<StreamConfig> Streams { get; set; }

        public Boolean ResizeModeInput { get; set; }

        public Boolean ResizeModeHalf { get; set; }

        public Boolean ResizeModeQuarter { get; set; }

        public string Width { get; set; }

        public string Height { get; set; }

        /// <summary>
        /// The field starts as the last inserted value, "RAW", until the constructor overwrites it
        /// with the argument, which may be null.
        /// </summary>
        public string compressFormat = Formats.Values.Last();
        public string CompressFormat
        {
            get
            {
                return compressFormat;
            } 
            set
            {
                // Upper-casing keeps the value matching the upper-case keys of Formats whatever
                // case the user or the XML gave.
                compressFormat = value != null ? value.ToUpper() : null;
            }
        }

        public Boolean IsLinearFormat
        {
            get
            {
                // This throws when CompressFormat is null.
                return !CompressFormat.Contains("_SRGB");
            }
        }

        public string CompressInternalFormat
        {
            get
            {
                // Evaluation can throw, because GetCompressFormat needs a known key and RAW
                // supports only 1 or 4 channels.
                var nchannels = GetChannelCount();
                var format = GetCompressFormat(CompressFormat, nchannels);
                return format;
            }
        }
		
		#endregion


		/// <summary>
		/// Get the name of the compression format after transformation 
		/// (particularly for format that are not compressed texture formats).
		/// </summary>
		/// <param name="format"></param>
		/// <param name="channelCount"></param>
		/// <returns>The name of the internal format (to avoid ambiguity with 
		/// the native API)</returns>
		public static string GetCompressFormat(string format, int channelCount)
		{            
            // Throws KeyNotFoundException when the key is absent, so the name must already be an
            // upper-case key of Formats.
            format = Formats[format];            
            // Only the mapped value "RAW" is replaced; it becomes an uncompressed format chosen
            // from the summed channel count of the streams.
            if (format == "RAW")
            {
                return GetUncompressedFormat(channelCount);
            }
            return format;
		}

		/// <summary>
		/// Retrieve the list of the allowed texture formats.
		/// </summary>
		/// <returns>The list of the allowed texture formats.</returns>
		public static Dictionary<String, String> GetTextureFormats()
		{
			return Formats;
		}

		public static TextureConfig LoadXml(XmlElement element)
		{
			try
			{
				// Load elements
				string suffix = GetXmlInnerText(element, "suffix");
				string width = GetXmlInnerText(element, "width");
				string height = GetXmlInnerText(element, "height");

				string compressFormat = GetXmlInnerText(element, "compression");
				// An unknown compression name is dropped to null here so that IsValid fails later,
				// rather than the load failing.
				if (compressFormat != null && !Formats.ContainsKey(compressFormat.ToUpper()))
				{
					compressFormat = null;
				}
				string makeLinear = GetXmlInnerText(element, "makeLinear");
				bool ml;
				if (makeLinear != null && bool.TryParse(makeLinear, out ml))
				{ 
					if (!ml)
					{
						// makeLinear=false appends "_SRGB", so "BC1" becomes "BC1_SRGB"; a null
						// format becomes just "_SRGB", which IsValid then rejects.
						compressFormat += "_SRGB";
					}
				}

				var resizeModeSt = GetXmlInnerText(element, "resizeMode");
				int resizeModeInt;
				TextureResizeMode? resizeMode = null;
				// Only 0 to 2 map onto TextureResizeMode; an empty or out-of-range value leaves no
				// resize mode, which IsValid rejects.
				if (Int32.TryParse(resizeModeSt, out resizeModeInt) && 
					resizeModeInt >= 0 && resizeModeInt <= 2)
				{
					resizeMode = (TextureResizeMode)resizeModeInt;
				}

				var streams = new List<StreamConfig>();
				foreach (XmlElement streamElement in element.SelectNodes("stream"))
				{
					String suffixSt = streamElement.InnerText;
					// A stream without a channel attribute throws here, and the catch below turns
					// the whole load into null.
					String channelSt = streamElement.Attributes["channel"].Value;
					String def = null;
					if (streamElement.HasAttribute("default"))
					{                    
						def = streamElement.Attributes["default"].Value;
					}
					String premulAlphaSt = null;
					if (streamElement.HasAttribute("premulAlpha"))
					{
						premulAlphaSt = streamElement.Attributes["premulAlpha"].Value;
					}
					bool premulAlpha;
					Boolean.TryParse(premulAlphaSt, out premulAlpha);

					String linearSpaceSt = null;
					if (streamElement.HasAttribute("linearSpace"))
					{
						linearSpaceSt = streamElement.Attributes["linearSpace"].Value;
					}
					bool linearSpace;
					Boolean.TryParse(linearSpaceSt, out linearSpace);

					String dilateSt = null;
					if (streamElement.HasAttribute("dilate"))
					{
						dilateSt = streamElement.Attributes["dilate"].Value;
					}
					bool dilate;
					Boolean.TryParse(dilateSt, out dilate);

					ChannelMode sourceChannel = ChannelMode.GRAYSCALE;
					if (streamElement.HasAttribute("sourceChannel"))
					{
						Enum.TryParse<ChannelMode>(streamElement.Attributes["sourceChannel"].Value, out sourceChannel);
					}
					else
					{
						// When there is no sourceChannel attribute, it is parsed from the channel
						// name; if that fails, TryParse leaves the default GRAYSCALE value.
						Enum.TryParse<ChannelMode>(channelSt, out sourceChannel);
					}
					streams.Add(new StreamConfig(channelSt, suffixSt, def, premulAlpha, linearSpace, dilate, sourceChannel));
				}

				// The object initializer replaces the single empty stream that the constructor
				// always adds.
				return new TextureConfig(suffix, resizeMode, compressFormat, width, height)
				{ Streams = new List<StreamConfig>(streams.Select(s => s.Clone())) };
			}
			catch (Exception)
			{

				// Any parse failure yields null rather than a partially built config, so callers
				// must check for null.
				return null;
			}
		}
		
		public Boolean IsValid()
			{
			if (Suffix != null && !string.IsNullOrEmpty(CompressFormat) &&
			    Formats.ContainsKey(CompressFormat.ToUpper()) && IsDimentionValid() && IsResizeModeValid())
			{
				// Check that there is no error with the streams
				if (Streams.Count(s => !s.IsValid()) == 0)
				{
					//Check that there is no error between streams
					return IsTextureStreamConsistent();
				}
			}
			return false;
		}

		public TextureConfig Clone()
		{
			return new TextureConfig(Suffix, GetResizeMode(), CompressFormat, Width, Height)
				{ Streams = new List<StreamConfig>(Streams.Select(s => s.Clone())) };
		}

		public void AddToXml(XmlElement parentElement)
		{
			XmlDocument doc = parentElement.OwnerDocument;
			XmlElement elt = (XmlElement)parentElement.AppendChild(doc.CreateElement("output_texture"));

			// Add the suffix
			elt.AppendChild(doc.CreateElement("suffix")).InnerText = Suffix;

			// Add the streams
			foreach (StreamConfig sc in Streams)
			{ 
				XmlElement streamElement = doc.CreateElement("stream");
				streamElement.InnerText = sc.Suffix;
				streamElement.SetAttribute("channel", sc.Channel);
				if (!string.IsNullOrEmpty(sc.DefaultValue))
				{
					streamElement.SetAttribute("default", sc.DefaultValue);
				}
				streamElement.SetAttribute("premulAlpha", sc.PremultipliedAlpha.ToString());
				streamElement.SetAttribute("linearSpace", sc.LinearSpace.ToString());
				streamElement.SetAttribute("dilate", sc.Dilate.ToString());
				streamElement.SetAttribute("sourceChannel", sc.SourceChannel.ToString());

				elt.AppendChild(streamElement);
			}

			var resizeMode = GetResizeMode();
			// An absent mode is written as an empty element, and LoadXml reads that back as no
			// mode.
			var resizeModeSt = resizeMode != null ? ((int)resizeMode).ToString() : string.Empty;
			elt.AppendChild(doc.CreateElement("resizeMode")).InnerText = resizeModeSt;

			// Output texture dimensions
			if (!string.IsNullOrEmpty(Width))
			{
				elt.AppendChild(doc.CreateElement("width")).InnerText = Width;
			}
			if (!string.IsNullOrEmpty(Height))
			{ 
				elt.AppendChild(doc.CreateElement("height")).InnerText = Height;
			}

			// Add the compression infomation
			elt.AppendChild(doc.CreateElement("compression")).InnerText = CompressFormat;
		}

		static string GetXmlInnerText(XmlElement element, string name)
		{
			string voidSt = null;
			var node = element.SelectSingleNode(name);
			if (node != null)
			{
				voidSt = node.InnerText;
			}
			return voidSt;
		}

        private TextureResizeMode? GetResizeMode()
        {
			// When several flags are true, Input wins over Half, and Half wins over Quarter.
			if (ResizeModeInput)
			{
				return TextureResizeMode.Input;
			}
			if (ResizeModeHalf)
			{
				return TextureResizeMode.Half;
			}
			if (ResizeModeQuarter)
			{
				return TextureResizeMode.Quarter;
			}
			return null;
        }

        /// <summary>
        /// Checks that all streams point seem consistent.
        /// </summary>
        /// <returns>True if consistent, False if not</returns>
        private Boolean IsTextureStreamConsistent()
        {
            // Every stream needs a channel name; an unknown name throws KeyNotFoundException in
            // the counter below.
            if (Streams.Count == 0 || Streams.Count(s => String.IsNullOrEmpty(s.Channel)) > 0)
                return false;

            var channelCounter = new Dictionary<string,int>();
            channelCounter.Add(StreamConfig.CHANNEL_GRAYSCALE, 0);
            channelCounter.Add(StreamConfig.CHANNEL_RGB, 0);
            channelCounter.Add(StreamConfig.CHANNEL_R, 0);
            channelCounter.Add(StreamConfig.CHANNEL_G, 0);
            channelCounter.Add(StreamConfig.CHANNEL_B, 0);
            channelCounter.Add(StreamConfig.CHANNEL_A, 0);

            foreach (var streamInfo in Streams)
            {
                // Increment the number of channels informations
                channelCounter[streamInfo.Channel] = channelCounter[streamInfo.Channel] + 1;
            }            
            // These cases are empirical and should be checked by the Texture Packager
            if (channelCounter[StreamConfig.CHANNEL_RGB] > 0)
            {
                // RGB(A) only
                // There must have a least an alpha, and the number of streams is correct
                return channelCounter[StreamConfig.CHANNEL_A] > 0 && 
                       channelCounter[StreamConfig.CHANNEL_RGB] + channelCounter[StreamConfig.CHANNEL_A] == Streams.Count;
            }
            else if (channelCounter[StreamConfig.CHANNEL_GRAYSCALE] > 0)
            {
                // Grayscale only
                return channelCounter[StreamConfig.CHANNEL_GRAYSCALE] == Streams.Count;
            }
            else
            {
                // RGBA only
                return channelCounter[StreamConfig.CHANNEL_R] > 0 &&
                       channelCounter[StreamConfig.CHANNEL_G] > 0 &&
                       channelCounter[StreamConfig.CHANNEL_B] > 0 &&
                       channelCounter[StreamConfig.CHANNEL_A] > 0;
            }

        }

		/// <summary>
		/// Check that the <see cref="Width">Width</see> and <see cref="Height">Height</see> Dimensions 
		/// are valid integer, unless they are empty.
		/// </summary>
		/// <returns>True if it is valid</returns>
		private Boolean IsDimentionValid()
		{
			int w;
			int h;
			// Empty means no explicit size, so only non-empty values must parse as Int32.
			return (String.IsNullOrEmpty(Width) || Int32.TryParse(Width, out w)) &&
					(String.IsNullOrEmpty(Height) || Int32.TryParse(Height, out h));
		}

		/// <summary>
		/// Check that at least one resize mode is selected.
		/// </summary>
		/// <returns>True if it is valid</returns>
		private Boolean IsResizeModeValid()
		{
			return ResizeModeInput  || ResizeModeHalf   || ResizeModeQuarter;
		}		
		
		/// <summary>
		/// Count the total number of channels per texture
		/// </summary>
		/// <returns>Total number of channels</returns>
		private int GetChannelCount()
		{
			// Count the number of channels
			int ch = 0;
			foreach (var stream in Streams)
			{
				ch += stream.ChannelCount;
			}
			return ch;
		}

		/// <summary>
		/// RAW textures support only 1 or 4 channels in total; any other count throws.
		/// </summary>
		private static string GetUncompressedFormat(int nchannels)
		{
			switch (nchannels)
			{
				case 1: return "R8_UNORM";
				case 4: return "R8G8B8A8_UNORM";
				default:
					throw new Exception("Unsupported number of channel (" + nchannels + "). Supported only 1 or 4 channels");
			}
		}
	
		#region INotifyPropertyChanged
		/// <summary>
		/// This method is called by the Set accessor of each property.
		/// The CallerMemberName attribute that is applied to the optional propertyName
		/// parameter causes the property name of the caller to be substituted as an argument.
		/// </summary>
		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			var handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}

		public event PropertyChangedEventHandler PropertyChanged;

		#endregion // INotifyPropertyChanged
	}
}
