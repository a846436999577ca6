/*
 * Bit flags for collection access; UpdatedContent combines ModifyExistingContent with bit 4.
 */
using System;

namespace TexturePacking.Annotations
{
	[Flags]
	public enum CollectionAccessType
	{
		None = 0,
		Read = 1,
		ModifyExistingContent = 2,
		UpdatedContent = ModifyExistingContent | 4
	}
}
