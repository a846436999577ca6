/*
 * Allocates random Entity, Group or Unknown ids from MyEntityIdentifier with no client/server
 * distinction, through one shared Instance.
 */
using System;

namespace VRage.Scene
{
	public class MyDefaultIdAllocator : IMyIdentifierAllocator
	{
		public static readonly IMyIdentifierAllocator Instance = new MyDefaultIdAllocator();

		/// <summary>
		/// The hint is not used, and any type other than Entity or Group falls through to Unknown.
		/// </summary>
		public ulong AllocateObjectId(SceneObjectTypeId objectType, ulong? hint = null)
		{
			if (objectType == SceneObjectTypeId.Entity)
			{
				return (ulong)MyEntityIdentifier.AllocateId(MyEntityIdentifier.ObjectType.Entity, MyEntityIdentifier.AllocationMethod.Random);
			}
			if (objectType == SceneObjectTypeId.Group)
			{
				return (ulong)MyEntityIdentifier.AllocateId(MyEntityIdentifier.ObjectType.Group, MyEntityIdentifier.AllocationMethod.Random);
			}
			return (ulong)MyEntityIdentifier.AllocateId(MyEntityIdentifier.ObjectType.Unknown, MyEntityIdentifier.AllocationMethod.Random);
		}
	}
}
