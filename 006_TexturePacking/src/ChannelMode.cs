/*
 * Source channels; TextureConfig.LoadXml parses these by name, falling back to GRAYSCALE when
 * parsing fails.
 */
namespace TexturePacking
{
	public enum ChannelMode
	{
		GRAYSCALE,
		RGB,
		R,
		G,
		B,
		A
	}
}
