/*
 * Bit helpers for EntityFlags.
 */
using VRage.Components;

namespace VRage.Scene
{
	public static class MyEntityFlagsExtensions
	{
		/// <summary>
		/// Returns the changed value; the receiver is a copy, so the caller must assign the result.
		/// </summary>
		public static EntityFlags Set(this EntityFlags self, EntityFlags flags, bool value)
		{
			if (value)
			{
				self |= flags;
			}
			else
			{
				self &= ~flags;
			}
			return self;
		}

		/// <summary>
		/// With flags of zero, AllSet returns true and AnySet returns false.
		/// </summary>
		public static bool AllSet(this EntityFlags self, EntityFlags flags)
		{
			return (self & flags) == flags;
		}

		public static bool AnySet(this EntityFlags self, EntityFlags flags)
		{
			return (self & flags) != 0;
		}
	}
}
