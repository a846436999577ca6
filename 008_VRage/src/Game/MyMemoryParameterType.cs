/*
 * Byte flags; IN_OUT equals IN | OUT, which is 3, and PARAMETER is the separate bit 4.
 */
namespace VRage.Game
{
	using System;

	[Flags]
	public enum MyMemoryParameterType : byte
	{
		IN = 0x1,
		OUT = 0x2,
		IN_OUT = 0x3,
		PARAMETER = 0x4
	}
}
