/*
 * Resize choices stored in XML as integers 0 to 2, so member order fixes their meaning.
 */
namespace TexturePacking.Entities
{
	public enum TextureResizeMode
	{
		Input,
		Half,
		Quarter
	}
}
