/*
 * Read-only identity id, plus the id of the entity it controls.
 */
using VRageMath;

namespace VRage.Game.ModAPI
{
	public interface IMyIdentity
	{
		long IdentityId
		{
			get;
		}

		long ControlledEntityId
		{
			get;
		}
	}
}
