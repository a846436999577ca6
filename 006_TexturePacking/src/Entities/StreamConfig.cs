/*
 * Describes one input stream of an output texture: the channel it feeds, the file suffix it is
 * read from, an optional constant default and per-stream processing flags. The channel and
 * source-channel setters adjust each other: an RGB source forces the RGB channel and disables
 * channel choice, raising PropertyChanged for binding.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using TexturePacking.Annotations;

namespace TexturePacking.Entities {
	public class StreamConfig : INotifyPropertyChanged
	{
		/// <summary>
		/// Canonical channel spellings; the Channel setter maps case-insensitive input onto these,
		/// so comparisons with == match.
		/// </summary>
		public static readonly string CHANNEL_RGB = "RGB";
		public static readonly string CHANNEL_GRAYSCALE = "Grayscale";
		public static readonly string CHANNEL_R = "R";
		public static readonly string CHANNEL_G = "G";
		public static readonly string CHANNEL_B = "B";
		public static readonly string CHANNEL_A = "A";
		
		private string channel;
		private string defaultValue;
		private ChannelMode m_sourceChannel;
		private bool channelEnabled;
		
		public string Channel
		{
			get { return channel; }
			set {
				// Unknown or null input leaves the channel null. RGB and Grayscale also clear the
				// default value, while single channels keep it.
				string chnl = null;
				if (value != null)
					switch (value.ToLower())
					{
						case "rgb":
							chnl = CHANNEL_RGB;
							defaultValue = null;
							break;
						case "grayscale":
							chnl = CHANNEL_GRAYSCALE;
							defaultValue = null;
							break;
						case "r":
							chnl = CHANNEL_R;
							break;
						case "g":
							chnl = CHANNEL_G;
							break;
						case "b":
							chnl = CHANNEL_B;
							break;
						case "a":
							chnl = CHANNEL_A;
							break;
					}
				channel = chnl;
			}
		}

		public bool ChannelEnabled
		{
			get { return channelEnabled; }
			set
			{
				channelEnabled = value;
				OnPropertyChanged();
			}
		}

		public int ChannelCount {
			get
			{
				// Only RGB counts as three channels; every other value, null included, counts as
				// one.
				return (channel == CHANNEL_RGB) ? 3 : 1;
			}
		}
		public string SourceChannelName
		{
			get { return m_sourceChannel.ToString(); }
			set
			{
				ChannelMode mode;
				// Null or unparsable names give the enum's zero value. An RGB source writes the
				// field directly, so the default value is left as is.
				m_sourceChannel = (ChannelMode)(value != null && Enum.TryParse(value, out mode) ? mode : default(ChannelMode));
				if (m_sourceChannel == ChannelMode.RGB)
				{
					channel = CHANNEL_RGB;
					ChannelEnabled = false;
				}
				else
					ChannelEnabled = true;
				OnPropertyChanged();
			}
		}
		public ChannelMode SourceChannel
		{
			get { return m_sourceChannel; }
		}

		public string Suffix { get; set; }
		public string DefaultValue {
			get { return defaultValue; }
			// Depends on the current Channel, so Channel must be set first, as the constructor
			// does.
			set {
				if (Channel != CHANNEL_RGB && Channel != CHANNEL_GRAYSCALE)
					defaultValue = value;
				else
					defaultValue = null;
			}
		}
		public bool PremultipliedAlpha { get; set; }
		public bool LinearSpace { get; set; }
		public bool Dilate { get; set; }

		public StreamConfig(
				string streamChannel,
				string suffix,
				string defaultValue = null,
				bool premultipledAlpha = false,
				bool linearSpace = false,
				bool dilate = false,
				ChannelMode? sourceChannel = null)
		{
			Channel = streamChannel;
			Suffix = suffix;
			DefaultValue = null;
			if (Channel != CHANNEL_RGB && Channel != CHANNEL_GRAYSCALE)
				DefaultValue = defaultValue;
			PremultipliedAlpha = premultipledAlpha;
			LinearSpace = linearSpace;
			Dilate = dilate;
			// Applied last, so an RGB source overrides the channel passed in; no source means
			// GRAYSCALE.
			SourceChannelName = sourceChannel.HasValue ? sourceChannel.Value.ToString() : ChannelMode.GRAYSCALE.ToString();
		}

		public StreamConfig Clone()
		{
			// The copy starts with no PropertyChanged subscribers.
			return new StreamConfig(Channel, Suffix, DefaultValue, PremultipliedAlpha, LinearSpace, Dilate, m_sourceChannel);
		}

		public bool IsValid()
		{
			// An empty suffix is allowed but null is not. For example, suffix "", channel "R" and
			// default "300" fails the range check.
			if (Suffix != null && (!String.IsNullOrEmpty(Channel) || m_sourceChannel == ChannelMode.RGB))
			{
				return IsChannelDefaultValueValid();
			}
			return false;
		}

		bool IsChannelDefaultValueValid()
		{
			if (String.IsNullOrEmpty(DefaultValue))
				return true;
			int value;
			return Int32.TryParse(DefaultValue, out value) && value >= 0 && value <= 255;
		}

		#region INotifyPropertyChanged members
		public event PropertyChangedEventHandler PropertyChanged;

		[NotifyPropertyChangedInvocator]
		protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
		{
			// Copying to a local keeps a handler removed after the null check from being invoked
			// as null.
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
		}

		#endregion
	}
}
