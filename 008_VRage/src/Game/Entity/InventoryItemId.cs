/*
 * Wraps a uint item id so that it can be resolved to a MyInventoryItem by asking a MyInventoryBase
 * to find it, through either the typed interface or the object-based one. Equality, hashing and
 * the exposed comparer all use only the raw id.
 */
using System;
using System.Collections.Generic;
using VRage.Collections;
using VRage.Scene;

namespace VRage.Game.Entity
{
	public struct InventoryItemId : IMyObjectIdentifier<MyInventoryBase, MyInventoryItem>, IMyObjectIdentifier
	{
		[DefaultComparer]
		public static IComparer<InventoryItemId> IdComparer { get; } = new IdRelationalComparer();

		private readonly uint m_id;

		public InventoryItemId(uint id)
		{
			m_id = id;
		}

		public bool TryGetObject(MyInventoryBase container, out MyInventoryItem instance)
		{
			// The lookup runs on every call, and success is simply whether FindItem returned an
			// item.
			instance = container.FindItem(m_id);
			return instance != null;
		}

		bool IMyObjectIdentifier.TryGetObject(object container, out object instance)
		{
			MyInventoryItem instance2;
			// A container that is not a MyInventoryBase makes this cast throw
			// InvalidCastException.
			if (TryGetObject((MyInventoryBase)container, out instance2))
			{
				instance = instance2;
				return true;
			}
			instance = null;
			return false;
		}

		public bool Equals(InventoryItemId other)
		{
			return m_id == other.m_id;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (obj is InventoryItemId)
			{
				InventoryItemId other = (InventoryItemId)obj;
				return Equals(other);
			}
			return false;
		}

		public override int GetHashCode()
		{
			// In an unchecked context, large ids wrap, so 4294967295 hashes to -1.
			return (int)m_id;
		}

		public static bool operator ==(InventoryItemId left, InventoryItemId right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(InventoryItemId left, InventoryItemId right)
		{
			return !left.Equals(right);
		}

		private sealed class IdRelationalComparer : IComparer<InventoryItemId>
		{
			public int Compare(InventoryItemId x, InventoryItemId y)
			{
				// This compares the ids as unsigned numbers, so 4294967295 sorts after 1 even
				// though its hash is negative.
				return x.m_id.CompareTo(y.m_id);
			}
		}
	}
}
