/*
 * Presents a set of entities as a read-only collection of their TEntity components. Membership and
 * Count come from the entity set. Each entity is turned into its component through the map when it
 * is enumerated, copied or checked. Add, Clear and Remove all throw InvalidOperationException.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Components;
using VRage.Factory;
using VRage.Game.Components;
using VRage.ModAPI;
using VRage.Game.Entity;
using VRage.ObjectBuilders;
using VRageMath;
using VRage.Library.Collections;
using VRage.Collections;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Groups;
using VRage.Network;

namespace VRage.Scene
{
	public struct EntityNeighborCollection<TEntity> : ICollection<TEntity>, IEnumerable<TEntity> where TEntity : MyEntityComponent
	{
		/// <summary>
		/// Decides which entities belong and supplies Count; lookups here index m_componentMap
		/// directly, so every entity in this set is expected to have an entry in the map.
		/// </summary>
		private readonly HashSetReader<MyEntity> m_entityCollection;
		private readonly Dictionary<MyEntity, TEntity> m_componentMap;

		internal EntityNeighborCollection(HashSetReader<MyEntity> entityCollection, Dictionary<MyEntity, TEntity> componentMap)
		{
			m_componentMap = componentMap;
			m_entityCollection = entityCollection;
		}

		/// <summary>
		/// Walks the entity set and resolves an entity to its component only when Current is read.
		/// </summary>
		public struct Enumerator : IEnumerator<TEntity>
		{
			private HashSet<MyEntity>.Enumerator m_entityCollectionEnumerator;
			private readonly Dictionary<MyEntity, TEntity> m_componentMap;

			public Enumerator(HashSetReader<MyEntity> entityCollectionEnumerator, Dictionary<MyEntity, TEntity> componentMap)
			{
				m_entityCollectionEnumerator = entityCollectionEnumerator.GetEnumerator();
				m_componentMap = componentMap;
			}

			public void Dispose()
			{
				m_entityCollectionEnumerator.Dispose();
			}

			public bool MoveNext()
			{
				return m_entityCollectionEnumerator.MoveNext();
			}

			public void Reset()
			{
				// Rewinding is not supported; create a new enumerator to walk the set again.
				throw new NotSupportedException();
			}

			/// <summary>
			/// Indexes the map with the current entity, so an entity with no map entry makes this
			/// throw KeyNotFoundException.
			/// </summary>
			public TEntity Current { get { return m_componentMap[m_entityCollectionEnumerator.Current]; } }
			object System.Collections.IEnumerator.Current { get { return Current; } }
		}

		private Enumerator GetEnumerator()
		{
			return new Enumerator(m_entityCollection, m_componentMap);
		}

		IEnumerator<TEntity> IEnumerable<TEntity>.GetEnumerator()
		{
			// Casting the struct enumerator to the interface boxes it, and callers then advance
			// that boxed copy.
			return (IEnumerator<TEntity>)GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return (System.Collections.IEnumerator)GetEnumerator();
		}

		public void Add(TEntity item)
		{
			throw new InvalidOperationException("Collection is read only.");
		}

		public void Clear()
		{
			throw new InvalidOperationException("Collection is read only.");
		}

		public bool Contains(TEntity item)
		{
			if (item == null)
			{
				throw new ArgumentNullException(nameof(item));
			}

			// True only when the item's entity is in the set and the map holds this exact
			// component for it; == compares references here because TEntity is constrained to a
			// class.
			return m_entityCollection.Contains(item.Entity) && m_componentMap[item.Entity] == item;
		}

		public void CopyTo(TEntity[] array, int arrayIndex)
		{
			foreach (var item in m_entityCollection)
			{
				// Fills slots in set enumeration order starting at arrayIndex; for example, three
				// entities and arrayIndex 2 fill slots 2, 3 and 4.
				array[arrayIndex++] = m_componentMap[item];
			}
		}

		public bool Remove(TEntity item)
		{
			throw new InvalidOperationException("Collection is read only.");
		}

		public int Count
		{
			get { return m_entityCollection.Count; }
		}

		public bool IsReadOnly
		{
			get { return true; }
		}
	}
}
