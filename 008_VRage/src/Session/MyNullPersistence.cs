/*
 * A do-nothing scene persistence that accepts no entities or groups, keeps no state and returns
 * null for every lookup, shared through the static Instance.
 */
using VRage.Game.Entity;
using VRage.Scene;

namespace VRage.Session
{
	public class MyNullPersistence : IMyScenePersistence
	{
		public static MyNullPersistence Instance = new MyNullPersistence();

		public bool AddEntity(MyEntity entity)
		{
			return false;
		}

		public void RemoveEntity(MyEntity entity)
		{
		}

		public IMyPersistenceComponent GetEntityPersistence(MyEntity entity)
		{
			return null;
		}

		public bool SetForGroup(MyGroup group, IMyPersistenceComponent persistence)
		{
			return false;
		}

		public void RemoveGroup(MyGroup group)
		{
		}

		public IMyPersistenceComponent GetGroupPersistence(MyGroup group)
		{
			return null;
		}
	}
}
