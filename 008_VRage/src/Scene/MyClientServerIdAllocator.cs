/*
 * Hands out random scene object ids whose type tag depends on the side: a server allocates Entity
 * or Group ids, and a client allocates ClientEntity or ClientGroup ids. Any other
 * SceneObjectTypeId gets an Unknown id on both sides.
 */
using System;

namespace VRage.Scene
{
	public class MyClientServerIdAllocator : IMyIdentifierAllocator
	{
		private readonly bool m_isServer;

		public MyClientServerIdAllocator(bool isServer)
		{
			m_isServer = isServer;
		}

		/// <summary>
		/// The hint is ignored; each call asks MyEntityIdentifier for a fresh random id.
		/// </summary>
		public ulong AllocateObjectId(SceneObjectTypeId objectType, ulong? hint = null)
		{
			if (objectType == SceneObjectTypeId.Entity)
			{
				return (ulong)MyEntityIdentifier.AllocateId(m_isServer ? MyEntityIdentifier.ObjectType.Entity : MyEntityIdentifier.ObjectType.ClientEntity, MyEntityIdentifier.AllocationMethod.Random);
			}
			if (objectType == SceneObjectTypeId.Group)
			{
				return (ulong)MyEntityIdentifier.AllocateId(m_isServer ? MyEntityIdentifier.ObjectType.Group : MyEntityIdentifier.ObjectType.ClientGroup, MyEntityIdentifier.AllocationMethod.Random);
			}
			return (ulong)MyEntityIdentifier.AllocateId(MyEntityIdentifier.ObjectType.Unknown, MyEntityIdentifier.AllocationMethod.Random);
		}
	}
}
