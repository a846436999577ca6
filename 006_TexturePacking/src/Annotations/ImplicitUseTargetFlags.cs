/*
 * Bit flags for targets; WithMembers is Itself | Members = 3.
 */
using System;

namespace TexturePacking.Annotations
{
	[Flags]
	public enum ImplicitUseTargetFlags
	{
		Default = Itself,

		Itself = 1,

		Members = 2,

		WithMembers = Itself | Members
	}
}
