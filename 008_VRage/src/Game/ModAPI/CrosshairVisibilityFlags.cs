using System;

namespace VRage.Game.ModAPI
{
	/// <summary>
	/// Used for info whether to overwrite hint's text and/or display icons, does not affect visibility itself
	/// </summary>
	[Flags]
	public enum CrosshairVisibilityFlags
	{
		/// <summary>
		/// Don't overwrite hint's text nor display icons
		/// </summary>
		None = 0,
		/// <summary>
		/// Allow visibility of the crosshair, but don't overwrite hint's text
		/// </summary>
		Icons = 1,
		/// <summary>
		/// Allow visibility of hint's text, overwrite it and set it the custom text, but don't display icons
		/// </summary>
		Text = 2,
		/// <summary>
		/// Allow visibility of both crosshair icons, hint's text and overwrite it with custom text
		/// </summary>
		IconsAndText = Icons | Text,
	}
}
