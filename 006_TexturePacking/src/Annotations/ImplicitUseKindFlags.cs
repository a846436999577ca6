/*
 * Bit flags describing how a member is used implicitly.
 */
using System;

namespace TexturePacking.Annotations
{
	[Flags]
	public enum ImplicitUseKindFlags
	{
		/// <summary>
		/// Default is 1 | 2 | 4 = 7, leaving out the bit 8 kind.
		/// </summary>
		Default = Access | Assign | InstantiatedWithFixedConstructorSignature,

		Access = 1,

		Assign = 2,

		InstantiatedWithFixedConstructorSignature = 4,

		InstantiatedNoFixedConstructorSignature = 8
	}
}
