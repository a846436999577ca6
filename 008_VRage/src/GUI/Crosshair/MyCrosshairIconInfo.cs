/*
 * Describes one icon drawn with the crosshair: which icon by subtype hash, where it sits relative
 * to the crosshair, and factors that scale its size and alpha.
 */
using VRage.Game.ModAPI;
using VRage.Utils;

namespace VRage.GUI.Crosshair
{
	public struct MyCrosshairIconInfo
	{
		public enum IconPosition
		{
			Center,
			TopLeftCorner,
			TopRightCorner,
			BelowCrosshair,
			AboveCrosshair
		}

		public MyStringHash SubtypeName;

		public float SizeMultiplier;

		public IconPosition Position;

		public float AlphaMultiplier;

		public CrosshairVisibilityFlags CrosshairVisibilityFlags;

		public MyCrosshairIconInfo(MyStringHash subtypeName, IconPosition position = IconPosition.TopLeftCorner, float alphaMultiplier = 1f, float sizeMultiplier = 1f)
		{
			SizeMultiplier = sizeMultiplier;
			SubtypeName = subtypeName;
			Position = position;
			AlphaMultiplier = alphaMultiplier;
			// The constructor always sets only the Icons flag; any other visibility flags must be
			// assigned after construction.
			CrosshairVisibilityFlags = CrosshairVisibilityFlags.Icons;
		}
	}
}
