/*
 * Assigns a small integer id to each scene object type name and keeps two dictionaries under one
 * lock so that names and ids can be looked up in either direction. The three built-in types are
 * registered as static fields. Later public registrations draw ids from a running counter that
 * skips ids already taken. Equality and hashing use only the integer id. Conversions map the
 * built-in ids to and from the SceneObjectType enum.
 */
using System;
using System.Collections.Generic;
using VRage.Collections;

namespace VRage.Scene
{
	public struct SceneObjectTypeId
	{
		private sealed class IdEqualityComparer : IEqualityComparer<SceneObjectTypeId>
		{
			public bool Equals(SceneObjectTypeId x, SceneObjectTypeId y)
			{
				return x.m_id == y.m_id;
			}

			public int GetHashCode(SceneObjectTypeId obj)
			{
				return obj.m_id;
			}
		}

		[DefaultComparer]
		public static readonly IEqualityComparer<SceneObjectTypeId> Comparer = new IdEqualityComparer();

		private static readonly Dictionary<string, SceneObjectTypeId> SceneObjectTypeIds = new Dictionary<string, SceneObjectTypeId>();

		private readonly int m_id;

		private static int m_runningId;

		/// <summary>
		/// This field is declared after Comparer because static fields initialize in textual order.
		/// The built-in registrations below need both dictionaries to exist before they run.
		/// </summary>
		private static readonly Dictionary<SceneObjectTypeId, string> ObjectTypeNames = new Dictionary<SceneObjectTypeId, string>(Comparer);

		/// <summary>
		/// Id 0 is also the id of default(SceneObjectTypeId), so an uninitialized value compares
		/// equal to Null.
		/// </summary>
		public static readonly SceneObjectTypeId Null = Register("", 0);

		public static readonly SceneObjectTypeId Entity = Register("Entity", 1);

		public static readonly SceneObjectTypeId Group = Register("Group", 2);

		public string Name
		{
			get
			{
				// An unregistered id leaves value at its default, so Name returns null.
				ObjectTypeNames.TryGetValue(this, out var value);
				return value;
			}
		}

		private SceneObjectTypeId(int id)
		{
			m_id = id;
		}

		public override string ToString()
		{
			return Name;
		}

		/// <summary>
		/// Only the three built-in types map across. Any other enum value throws.
		/// </summary>
		public static implicit operator SceneObjectTypeId(SceneObjectType type)
		{
			if (type == SceneObjectType.None)
			{
				return Null;
			}
			if (type == SceneObjectType.Entity)
			{
				return Entity;
			}
			if (type == SceneObjectType.Group)
			{
				return Group;
			}
			throw new ArgumentOutOfRangeException("type");
		}

		/// <summary>
		/// Ids from the public Register have no enum counterpart, so converting them throws.
		/// </summary>
		public static explicit operator SceneObjectType(SceneObjectTypeId type)
		{
			if (type == Null)
			{
				return SceneObjectType.None;
			}
			if (type == Entity)
			{
				return SceneObjectType.Entity;
			}
			if (type == Group)
			{
				return SceneObjectType.Group;
			}
			throw new ArgumentOutOfRangeException("type");
		}

		public bool Equals(SceneObjectTypeId other)
		{
			return m_id == other.m_id;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (obj is SceneObjectTypeId)
			{
				SceneObjectTypeId other = (SceneObjectTypeId)obj;
				return Equals(other);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return m_id;
		}

		public static bool operator ==(SceneObjectTypeId left, SceneObjectTypeId right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(SceneObjectTypeId left, SceneObjectTypeId right)
		{
			return !left.Equals(right);
		}

		private static SceneObjectTypeId Register(string name, int id)
		{
			// The same lock guards both dictionaries, so each pair of additions happens together.
			lock (SceneObjectTypeIds)
			{
				if (SceneObjectTypeIds.ContainsKey(name))
				{
					throw new InvalidOperationException("The provided name is already registered.");
				}
				SceneObjectTypeId sceneObjectTypeId = new SceneObjectTypeId(id);
				// The name is checked first, then the id, so both directions stay one-to-one.
				if (ObjectTypeNames.ContainsKey(sceneObjectTypeId))
				{
					throw new InvalidOperationException($"Cannot force register name {name} with id {id}, that id is already registered.");
				}
				SceneObjectTypeIds.Add(name, sceneObjectTypeId);
				ObjectTypeNames.Add(sceneObjectTypeId, name);
				return sceneObjectTypeId;
			}
		}

		public static SceneObjectTypeId Register(string name)
		{
			lock (SceneObjectTypeIds)
			{
				if (SceneObjectTypeIds.ContainsKey(name))
				{
					throw new InvalidOperationException("The provided name is already registered.");
				}
				SceneObjectTypeId sceneObjectTypeId;
				// The counter starts at 0. On the first call, ids 0, 1 and 2 are already taken by
				// the built-ins, so the loop returns 3 and leaves the counter at 4.
				do
				{
					int id = m_runningId++;
					sceneObjectTypeId = new SceneObjectTypeId(id);
				}
				while (ObjectTypeNames.ContainsKey(sceneObjectTypeId));
				SceneObjectTypeIds.Add(name, sceneObjectTypeId);
				ObjectTypeNames.Add(sceneObjectTypeId, name);
				return sceneObjectTypeId;
			}
		}

		public static bool TryGet(string name, out SceneObjectTypeId id)
		{
			lock (SceneObjectTypeIds)
			{
				if (SceneObjectTypeIds.TryGetValue(name, out id))
				{
					return true;
				}
				// On a miss, id is set to Null rather than left at its default.
				id = Null;
				return false;
			}
		}
	}
}
