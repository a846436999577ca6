/*
 * Keeps a registry of entities and of the groups that link them, and drives their lifecycle.
 * Entities are created or loaded, registered by id, activated into the top-level set and
 * persistence, and later queued for destruction that ProcessPendingOperations flushes. Groups are
 * graphs of one group type. Through m_entityToGroup each entity maps to at most one group per
 * type, and Union, Link, Unlink and Disconnect keep that index, the group data, persistence,
 * replication and change events in step. Loading fills a borrowed staging scene and merges it in.
 * Group changes are bracketed by BeginGroupOperation and EndGroupOperationAndCheck.
 */
#define GROUP_CONSISTENCY_CHECKS

using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using VRage.Collections;
using VRage.Components;
using VRage.Core;
using VRage.Engine;
using VRage.Factory;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Library.Collections;
using VRage.Logging;
using VRage.Session;
using VRage.Network;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Scene;
using VRage.Utils;
using VRage.Serialization;

namespace VRage.Scene
{
	/// <summary>
	/// A scene contains a list of entities to be updated and handled as a group.
	/// </summary>
	public class MyScene : IDisposable, IMyEventProxy, IMyEventOwner, IComponentContainer
	{
		/// <summary>
		/// Static registry of every constructed scene. The constructor adds to it and Dispose
		/// removes from it, each while locking the set itself.
		/// </summary>
		private static readonly HashSet<MyScene> m_scenes = new HashSet<MyScene>();

		/// <summary>
		/// Every registered entity keyed by id, children included. m_topLevelEntities below holds
		/// only ids of parentless, activated entities, and both collections are accessed under the
		/// m_entities lock.
		/// </summary>
		private readonly Dictionary<EntityId, MyEntity> m_entities = new Dictionary<EntityId, MyEntity>(EntityId.Comparer);
		private readonly HashSet<EntityId> m_topLevelEntities = new HashSet<EntityId>(EntityId.Comparer);

		/// <summary>
		/// Reverse index: group type, then entity id, then the id of the group of that type that
		/// holds the entity. AddGroup and the merge path key it by the group's runtime type, while
		/// GetGroup looks it up by typeof(TGroup), so lookups match only the exact type. Guarded by
		/// the m_groups lock.
		/// </summary>
		private readonly Dictionary<Type, Dictionary<EntityId, GroupId>> m_entityToGroup = new Dictionary<Type, Dictionary<EntityId, GroupId>>();
		private readonly Dictionary<GroupId, MyGroup> m_groups = new Dictionary<GroupId, MyGroup>(GroupId.Comparer);
		/// <summary>
		/// One manager per group type, created on first request by GetGroupManager and guarded by
		/// its own lock.
		/// </summary>
		private readonly Dictionary<Type, MyGroupManager> m_groupManagers = new Dictionary<Type, MyGroupManager>();

		/// <summary>
		/// Two-sided queues. Callers enqueue on the write side, and CloseQueued and ActivateQueued
		/// swap the sides under the m_entities lock before processing the readable side.
		/// </summary>
		private BufferedQueue<MyEntity> m_entitiesToDestroy;
		private BufferedQueue<MyEntity> m_entitiesToActivate;

		// Group consistency check is used to validate that all operations on the group will result in a valid graph.
		// Currently it is used during debugging.
		#region Group Consistency Check
		private int m_groupOperationCounter;
		/// <summary>
		/// Operations recorded since the last EndGroupOperationAndCheck. Record creates the list on
		/// first use, and its contents are logged only when a consistency check fails.
		/// </summary>
		private List<OperationRecord> m_groupOperations;

		/// <summary>
		/// A counter rather than a flag, so group operations can nest. Only the call that brings it
		/// back to zero runs a check.
		/// </summary>
		internal void BeginGroupOperation()
		{
			++m_groupOperationCounter;
		}

		/// <summary>
		/// Decrements without any check. Merge and the empty-group exit of LoadGroup use this where
		/// no validation is wanted.
		/// </summary>
		private void EndGroupOperation()
		{
			--m_groupOperationCounter;
		}

		/// <summary>
		/// Example: Begin takes the counter to 1 and a nested Begin to 2. The inner end drops it to
		/// 1 and checks nothing; the outer end drops it to 0 and validates the given group. On
		/// failure every recorded operation and the current stack trace are logged at Critical
		/// severity.
		/// </summary>
		internal void EndGroupOperationAndCheck(MyGroup instance)
		{
			EndGroupOperation();

			if (m_groupOperationCounter == 0 && !CheckGroupConsistency(instance))
			{
				// Useful debug information in case this fails.
				if (m_groupOperations != null)
				{
					using (Log.OpenBlock("Group operation resulted in a inconsistent state."))
					{
						foreach (var op in m_groupOperations)
						{
							Log.Log(LogSeverity.Critical, op.ToString());
						}

						Log.Log(LogSeverity.Critical, new StackTrace(fNeedFileInfo: true));
					}
				}
			}

			// Cleared on every call, nested ones included, so a dump covers only the operations
			// recorded since the previous end.
			m_groupOperations?.Clear();
		}

		/// <summary>
		/// The Conditional attribute drops every call to this method unless
		/// GROUP_CONSISTENCY_CHECKS is defined, and the #define at the top of the file defines it.
		/// Appends happen under the m_groups lock.
		/// </summary>
		[Conditional("GROUP_CONSISTENCY_CHECKS")]
		private void Record(in OperationRecord record)
		{
			lock (m_groups)
			{
				if (m_groupOperations == null)
					m_groupOperations = new List<OperationRecord>();

				m_groupOperations.Add(record);
			}
		}

		/// <summary>
		/// Whole-scene check with no main instance, compiled in under the same symbol as Record.
		/// </summary>
		[Conditional("GROUP_CONSISTENCY_CHECKS")]
		private void DebugCheckGroupConsistency()
		{
			CheckGroupConsistency();
		}

		// Holds information about a group operation.
		// Useful for debugging (it enables logging of group operations).
		internal enum GroupOperation
		{
			/// <summary>
			/// Vertex operations add or remove one member. The edge kinds differ by plain,
			/// data-carrying and multi links. Merge and Split concern two whole groups.
			/// </summary>
			AddVertex, RemoveVertex,
			AddEdge, AddDataEdge, RemoveEdge, AddMultiEdge, RemoveMultiEdge,
			Merge, Split
		}

		// Record for a single operation, for logging purposes.
		private struct OperationRecord
		{
			/// <summary>
			/// Other is set only by the Merge and Split factories. It names the absorbed group or
			/// the newly split group.
			/// </summary>
			public GroupId Group;
			public GroupId Other;
			/// <summary>
			/// Boxed entity or component. VertexRight is set only for edge operations.
			/// </summary>
			public object VertexLeft;
			public object VertexRight;

			/// <summary>
			/// GroupType is the static TGroup argument, or MyGroup for Merge and Split.
			/// InterfaceType is the closed group interface whose generic arguments ToString reads.
			/// DataType is the payload's runtime type, or null when the payload is null.
			/// </summary>
			public Type GroupType;
			public Type InterfaceType;
			public Type DataType;

			public GroupOperation Type;

			/// <summary>
			/// Chaining to this() zero-initialises every field, so each factory below sets only the
			/// fields its operation uses.
			/// </summary>
			public OperationRecord(GroupOperation type, Type groupType) : this()
			{
				GroupType = groupType;
				Type = type;
			}

			public static OperationRecord Split(MyGroup original, MyGroup splitTo)
			{
				return new OperationRecord(GroupOperation.Split, typeof(MyGroup)) { Group = original.Id, Other = splitTo.Id };
			}

			public static OperationRecord Merge(MyGroup original, MyGroup mergeFrom)
			{
				return new OperationRecord(GroupOperation.Merge, typeof(MyGroup)) { Group = original.Id, Other = mergeFrom.Id };
			}

			public static OperationRecord AddEntity<TGroup, TObject>(TGroup group, TObject entity) where TGroup : MyGroup, IMyGroup<TObject> where TObject : IMyObject
			{
				return new OperationRecord(GroupOperation.AddVertex, typeof(TGroup))
				{
					Group = group.Id,
					VertexLeft = entity,
					InterfaceType = typeof(IMyGroup<TObject>)
				};
			}

			public static OperationRecord RemoveEntity<TGroup, TObject>(TGroup group, TObject entity) where TGroup : MyGroup, IMyGroup<TObject> where TObject : IMyObject
			{
				return new OperationRecord(GroupOperation.RemoveVertex, typeof(TGroup)) { Group = group.Id, VertexLeft = entity, InterfaceType = typeof(IMyGroup<TObject>) };
			}

			public static OperationRecord AddLink<TGroup, TObject>(TGroup group, TObject left, TObject right) where TGroup : MyGroup, IMyGroup<TObject> where TObject : IMyObject
			{
				return new OperationRecord(GroupOperation.AddEdge, typeof(TGroup))
				{
					Group = group.Id,
					VertexLeft = left,
					VertexRight = right,
					InterfaceType = typeof(IMyGroup<TObject>)
				};
			}

			public static OperationRecord RemoveLink<TGroup, TObject>(TGroup group, TObject left, TObject right) where TGroup : MyGroup, IMyGroup<TObject> where TObject : IMyObject
			{
				return new OperationRecord(GroupOperation.RemoveEdge, typeof(TGroup))
				{
					Group = group.Id,
					VertexLeft = left,
					VertexRight = right,
					InterfaceType = typeof(IMyGroup<TObject>)
				};
			}

			public static OperationRecord AddDataLink<TGroup, TObject, TLink>(TGroup group, TObject left, TObject right, TLink link) where TGroup : MyGroup, IMyGroup<TObject, TLink> where TObject : IMyObject
			{
				return new OperationRecord(GroupOperation.AddDataEdge, typeof(TGroup))
				{
					Group = group.Id,
					VertexLeft = left,
					VertexRight = right,
					InterfaceType = typeof(IMyGroup<TObject, TLink>),
					DataType = link?.GetType()
				};
			}

			public static OperationRecord AddMultiLink<TGroup, TObject, TLink>(TGroup group, TObject left, TObject right, TLink link) where TGroup : MyGroup, IMyGroupMultiLink<TObject, TLink> where TObject : IMyObject
			{
				return new OperationRecord(GroupOperation.AddMultiEdge, typeof(TGroup))
				{
					Group = group.Id,
					VertexLeft = left,
					VertexRight = right,
					InterfaceType = typeof(IMyGroupMultiLink<TObject, TLink>),
					DataType = link?.GetType()
				};
			}

			public static OperationRecord RemoveMultiLink<TGroup, TObject, TLink>(TGroup group, TObject left, TObject right, TLink link) where TGroup : MyGroup, IMyGroupMultiLink<TObject, TLink> where TObject : IMyObject
			{
				return new OperationRecord(GroupOperation.RemoveMultiEdge, typeof(TGroup))
				{
					Group = group.Id,
					VertexLeft = left,
					VertexRight = right,
					InterfaceType = typeof(IMyGroupMultiLink<TObject, TLink>),
					DataType = link?.GetType()
				};
			}

			/// <summary>
			/// Argument 0 is the object type and argument 1 the link type. ToString calls
			/// ObjectType only for vertex and edge records, which always set InterfaceType, and
			/// calls LinkType only for the data and multi kinds, whose interfaces have two
			/// arguments.
			/// </summary>
			private string ObjectType() => InterfaceType.GetGenericArguments()[0].Name;
			private string LinkType() => InterfaceType.GetGenericArguments()[1].Name;

			/// <summary>
			/// Prints group type name, group id and operation, then details for that kind. A
			/// multi-edge record appends the object type, the pair in parentheses, then "with", the
			/// link type and the payload type name or "null". Merge and Split append Other with no
			/// separator.
			/// </summary>
			public override string ToString()
			{
				var str = new System.Text.StringBuilder();
				str.AppendFormat("{0} {1} {2}", GroupType.Name, Group, Type);

				switch (Type)
				{
					case GroupOperation.AddVertex:
					case GroupOperation.RemoveVertex:
						str.AppendFormat(" {0} {1}", ObjectType(), VertexLeft);
						break;
					case GroupOperation.AddEdge:
					case GroupOperation.RemoveEdge:
					case GroupOperation.AddDataEdge:
					case GroupOperation.AddMultiEdge:
					case GroupOperation.RemoveMultiEdge:
						str.AppendFormat(" {0} ({1}, {2})", ObjectType(), VertexLeft, VertexRight);
						if (Type == GroupOperation.AddDataEdge || Type == GroupOperation.AddMultiEdge || Type == GroupOperation.RemoveMultiEdge)
						{
							str.AppendFormat(" with {0} {1}", LinkType(), DataType?.Name ?? "null");
						}
						break;
					case GroupOperation.Merge:
					case GroupOperation.Split:
						str.Append(Other);
						break;
				}

				return str.ToString();
			}
		}

		/// <summary>
		/// Checks internal group data structures for consistency.
		/// </summary>
		/// <param name="mainInstance">Main instance to check.</param>
		/// <returns>Whether the structures were consistent or not.</returns>
		public bool CheckGroupConsistency(MyGroup mainInstance = null)
		{
			// Mid-operation the graph may be half updated, so it is reported as consistent until
			// the outermost operation ends.
			if (m_groupOperationCounter > 0)
				return true;

			// A group whose Scene is null counts as consistent and skips both its own check and
			// the back-reference pass.
			bool result = mainInstance?.Scene == null || mainInstance.CheckConsistency();

			if (mainInstance != null)
			{
				if (mainInstance.Scene != null)
				{
					// Check for correct back references.
					var map = GetEntityGroupMap(mainInstance.GetType(), false);
					if (map == null)
					{
						result = false;
						Log.Error($"Group {mainInstance} is in scene containing entities but there is no entity map for that group type.");
					}
					else
					{
						foreach (var e in mainInstance.Entities)
						{
							if (!map.TryGetValue(e.Id, out var group) || group != mainInstance.Id)
							{
								result = false;
								Log.Error($"Group {mainInstance} contains entity {e} that is either not mapped or mapped to a different group on the scene index.");
							}
						}
					}
				}
			}
			else
			{
				// Checks one direction only: each index entry must point at a registered entity
				// and a registered group that contains it.
				foreach (var mapByType in m_entityToGroup)
				{
					foreach (var link in mapByType.Value)
					{
						// Check for existence of group and entity.
						MyEntity entity;
						if (!TryGetEntity(link.Key, out entity))
						{
							Log.Error($"Entity {entity}, mapped to group {mapByType.Key:S}:{link.Value}, is not in scene.");
							result = false;
						}
						else if (!TryGetGroup(link.Value, out var group))
						{
							Log.Error($"Group {mapByType.Key:S}:{link.Value}, containing entity {entity}, is not in scene.");
							result = false;
						}
						else if (!group.Contains(entity))
						{
							Log.Error($"Entity {entity}, mapped to group {group}, but the group does not contain it.");
							result = false;
						}
					}
				}
			}

			return result;
		}
		#endregion

		#region Properties

		/// <summary>
		/// Name of the scene.
		/// </summary>
		public string Name { get; }

		/// <summary>
		/// Whether the scene is used for staging. Staging scenes do not participate in update cycle.
		/// </summary>
		public bool Staging { get; }

		/// <summary>
		/// Scene's session, which handles saving and loading logic.
		/// </summary>
		public IMyScenePersistence Persistence { get; private protected set; }

		/// <summary>
		/// How the scene allocates ids for entity management.
		/// </summary>
		public IMyIdentifierAllocator IdAllocator { get; private protected set; }

		/// <summary>
		/// How the scene schedules updates to entities.
		/// </summary>
		public MyUpdateScheduler Scheduler { get; private protected set; }

		/// <summary>
		/// How the scene contains additional per-scene components.
		/// </summary>
		public IMySceneComponentContainer Components { get; private protected set; }

		/// <summary>
		/// Created by the factory; every error in this class is written through it.
		/// </summary>
		public NamedLogger Log { get; private protected set; }

		/// <summary>
		/// True if the scene holds no entities nor groups. This means its state can be safely dropped.
		/// </summary>
		public bool IsEmpty => m_entities.Count == 0 && m_groups.Count == 0;

		/// <summary>
		/// Includes staging scenes; ActiveScenes leaves them out.
		/// </summary>
		public static CollectionReader<MyScene> Scenes => m_scenes;

		/// <summary>
		/// A struct enumerable, so a foreach over it allocates nothing; it yields only scenes whose
		/// Staging is false.
		/// </summary>
		public static MyScene.ActiveSceneEnumerable ActiveScenes =>
			default(MyScene.ActiveSceneEnumerable);

		#endregion

		#region Creation

		/// <summary>
		/// Uses the default factory for every per-scene service.
		/// </summary>
		private protected MyScene(string name, bool staging = false) : this(name, staging, MySceneFactory.Default)
		{
		}

		/// <summary>
		/// Each factory call receives this scene while later properties are still unset; for
		/// example, Log is still null during CreatePersistence. The scene joins the static registry
		/// only after all five services exist.
		/// </summary>
		internal MyScene(string name, bool staging, MySceneFactory factory)
		{
			Name = name;
			Staging = staging;
			Persistence = factory.CreatePersistence(this);
			IdAllocator = factory.CreateIdAllocator(this);
			Components = factory.CreateComponentContainer(this);
			Log = factory.CreateLogger(this);
			Scheduler = factory.CreateUpdateScheduler(this);
			lock (m_scenes)
				m_scenes.Add(this);
		}

		#endregion

		#region Destruction

		/// <summary>
		/// After Clear empties the indices, the scene leaves the static registry, so Scenes and
		/// ActiveScenes stop yielding it.
		/// </summary>
		public void Dispose()
		{
			Clear(); // Close and destroy all entities.
			lock (m_scenes)
				m_scenes.Remove(this);
		}

		/// <summary>
		/// Moves entities, top-level ids, index entries and groups from source into this scene,
		/// then empties source's indices with Clear. On an entity or index-entry clash the entry
		/// here wins and an error is logged. With destroyConflicting, clashing source objects are
		/// destroyed. Non-staging targets then activate and announce what arrived.
		/// </summary>
		public virtual void Merge(MyScene source, bool destroyConflicting = false)
		{
			lock (m_entities)
			{
				// With destroyConflicting the loop reads a snapshot of source's entities and skips
				// ids that are no longer in source.
				foreach (var entity in destroyConflicting ? new Dictionary<EntityId, MyEntity>(source.m_entities) : source.m_entities)
				{
					if (destroyConflicting && !source.ContainsEntity(entity.Key))
						continue;

					// The existing entity keeps its slot and the source one is not moved; with
					// destroyConflicting it is queued for destruction in source.
					if (m_entities.TryGetValue(entity.Key, out var existing))
					{
						Log.Error($"Merging scene {source} into {this}: Entity {entity.Value} would override existing entity {existing}.");
						if (destroyConflicting)
							source.Destroy(entity.Value);
					}
					else
					{
						m_entities.Add(entity.Key, entity.Value);
						// Indexed directly rather than through RegisterEntity; reassigning Scene
						// makes the entity belong to this scene.
						entity.Value.Scene = this;
					}
				}

				// Flushes source's destroy queue so conflicting entities are torn down before
				// their group entries are merged below.
				if (destroyConflicting)
					source.CloseQueued();

				// Every source top-level id is copied. The top-level enumerator resolves ids
				// through this scene's m_entities, so an id yields only an entity registered here.
				m_topLevelEntities.UnionWith(source.m_topLevelEntities);
			}

			lock (m_groups)
			{
				// The bracket makes any check during the index copy report consistent. It closes
				// with plain EndGroupOperation, and explicit checks run after each group is moved.
				BeginGroupOperation();
				// Snapshots are taken with destroyConflicting because Disconnect on source's
				// manager can edit source's index during the loop.
				var mapIndex = destroyConflicting ?
					source.m_entityToGroup.ToArray() : source.m_entityToGroup;
				foreach (var typeMap in mapIndex)
				{
					var destMap = GetEntityGroupMap(typeMap.Key, true);
					var groupMap = destroyConflicting ? typeMap.Value.ToArray() : typeMap.Value;
					foreach (var entityGroup in groupMap)
					{
						// Entities were merged above, so every mapped id is expected to be
						// registered here by now.
						if (!ContainsEntity(entityGroup.Key))
						{
							Log.Error($"Merging scene {source} into {this}: Entity with Id {entityGroup.Key}, referenced in the source by group {typeMap.Key:S}:{entityGroup.Value}, is not contained in this scene.");
							if (destroyConflicting && TryGetEntity(entityGroup.Key, out MyEntity e))
								source.GetGroupManager(typeMap.Key).Disconnect(e);
						}
						else if (destMap.TryGetValue(entityGroup.Key, out var existing))
						{
							Log.Error($"Merging scene {source} into {this}: Entity with Id {entityGroup.Key} cannot be mapped to group {typeMap.Key:S}:{existing}, it was originally mapped to {typeMap.Key:S}:{entityGroup.Value}.");
							if (destroyConflicting && TryGetEntity(entityGroup.Key, out MyEntity e))
								source.GetGroupManager(typeMap.Key).Disconnect(e);
						}
						else
						{
							// Copies the mapping unchanged, so it still names the source group id,
							// which moves over in the next loop.
							destMap[entityGroup.Key] = entityGroup.Value;
						}
					}
				}
				EndGroupOperation();

				// Snapshot with destroyConflicting because Destroy removes groups from
				// source.m_groups during the loop.
				var list = destroyConflicting ? source.m_groups.Values.ToArray() : source.m_groups.Values;
				foreach (var group in list)
				{
					if (m_groups.TryGetValue(group.Id, out var existing))
					{
						Log.Error($"Merging scene {source} into {this}: Group {group} has the same id as existing group {existing}.");
						if (destroyConflicting)
						{
							source.Destroy(group, unMapEntities: true);
							continue;
						}
					}

					// Without destroyConflicting, a source group with a clashing id still replaces
					// the existing entry here.
					m_groups[group.Id] = group;
					// SetScene points the moved group at this scene, and each group is checked
					// right after it is added.
					group.SetScene(this);
					CheckGroupConsistency(group);
				}

				CheckGroupConsistency();
			}

			// A staging target leaves merged entities and groups inactive, as it does for its own.
			if (!Staging)
			{
				// Copy sources' persistence information.
				foreach (MyEntity entity in source.TopLevelEntities)
				{
					// Only parentless entities are added to persistence, the same rule
					// ActivateEntity uses.
					if (entity.Parent == null)
						Persistence.AddEntity(entity);
					entity.OnAddedToScene(this);
					// Subscribers receive the whole hierarchy of each merged top-level entity, not
					// just its root.
					RaiseEntityActivatedRecursive(entity);
				}

				// source.m_groups still holds the moved groups because source.Clear runs only
				// afterwards. Each group is activated, announced, and given persistence derived
				// from its members.
				foreach (var group in source.m_groups.Values)
				{
					group.Activate();
					RaiseGroupAdded(group);
					UpdatePersistence(group);
				}
			}
			// Drops only source's indices; the entities and groups now belong to this scene.
			source.Clear();
			DebugCheckGroupConsistency();
		}

		#endregion

		#region Load

		/// <summary>
		/// Loads into a pooled staging scene, which registers objects without calling
		/// OnAddedToScene or activating groups. The listener sees the staged content in OnLoaded
		/// before the merge, and OnAddedToScene after it.
		/// </summary>
		public void Load(MyObjectBuilder_Scene serializedScene, ISceneLoadListener listener = null)
		{
			MyStagingScene staging = this.BorrowStagingScene();
			staging.LoadInternal(serializedScene);
			listener?.OnLoaded(staging);
			Merge(staging);
			listener?.OnAddedToScene();
			MySceneExtensions.ReturnStagingScene(ref staging);
		}

		/// <summary>
		/// Copies the loaded top-level entities and groups out of staging before Merge, because
		/// Merge clears the staging scene's indices.
		/// </summary>
		public void Load(MyObjectBuilder_Scene serializedScene, List<MyEntity> outLoadedEntities = null, List<MyGroup> outLoadedGroups = null)
		{
			MyStagingScene staging = this.BorrowStagingScene();
			staging.LoadInternal(serializedScene);
			outLoadedEntities?.AddRange(staging.TopLevelEntities);
			outLoadedGroups?.AddRange(staging.GetAllGroups());
			Merge(staging);
			MySceneExtensions.ReturnStagingScene(ref staging);
		}

		/// <summary>
		/// Entities come first, so every entity is registered before any group is loaded. Each
		/// listed entity is loaded with no parent.
		/// </summary>
		private void LoadInternal(MyObjectBuilder_Scene serializedScene)
		{
			foreach (var entityOb in serializedScene.Entities)
			{
				LoadEntity(entityOb, null);
			}

			foreach (var groupOb in serializedScene.Groups)
			{
				LoadGroup(groupOb);
			}
		}

		#endregion

		/// <summary>
		/// Drops the four indices without closing any entity or group. The queues, group managers
		/// and remapper pool are left untouched.
		/// </summary>
		protected internal virtual void Clear()
		{
			m_entities.Clear();
			m_topLevelEntities.Clear();
			m_groups.Clear();
			m_entityToGroup.Clear();
		}

		#region Component container implementation

		/// <summary>
		/// A component missing from the scene is looked up on the core instance instead.
		/// </summary>
		IComponent IComponentContainer.Get(Type componentType)
		{
			if (Components.TryGetComponent(componentType, out var component))
				return component;
			return ((IComponentContainer)VRageCore.Instance)?.Get(componentType);
		}

		NamedLogger IComponentContainer.Logger => Log;

		#endregion
		#region Remapper

		protected IMySceneRemapper RemapperInternal;

		protected MyRemapperBase CreateRemapper() => new MyRemapperBase(IdAllocator);

		/// <summary>
		/// Pool size limit for reused remappers.
		/// </summary>
		private const int MaxRemappers = 8;
		private Stack<MyRemapperBase> m_remapperInstances;

		/// <summary>
		/// Pops a pooled remapper when one is available; otherwise creates a new one bound to
		/// IdAllocator. The pool stays null until the first ReturnRemapper.
		/// </summary>
		internal MyRemapperBase BorrowRemapper()
		{
			MyRemapperBase remapper;
			if (m_remapperInstances != null)
			{
				lock (m_remapperInstances)
				{
					if (m_remapperInstances.Count > 0)
					{
						return m_remapperInstances.Pop();
					}
				}
			}
			remapper = CreateRemapper();
			return remapper;
		}

		/// <summary>
		/// Clears the remapper before pooling so the next borrower starts empty. The stack is
		/// created on first return under lock(this). A returned remapper is dropped once the stack
		/// already holds more than MaxRemappers.
		/// </summary>
		internal void ReturnRemapper(MyRemapperBase remapper)
		{
			if (remapper == null)
				throw new ArgumentNullException(nameof(remapper));

			remapper.Clear();
			if (m_remapperInstances == null)
			{
				lock (this)
					m_remapperInstances = new Stack<MyRemapperBase>();
			}
			lock (m_remapperInstances)
			{
				if (m_remapperInstances.Count > MaxRemappers)
					return;
				m_remapperInstances.Push(remapper);
			}
		}

		#endregion

		public override string ToString() => Name;

		#region Entities

		/// <summary>
		/// The lock covers only fetching the view; later enumeration reads the live dictionary.
		/// </summary>
		public CollectionReader<MyEntity> Entities
		{
			get
			{
				lock (m_entities)
					return m_entities.Values;
			}
		}

		/// <summary>
		/// A struct enumerable over parentless entities, resolved through m_entities by id.
		/// </summary>
		public TopLevelEntityEnumerable TopLevelEntities => new TopLevelEntityEnumerable(this);

		public struct TopLevelEntityEnumerable : IEnumerable<MyEntity>
		{
			private readonly MyScene m_scene;

			public TopLevelEntityEnumerable(MyScene scene)
			{
				m_scene = scene;
			}

			public TopLevelEntityEnumerator GetEnumerator() => new TopLevelEntityEnumerator(m_scene);

			IEnumerator<MyEntity> IEnumerable<MyEntity>.GetEnumerator() => GetEnumerator();

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
		}

		public struct TopLevelEntityEnumerator : IEnumerator<MyEntity>
		{
			private readonly MyScene m_scene;
			private HashSet<EntityId>.Enumerator m_enumerator;

			public TopLevelEntityEnumerator(MyScene scene)
			{
				m_scene = scene;
				m_enumerator = scene.m_topLevelEntities.GetEnumerator();
			}

			public void Dispose()
			{
				m_enumerator.Dispose();
			}

			/// <summary>
			/// Advances past ids whose entity has left m_entities and returns false when the set is
			/// exhausted.
			/// </summary>
			public bool MoveNext()
			{
				var result = false;
				while (m_enumerator.MoveNext())
				{
					if (m_scene.ContainsEntity(m_enumerator.Current))
					{
						result = true;
						break;
					}
				}

				return result;
			}

			void System.Collections.IEnumerator.Reset()
			{
				((System.Collections.IEnumerator)m_enumerator).Reset();
			}

			/// <summary>
			/// Looks the entity up on every access and returns null if it was removed since
			/// MoveNext.
			/// </summary>
			public MyEntity Current
			{
				get
				{
					m_scene.TryGetEntity(m_enumerator.Current, out var ent);
					return ent;
				}
			}

			object System.Collections.IEnumerator.Current => Current;
		}

		#region Events
		public event Action<MyEntity> EntityActivated;
		public event Action<MyEntity> EntityDeactivated;

		/// <summary>
		/// Raised by position components through the internal Raise methods below.
		/// </summary>
		public event Action<MyPositionComponentBase> TopLevelEntityMoved;
		public event Action<MyPositionComponentBase> TopLevelEntityResized;

		protected virtual void RaiseEntityActivated(MyEntity obj) => EntityActivated?.Invoke(obj);

		/// <summary>
		/// Calls EntityActivated directly, depth-first with each parent before its children, rather
		/// than through the virtual RaiseEntityActivated. An entity without a hierarchy component
		/// raises once. With no subscribers it returns at once and skips the walk.
		/// </summary>
		protected void RaiseEntityActivatedRecursive(MyEntity entity)
		{
			if (EntityActivated == null)
				return;

			var hierarchy = entity.Hierarchy;
			if (hierarchy != null)
				RaiseEntityActivatedRecursionInternal(hierarchy, EntityActivated);
			else
				EntityActivated(entity);
		}

		private void RaiseEntityActivatedRecursionInternal(MyHierarchyComponent hierarchy, Action<MyEntity> handler)
		{
			handler(hierarchy.Entity);
			// Leaves stop here without touching Children.
			if (hierarchy.ChildCount <= 0)
				return;

			foreach (var child in hierarchy.Children)
				RaiseEntityActivatedRecursionInternal(child, handler);
		}

		protected virtual void RaiseEntityDeactivated(MyEntity obj) => EntityDeactivated?.Invoke(obj);

		internal void RaiseTopLevelEntityMoved(MyPositionComponentBase entity) => TopLevelEntityMoved?.Invoke(entity);

		internal void RaiseTopLevelEntityResized(MyPositionComponentBase entity) => TopLevelEntityResized?.Invoke(entity);


		#endregion

		#region Query
		/// <summary>
		/// All entity queries hold the m_entities lock only for the lookup itself.
		/// </summary>
		public virtual bool TryGetEntity(EntityId entityId, out MyEntity entity)
		{
			lock (m_entities)
			{
				return m_entities.TryGetValue(entityId, out entity);
			}
		}

		/// <summary>
		/// The cast throws InvalidCastException when the id exists but the entity is of another
		/// type.
		/// </summary>
		public virtual bool TryGetEntity<TEntity>(EntityId entityId, out TEntity entity) where TEntity : MyEntity
		{
			lock (m_entities)
			{
				if (m_entities.TryGetValue(entityId, out var baseEntity))
				{
					entity = (TEntity)baseEntity;
					return true;
				}
			}
			entity = null;
			return false;
		}

		public virtual bool TryGetComponent<TComponent>(EntityId entityId, out TComponent component) where TComponent : class
		{
			if (TryGetEntity(entityId, out var entity))
				return entity.Components.TryGet(out component);
			component = null;
			return false;
		}

		/// <summary>
		/// Returns false when the component exists but is not a TComponent.
		/// </summary>
		public virtual bool TryGetComponent<TComponent>(EntityComponentId componentId, out TComponent component) where TComponent : class
		{
			if (TryGetEntity(componentId.EntityId, out var entity) && entity.Components.TryGet(componentId.Component, out var c))
			{
				component = c as TComponent;
				return component != null;
			}
			component = null;
			return false;
		}

		public virtual bool ContainsEntity(EntityId entityId)
		{
			lock (m_entities)
			{
				return m_entities.ContainsKey(entityId);
			}
		}
		#endregion
		#region Add
		/// <summary>
		/// Scene is set before the id and the initializer, so the initializer can use it. An
		/// explicit id wins over allocation. Registration follows the initializer so the final id
		/// is indexed. With a parent, parent.AddChild receives the entity; otherwise it is
		/// activated as top-level.
		/// </summary>
		public TEntity CreateEntityAndAdd<TEntity>(Action<TEntity> initializer = null, EntityId? entityId = null, MyHierarchyComponent parent = null) where TEntity : MyEntity, new()
		{
			var entity = new TEntity { Scene = this };
			// The nullable id, or a freshly allocated one, is unwrapped through Value and cast to
			// the long EntityId field.
			entity.EntityId = (long)(entityId ?? IdAllocator.AllocateObjectId(SceneObjectType.Entity)).Value;
			initializer?.Invoke(entity);
			RegisterEntity(entity);
			if (parent != null)
				parent.AddChild(entity);
			else
				ActivateEntity(entity);
			return entity;
		}

		/// <summary>
		/// Registers only. The entity joins the top-level set and persistence once ActivateEntity
		/// or EnqueueEntityActivation is called.
		/// </summary>
		public virtual TEntity CreateEntity<TEntity>(EntityId? entityId = null) where TEntity : MyEntity, new()
		{
			var entity = new TEntity { Scene = this };
			entity.EntityId = (long)(entityId ?? IdAllocator.AllocateObjectId(SceneObjectType.Entity)).Value;
			RegisterEntity(entity);
			return entity;
		}

		/// <summary>
		/// matchTypeId false makes an unknown type id fall back to a plain MyEntity. Init from the
		/// definition runs before registration.
		/// </summary>
		public virtual MyEntity CreateEntity(MyDefinitionId definition, EntityId? entityId = null)
		{
			var entity = CreateEntityInstance(definition.TypeId, matchTypeId: false);
			entity.EntityId = (long)(entityId ?? IdAllocator.AllocateObjectId(SceneObjectType.Entity)).Value;
			entity.Init(definition);
			RegisterEntity(entity);
			return entity;
		}

		/// <summary>
		/// No RegisterEntity call here. Without a parent, ActivateEntity registers an entity whose
		/// id is not yet indexed.
		/// </summary>
		public virtual MyEntity CreateEntityAndAdd(MyDefinitionId definition, EntityId? entityId = null, MyHierarchyComponent parent = null)
		{
			var entity = CreateEntityInstance(definition.TypeId, matchTypeId: false);
			entity.EntityId = (long)(entityId ?? IdAllocator.AllocateObjectId(SceneObjectType.Entity)).Value;
			entity.Init(definition);
			if (parent != null)
				parent.AddChild(entity);
			else
				ActivateEntity(entity);
			return entity;
		}

		/// <summary>
		/// Uses the factory when it knows the type. Otherwise it builds a plain MyEntity, or, when
		/// an exact match is required as in LoadEntity, logs and returns null.
		/// </summary>
		private MyEntity CreateEntityInstance(MyObjectBuilderType obType, bool matchTypeId = false)
		{
			MyEntity entity;
			if (MyEntity.Factory.GetProducedType(obType) != null)
				entity = MyEntity.Factory.CreateInstance(obType);
			else if (!matchTypeId)
				entity = new MyEntity();
			else
			{
				Log.Error($"Cannot create entity identified by type {obType}. The entity type is not known.");
				return null;
			}
			entity.Scene = this;
			return entity;
		}

		/// <summary>
		/// Entities with a null id are never indexed. Re-registering the same instance is a no-op.
		/// A different instance with the same id is logged as critical and replaces the existing
		/// one.
		/// </summary>
		private void RegisterEntity(MyEntity entity)
		{
			lock (m_entities)
			{
				if (entity.Id == EntityId.Null)
					return;
				if (m_entities.TryGetValue(entity.Id, out var existing))
				{
					if (existing == entity)
						return; // Entity was altered after registration.
					Log.Critical($"Registering entity {entity} with the same id {entity.Id} as existing entity {existing}.");
				}
				m_entities[entity.Id] = entity;
			}
		}

		/// <summary>
		/// Returns null for unknown serialized types. With activate false and no parent, the entity
		/// stays registered but inactive.
		/// </summary>
		public virtual MyEntity LoadEntity(MyObjectBuilder_EntityBase entityOb, MyHierarchyComponent parent = null, bool activate = true)
		{
			var entity = CreateEntityInstance(entityOb.TypeId, matchTypeId: true);
			if (entity == null)
				return null;
			entity.Init(entityOb);
			RegisterEntity(entity);
			if (parent != null)
				parent.AddChild(entity, false, !activate);
			else if (activate)
				ActivateEntity(entity);
			return entity;
		}

		#endregion

		/// <summary>
		/// Registers unknown entities first. Parentless entities join the top-level set and
		/// persistence. Staging scenes skip OnAddedToScene but still raise EntityActivated.
		/// </summary>
		public void ActivateEntity(MyEntity entity)
		{
			if (entity == null)
				throw new ArgumentNullException(nameof(entity));

			if (!ContainsEntity(entity.Id))
				RegisterEntity(entity);

			// An entity already in the scene returns here, so repeated activation neither re-adds
			// it nor raises the event again.
			if (entity.InScene)
				return;

			if (entity.Parent == null)
			{
				lock (m_entities)
					m_topLevelEntities.Add(entity.EntityId);
				Persistence.AddEntity(entity);
			}

			if (!Staging)
				entity.OnAddedToScene(this);

			RaiseEntityActivated(entity);
		}

		/// <summary>
		/// Deferred to ProcessPendingOperations; staging scenes ignore the request.
		/// </summary>
		public void EnqueueEntityActivation(MyEntity entity)
		{
			if (!Staging)
				m_entitiesToActivate.Enqueue(entity);
		}

		/// <summary>
		/// The event fires first, while the entity is still top-level and in the scene. Parentless
		/// entities then leave persistence and the top-level set, and OnRemovedFromScene runs only
		/// if the entity was in the scene.
		/// </summary>
		public void DeactivateEntity(MyEntity entity)
		{
			RaiseEntityDeactivated(entity);
			if (entity.Parent == null)
			{
				Persistence.RemoveEntity(entity);
				lock (m_entities)
				{
					m_topLevelEntities.Remove(entity.EntityId);
				}
			}

			if (entity.InScene)
				entity.OnRemovedFromScene(this);
		}

		/// <summary>
		/// Marks now, tears down later: the entity stays registered until CloseQueued runs
		/// DestroyInternal on it.
		/// </summary>
		public void Destroy(MyEntity entity)
		{
			entity.MarkForDestroy();
			m_entitiesToDestroy.Enqueue(entity);
		}

		/// <summary>
		/// For each group type that maps the entity, it finds the group's runtime type and calls
		/// that manager's Disconnect. The entity leaves m_entities last.
		/// </summary>
		private void RemoveEntity(MyEntity entity)
		{
			if (entity.InScene)
				DeactivateEntity(entity);

			lock (m_groups)
			{
				foreach (var map in m_entityToGroup.Values)
				{
					if (map.TryGetValue(entity.EntityId, out var groupId))
					{
						var group = m_groups[groupId];
						GetGroupManager(group.GetType()).Disconnect(entity);
					}
				}
			}

			lock (m_entities)
				m_entities.Remove(entity.EntityId);
		}

		/// <summary>
		/// Entities already closed return at once. Children are deactivated while the hierarchy is
		/// still intact, then detached and destroyed recursively, so descendants are removed before
		/// their parent.
		/// </summary>
		protected virtual void DestroyInternal(MyEntity entity)
		{
			if (entity.Closed)
				return;

			if (entity.Hierarchy != null && entity.Hierarchy.ChildCount > 0)
			{
				if (entity.InScene)
				{
					// Disconnect entities.
					foreach (var child in entity.Hierarchy.Children)
					{
						DeactivateEntity(child.Entity);
					}
				}

				// Recursively destroy child entities.
				foreach (var child in entity.Hierarchy.RemoveAllChildren(detach: false))
				{
					DestroyInternal(child.Entity);
				}
			}

			RemoveEntity(entity); // Remove entity from global index and all associated groups.
			entity.Delete(); // Release resource.
		}

		/// <summary>
		/// Flushes pending destroys, queues every top-level entity, marks each one, and flushes
		/// again. Children are reached through DestroyInternal's recursion. Marking goes through
		/// the write side because these entities were enqueued directly rather than through
		/// Destroy.
		/// </summary>
		public void CloseAllEntities()
		{
			CloseQueued();
			foreach (var entityId in m_topLevelEntities)
			{
				if (m_entities.TryGetValue(entityId, out var entity))
					m_entitiesToDestroy.Enqueue(entity);
			}

			foreach (var entity in m_entitiesToDestroy.Write)
			{
				entity.MarkForDestroy();
			}
			CloseQueued();
		}

		/// <summary>
		/// Destruction runs before activation within one call.
		/// </summary>
		public void ProcessPendingOperations()
		{
			CloseQueued();
			ActivateQueued();
		}

		/// <summary>
		/// Repeats until the queue is empty, so entities queued while a batch is being destroyed
		/// are handled in the same call.
		/// </summary>
		private void CloseQueued()
		{
			do
			{
				lock (m_entities)
				{
					m_entitiesToDestroy.Swap();
				}

				foreach (var entity in m_entitiesToDestroy)
					DestroyInternal(entity);

				m_entitiesToDestroy.ClearRead();
			}
			while (!m_entitiesToDestroy.Empty);
		}

		/// <summary>
		/// Same loop for activation, so activations queued during a batch also run in this call.
		/// </summary>
		private void ActivateQueued()
		{
			do
			{
				lock (m_entities)
				{
					m_entitiesToActivate.Swap();
				}

				foreach (var entity in m_entitiesToActivate)
					ActivateEntity(entity);

				m_entitiesToActivate.ClearRead();
			}
			while (!m_entitiesToActivate.Empty);
		}

		/// <summary>
		/// True while either queue still holds entries.
		/// </summary>
		public bool HasPendingOperations => !m_entitiesToDestroy.Empty || !m_entitiesToActivate.Empty;

		/// <summary>
		/// Keeps the top-level set and persistence in step with reparenting. A null oldParent means
		/// the entity was top-level; a null newParent means it becomes top-level. Example:
		/// attaching a root entity to parent P passes oldParent null and newParent P, so its id
		/// leaves the set and persistence and nothing is added.
		/// </summary>
		internal void NotifyHierarchyChange(MyHierarchyComponent target, MyHierarchyComponent oldParent, MyHierarchyComponent newParent)
		{
			// Forbid unsafe hierarchy changes.
			if (target.Entity.Closed || target.Entity.MarkedForClose
				|| !target.Entity.InScene)
			{
				return;
			}

			lock (m_entities)
			{
				if (!m_entities.ContainsKey(target.Entity.EntityId))
					return;
				if (oldParent == null)
				{
					m_topLevelEntities.Remove(target.Entity.EntityId);
					Persistence.RemoveEntity(target.Entity);
				}
				if (newParent == null)
				{
					m_topLevelEntities.Add(target.Entity.EntityId);
					Persistence.AddEntity(target.Entity);
				}
			}
		}
		#endregion

		#region Persistence

		private IMyPersistenceComponent GetPersistence(MyEntity entity) => Persistence.GetEntityPersistence(entity);

		/// <summary>
		/// The Save flag decides persistence membership. Each group the entity belongs to then
		/// recomputes its persistence from its members.
		/// </summary>
		internal void UpdatePersistence(MyEntity entity)
		{
			if (!entity.Save)
			{
				Persistence.RemoveEntity(entity);
			}
			else
			{
				Persistence.AddEntity(entity);
			}

			// Ensure groups are also tracked, since this operation also implies flag change for the groups the entity is part of.
			foreach (var group in entity.GetGroups())
				UpdatePersistence(group);
		}

		#endregion

		#region Entity groups

		#region Events

		public event Action<MyGroup> GroupAdded;
		public event Action<MyGroup> GroupRemoved;
		public event EntityGroupChangedHandler EntityGroupChanged;

		protected virtual void RaiseGroupAdded(MyGroup obj) => GroupAdded?.Invoke(obj);

		protected virtual void RaiseGroupRemoved(MyGroup obj) => GroupRemoved?.Invoke(obj);

		/// <summary>
		/// Resolves the MyEntity behind the object through whichever group is not null, and reports
		/// typeof(TGroup) as the group type.
		/// </summary>
		protected virtual void RaiseEntityGroupChanged<TGroup, TObject>(TObject entity, TGroup previous, TGroup current) where TGroup : MyGroup, IMyGroup<TObject> where TObject : IMyObject
		{
			var group = previous ?? current;
			RaiseEntityGroupChanged(group.GetEntity(entity), typeof(TGroup), previous, current);
		}

		/// <summary>
		/// Scene-wide subscribers are notified first, then the entity's own handlers.
		/// </summary>
		protected virtual void RaiseEntityGroupChanged(MyEntity entity, Type groupType, MyGroup previous, MyGroup current)
		{
			EntityGroupChanged?.Invoke(entity, groupType, previous, current);
			entity.RaiseGroupChanged(groupType, previous, current);
		}

		#endregion

		#region Lifecycle

		internal TGroup CreateGroup<TGroup>() where TGroup : MyGroup, new()
		{
			return (TGroup)CreateGroup(typeof(TGroup));
		}

		/// <summary>
		/// The id is allocated first. The group comes from its type's manager, is initialised with
		/// that id and this scene, and is indexed by AddGroup. Any exception is logged and null is
		/// returned.
		/// </summary>
		internal MyGroup CreateGroup(Type groupType)
		{
			var id = IdAllocator.AllocateObjectId(SceneObjectType.Group);
			try
			{
				MyGroup group = GetGroupManager(groupType).CreateGroup();

				group.Init(id, this);
				AddGroup(group);
				return group;
			}
			catch (Exception e)
			{
				Log.Error($"Could not create new instance of entity group {groupType}: {e.Message}");
				return null;
			}
		}

		/// <summary>
		/// The factory builds the group from its serialized type id, and the group keeps its
		/// serialized id. Empty groups are discarded unless allowEmpty is set, closing the
		/// operation without a check. Persistence is derived from the members before AddGroup.
		/// </summary>
		public MyGroup LoadGroup(MyObjectBuilder_Group groupData, bool allowEmpty = false)
		{
			BeginGroupOperation();
			MyGroup group = MyGroup.Factory.CreateInstance(groupData.TypeId);
			group.Init(groupData.Id, this);
			group.Deserialize(groupData);

			if (!allowEmpty && group.EntityCount == 0)
			{
				// No point in having empty groups loaded; discard.
				EndGroupOperation();
				return null;
			}

			UpdatePersistence(group);
			AddGroup(group);
			EndGroupOperationAndCheck(group);
			return group;
		}

		/// <summary>
		/// Indexes the group and maps each current member to it under its runtime type, overwriting
		/// earlier mappings. It then attaches the scene, activates the group unless staging, and
		/// announces it.
		/// </summary>
		private void AddGroup(MyGroup group)
		{
			lock (m_groups)
			{
				m_groups[group.Id] = group;
				var map = GetEntityGroupMap(group.GetType(), true);
				foreach (var member in group.Entities)
				{
					map[member.EntityId] = group.Id;
				}
			}

			group.SetScene(this);
			if (!Staging)
				group.Activate();

			RaiseGroupAdded(group);
		}

		/// <summary>
		/// Removal is announced and persistence dropped while the group is still indexed.
		/// unMapEntities false is used by the merge path, where member entries already point at the
		/// surviving group. The group's own DestroyInternal runs last.
		/// </summary>
		internal void Destroy(MyGroup group, bool unMapEntities = true)
		{
			RaiseGroupRemoved(group);
			RemovePersistence(group);

			lock (m_groups)
			{
				if (unMapEntities)
				{
					var map = GetEntityGroupMap(group.GetType(), false);
					foreach (var member in group.Entities)
					{
						map.Remove(member.EntityId);
					}
				}

				m_groups.Remove(group.Id);
			}

			group.DestroyInternal();
		}

		#endregion

		#region Queries

		private Dictionary<EntityId, GroupId> GetEntityGroupMap<TGroup>(bool create = false) where TGroup : MyGroup
		{
			var type = typeof(TGroup);
			return GetEntityGroupMap(type, create);
		}

		/// <summary>
		/// Returns null when no group of this type has been indexed yet and create is false.
		/// </summary>
		private Dictionary<EntityId, GroupId> GetEntityGroupMap(Type type, bool create = false)
		{
			lock (m_groups)
			{
				Dictionary<EntityId, GroupId> map;
				if (m_entityToGroup.TryGetValue(type, out map))
					return map;

				if (create)
				{
					map = new Dictionary<EntityId, GroupId>(EntityId.Comparer);
					m_entityToGroup[type] = map;
				}
				return map; // Null.
			}
		}

		/// <summary>
		/// Returns the entity's existing TGroup group, or creates one holding only this entity.
		/// Types flagged NoSingleVertex are rejected before the lookup, even when a group already
		/// exists.
		/// </summary>
		public TGroup MakeGroup<TGroup,TObject>(TObject entity) where TGroup : MyGroup, IMyGroup<TObject>, new() where TObject : IMyObject
		{
			if ((MyGroup.Factory.GetFlags<TGroup>() & GroupFlags.NoSingleVertex) != 0)
				throw new ArgumentException("Group type does not allow instances with a single entity.");

			var group = GetGroup<TGroup, TObject>(entity);

			if (group == null)
			{
				group = CreateGroup<TGroup>();
				AddToGroup(group, entity);
			}

			return group;
		}

		/// <summary>
		/// Same group is a no-op. A different group of the same type throws, since an entity maps
		/// to one group per type.
		/// </summary>
		public void AddToGroup<TGroup,TObject>(TGroup group, TObject entity) where TGroup : MyGroup, IMyGroup<TObject>, new() where TObject : IMyObject
		{
			var existingGroup = GetGroup<TGroup, TObject>(entity);
			if (existingGroup == group)
				return;

			if (existingGroup != null)
			{
				throw new ArgumentException("Entity is already in another group.", "entity");
			}

			BeginGroupOperation();
			GroupAddEntitySynchronized(group, entity);
			EndGroupOperationAndCheck(group);
		}

		/// <summary>
		/// Joins both objects into one group without adding an edge, so AlwaysConnected types are
		/// refused. Listeners are told before anything changes.
		/// </summary>
		public TGroup Union<TGroup, TObject>(TObject left, TObject right) where TGroup : MyGroup, IMyGroup<TObject>, new() where TObject : IMyObject
		{
			if ((MyGroup.Factory.GetFlags<TGroup>() & GroupFlags.AlwaysConnected) != 0)
				throw new ArgumentException("Group does not support disconnected components.");

			BeginGroupOperation();
			OnUnion<TGroup, TObject>(left, right);
			// Union entities, don't link.
			TGroup group = UnionInternal<TGroup, TObject>(left, right);
			EndGroupOperationAndCheck(group);

			return group;
		}

		/// <summary>
		/// Union first, then a plain edge. Listeners receive OnLink before either step.
		/// </summary>
		public TGroup Link<TGroup, TObject>(TObject left, TObject right) where TGroup : MyGroup, IMyGroup<TObject>, new() where TObject : IMyObject
		{
			BeginGroupOperation();
			OnLink<TGroup, TObject>(left, right);
			TGroup group = UnionInternal<TGroup, TObject>(left, right);
			GroupAddLinkSynchronized(group, left, right);
			EndGroupOperationAndCheck(group);
			return group;
		}

		/// <summary>
		/// Same as Link, but the edge carries the given payload.
		/// </summary>
		public TGroup Link<TGroup, TObject, TLink>(TObject left, TObject right, TLink link = default(TLink)) where TGroup : MyGroup, IMyGroup<TObject, TLink>, new() where TObject : IMyObject
		{
			BeginGroupOperation();
			OnLink<TGroup, TObject>(left, right);
			TGroup group = UnionInternal<TGroup, TObject>(left, right);
			GroupAddDataLinkSynchronized(group, left, right, link);
			EndGroupOperationAndCheck(group);
			return group;
		}

		/// <summary>
		/// Multi-link variant; the pair may hold several edges, each with its own payload.
		/// </summary>
		public TGroup AddLink<TGroup, TObject, TLink>(TObject left, TObject right, TLink link = default(TLink)) where TGroup : MyGroup, IMyGroupMultiLink<TObject, TLink>, new() where TObject : IMyObject where TLink : new()
		{
			BeginGroupOperation();
			OnLink<TGroup, TObject>(left, right);
			TGroup group = UnionInternal<TGroup, TObject>(left, right);
			GroupAddMultiLinkSynchronized(group, left, right, link);
			EndGroupOperationAndCheck(group);
			return group;
		}

		/// <summary>
		/// Four cases: both in one group returns it; two groups merge; neither creates a new group;
		/// one grouped adds the other. Example: left is in G1 and right in G2. If G2 is more
		/// relevant than G1, they swap, G1 is merged into G2 and destroyed, and G2 is returned.
		/// </summary>
		private TGroup UnionInternal<TGroup, TObject>(TObject left, TObject right)
			where TGroup : MyGroup, IMyGroup<TObject>, new() where TObject : IMyObject
		{
			var leftGroup = GetGroup<TGroup, TObject>(left);
			var rightGroup = GetGroup<TGroup, TObject>(right);

			TGroup instance;
			if (leftGroup != null && rightGroup != null)
			{
				if (leftGroup == rightGroup)
					return leftGroup; // They are already in that group.

				// The more relevant group survives the merge and keeps its id.
				if (rightGroup.IsMoreRelevantThan(leftGroup))
					MyUtils.Swap(ref leftGroup, ref rightGroup);
				instance = leftGroup;

				MergeGroupSynchronized(instance, rightGroup);
			}
			else if (leftGroup == null && rightGroup == null)
			{
				// No existing vertices.
				instance = CreateGroup<TGroup>();
				// CreateGroup has already logged the failure.
				if (instance == null)
					return null; // Could not create group. Probably bad onther argumeths. Log was emitted.

				// Just adding edge, TGroup should take precaution issuing ArgumentException if an argument is invalid.
				instance.AddEntity(left);
				instance.AddEntity(right);
				// Both members are mapped here directly rather than through
				// GroupAddEntitySynchronized, so this path sends no replication event and records
				// no AddVertex.
				var map = GetEntityGroupMap<TGroup>(true);
				lock (m_groups)
				{
					map[instance.GetEntityId(left)] = instance.Id;
					map[instance.GetEntityId(right)] = instance.Id;
				}

				UpdatePersistence(instance);

				// Raise events after update because we want to ensure the data is consistent if a user querying the state of the scene.
				// (This is for support for async writing to the database.)
				RaiseEntityGroupChanged<TGroup, TObject>(left, null, instance);
				RaiseEntityGroupChanged<TGroup, TObject>(right, null, instance);
			}
			else if (rightGroup != null)
			{
				instance = rightGroup;
				// Add the free vertex to existing group. No link/edge data.
				GroupAddEntitySynchronized(instance, left);
			}
			else
			{
				instance = leftGroup;
				// ditto
				GroupAddEntitySynchronized(instance, right);
			}

			return instance;
		}

		/// <summary>
		/// Returns false without changes unless both objects share a group; otherwise returns the
		/// group's RemoveLink result.
		/// </summary>
		public bool Unlink<TGroup, TObject>(TObject left, TObject right) where TGroup : MyGroup, IMyGroup<TObject>, new() where TObject : IMyObject
		{
			var graph = GetGroup<TGroup, TObject>(left);
			if (GetGroup<TGroup, TObject>(right) != graph || graph == null)
				return false;

			BeginGroupOperation();
			OnUnlink<TGroup, TObject>(left, right);
			var result = GroupRemoveLinkSynchronized(graph, left, right);
			EndGroupOperationAndCheck(graph);
			return result;
		}

		/// <summary>
		/// Same as Unlink, but removes one payload-specific edge from a multi-link group.
		/// </summary>
		public bool RemoveLink<TGroup, TObject, TLink>(TObject left, TObject right, TLink link) where TGroup : MyGroup, IMyGroupMultiLink<TObject, TLink>, new() where TObject : IMyObject
		{
			var graph = GetGroup<TGroup, TObject>(left);
			if (GetGroup<TGroup, TObject>(right) != graph || graph == null)
				return false;

			BeginGroupOperation();
			OnUnlink<TGroup, TObject>(left, right);
			var result = GroupRemoveMultiLinkSynchronized(graph, left, right, link);
			EndGroupOperationAndCheck(graph);
			return result;
		}

		/// <summary>
		/// Removes the object entirely from its TGroup group; an ungrouped object is a no-op.
		/// </summary>
		public void Disconnect<TGroup, TObject>(TObject entity) where TGroup : MyGroup, IMyGroup<TObject>, new() where TObject : IMyObject
		{
			var graph = GetGroup<TGroup, TObject>(entity);
			if (graph != null)
			{
				BeginGroupOperation();
				OnDisconnect<TGroup, TObject>(entity);
				GroupRemoveEntitySynchronized(graph, entity);
				EndGroupOperationAndCheck(graph);
			}
		}

		#endregion

		#region Updates

		/// <summary>
		/// Points each member of the new group at it in the index, copies the parent's persistence,
		/// raises a parent-to-split change per entity, and records the split. The map is fetched
		/// without create, so the parent's type must already have one.
		/// </summary>
		internal MyGroup HandleSplit(MyGroup parent, MyGroup split)
		{
			var type = parent.GetType();
			lock (m_groups)
			{
				var map = GetEntityGroupMap(type);
				foreach (var entity in split.Entities)
				{
					map[entity.EntityId] = split.Id;
				}
			}

			// Copy persistent data info.
			SetPersistence(split, GetPersistence(parent));

			// Raise events.
			foreach (var entity in split.Entities)
			{
				RaiseEntityGroupChanged<MyGroup, MyEntity>(entity, parent, split);
			}

			var record = OperationRecord.Split(parent, split);
			Record(record);
			return split;
		}

		/// <summary>
		/// An entity left on its own is unmapped rather than given a group. Its change event, from
		/// parent to null, fires under the lock and before the unmap.
		/// </summary>
		internal void HandleSplit(MyGroup parent, MyEntity single)
		{
			lock (m_groups)
			{
				RaiseEntityGroupChanged<MyGroup, MyEntity>(single, parent, null);

				var map = GetEntityGroupMap(parent.GetType());
				map.Remove(single.EntityId);
			}

			var record = OperationRecord.RemoveEntity(parent, single);
			Record(record);
			// Don't do anything with the persistence; this is an entity-entity split.
			// Persistence is kept with one of the resulting groups.
		}

		#endregion

		#region Queries

		public virtual bool ContainsGroup(GroupId group)
		{
			lock (m_groups)
			{
				return m_groups.ContainsKey(group);
			}
		}

		public virtual bool TryGetGroup(GroupId id, out MyGroup group)
		{
			lock (m_groups)
			{
				return m_groups.TryGetValue(id, out group);
			}
		}

		/// <summary>
		/// Returns true whenever the id exists; group is null when the stored group is not a
		/// TGroup.
		/// </summary>
		public bool TryGetGroup<TGroup>(GroupId id, out TGroup group) where TGroup : class
		{
			lock (m_groups)
			{
				if (m_groups.TryGetValue(id, out var genericGroup))
				{
					group = genericGroup as TGroup;
					return true;
				}

				group = null;
				return false;
			}
		}

		/// <summary>
		/// Components resolve to their owning entity. Any other object, or a component without an
		/// entity, yields null.
		/// </summary>
		public TGroup GetGroup<TGroup, TObject>(TObject entity) where TGroup : MyGroup, IMyGroup<TObject> where TObject : IMyObject
		{
			MyEntity ent = entity as MyEntity;
			if (ent != null)
				return (TGroup)GetGroup(typeof(TGroup), ent);
			if (entity is MyEntityComponent component && component.Entity != null)
				return (TGroup)GetGroup(typeof(TGroup), component.Entity);
			return null;
		}

		/// <summary>
		/// Requires the same group and an edge between the two objects.
		/// </summary>
		public bool AreLinked<TGroup, TObject>(TObject left, TObject right) where TGroup : MyGroup, IMyGroup<TObject> where TObject : IMyObject
		{
			lock (m_groups)
			{
				var group = GetGroup<TGroup, TObject>(left);
				if (GetGroup<TGroup, TObject>(right) != group || group == null)
					return false;

				return group.Contains(left, right);
			}
		}

		/// <summary>
		/// Membership only; no edge between them is required.
		/// </summary>
		public bool AreInSameGroup<TGroup, TObject>(TObject left, TObject right) where TGroup : MyGroup, IMyGroup<TObject> where TObject : IMyObject
		{
			lock (m_groups)
			{
				var group = GetGroup<TGroup, TObject>(left);
				if (GetGroup<TGroup, TObject>(right) != group || group == null)
					return false;

				return group.Contains(left) && group.Contains(right);
			}
		}

		/// <summary>
		/// Three lookups: the type map, the entity entry, then the group itself. An index entry
		/// naming a missing group is logged.
		/// </summary>
		public MyGroup GetGroup(Type groupType, MyEntity entity)
		{
			lock (m_groups)
			{
				if (!m_entityToGroup.TryGetValue(groupType, out var map))
					return null;

				if (!map.TryGetValue(entity.EntityId, out var groupId))
					return null; // Entity is not in the specified group.

				if (!m_groups.TryGetValue(groupId, out var group))
				{
					Log.Error($"Group {groupType}:{groupId} is tracked and should contain entity {entity}, but it was not found.");
					return null;
				}

				return group;
			}
		}

		/// <summary>
		/// Filters by runtime type, including subclasses, and evaluates lazily.
		/// </summary>
		public IEnumerable<TGroup> GetAllGroups<TGroup>() where TGroup : MyGroup
		{
			lock (m_groups)
			{
				// Monitor must not skip any yield return, to ensure proper locking.
				return m_groups.Values.OfType<TGroup>().Monitor(m_groups);
			}
		}

		public IEnumerable<MyGroup> GetAllGroups(Type groupType)
		{
			lock (m_groups)
			{
				// Monitor must not skip any yield return, to ensure proper locking.
				return m_groups.Values.Where(groupType.IsInstanceOfType).Monitor(m_groups);
			}
		}

		/// <summary>
		/// A snapshot copy, so the caller may enumerate it while groups change.
		/// </summary>
		public IEnumerable<MyGroup> GetAllGroups()
		{
			lock (m_groups)
			{
				return new List<MyGroup>(m_groups.Values);
			}
		}

		public EntityGroupEnumerable GetEntityGroups(EntityId entityId) => new EntityGroupEnumerable(this, entityId);

		/// <summary>
		/// Scans every group type's map.
		/// </summary>
		public bool IsInAnyGroup(long entityId)
		{
			lock (m_groups)
			{
				foreach (var map in m_entityToGroup.Values)
				{
					if (map.ContainsKey((EntityId)entityId))
						return true;
				}
			}

			return false;
		}

		public struct EntityGroupEnumerable : IEnumerable<MyGroup>
		{
			private MyScene m_scene;
			private EntityId m_entityId;

			public EntityGroupEnumerable(MyScene scene, EntityId entityId)
			{
				m_scene = scene;
				m_entityId = entityId;
			}

			public EntityGroupEnumerator GetEnumerator() => new EntityGroupEnumerator(m_scene, m_entityId);

			IEnumerator<MyGroup> IEnumerable<MyGroup>.GetEnumerator() => GetEnumerator();

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
		}

		/// <summary>
		/// Yields at most one group per group type: those whose map holds the entity and whose
		/// group is still registered. A default instance with a null scene yields nothing.
		/// </summary>
		public struct EntityGroupEnumerator : IEnumerator<MyGroup>
		{
			private readonly MyScene m_scene;
			private Dictionary<Type, Dictionary<EntityId, GroupId>>.Enumerator m_groupIndexEnumerator;
			private MyGroup m_current;
			private readonly EntityId m_entityId;

			public EntityGroupEnumerator(MyScene scene, EntityId entityId)
			{
				m_scene = scene;
				m_entityId = entityId;
				if (m_scene != null)
					m_groupIndexEnumerator = m_scene.m_entityToGroup.GetEnumerator();
				else
					m_groupIndexEnumerator = default(Dictionary<Type, Dictionary<EntityId, GroupId>>.Enumerator);
				m_current = null;
			}

			public void Dispose()
			{
				if (m_scene == null)
					return;

				m_groupIndexEnumerator.Dispose();
			}

			public bool MoveNext()
			{
				if (m_scene == null)
					return false;

				// Reset first, so Current is null once the maps are exhausted.
				m_current = null;
				lock (m_scene.m_groups)
				{
					while (m_groupIndexEnumerator.MoveNext())
					{
						if (m_groupIndexEnumerator.Current.Value.TryGetValue(m_entityId, out var groupId) &&
							m_scene.m_groups.TryGetValue(groupId, out m_current))
							break;
					}
				}

				return m_current != null;
			}

			public void Reset()
			{
				if (m_scene == null)
					return;

				((System.Collections.IEnumerator)m_groupIndexEnumerator).Reset();
			}

			public MyGroup Current => m_current;

			object System.Collections.IEnumerator.Current => Current;
		}

		public GroupProxy<TGroup> Groups<TGroup>() where TGroup : MyGroup => new GroupProxy<TGroup>(this);

		/// <summary>
		/// Created and initialised under the m_groupManagers lock, so no caller receives a manager
		/// before Init has run.
		/// </summary>
		public MyGroupManager<TGroup> GetGroupManager<TGroup>() where TGroup : MyGroup, new()
		{
			lock (m_groupManagers)
			{
				if (!m_groupManagers.TryGetValue(typeof(TGroup), out var manager))
				{
					manager = MyGroup.Factory.CreateManager<TGroup>();
					m_groupManagers[typeof(TGroup)] = manager;
					manager.Init(this);
				}
				return (MyGroupManager<TGroup>)manager;
			}
		}

		/// <summary>
		/// Same cache keyed by Type, so both overloads share one manager per type.
		/// </summary>
		public MyGroupManager GetGroupManager(Type groupType)
		{
			lock (m_groupManagers)
			{
				if (!m_groupManagers.TryGetValue(groupType, out var manager))
				{
					manager = MyGroup.Factory.CreateManager(groupType);
					m_groupManagers[groupType] = manager;
					manager.Init(this);
				}
				return manager;
			}
		}

		/// <summary>
		/// Listener list for TObject from the type's manager; it is null when none exist.
		/// </summary>
		private List<IMyGroupListener<TObject>> GetListener<TGroup, TObject>()
			where TGroup : MyGroup, IMyGroup<TObject>, new() where TObject : IMyObject
		{
			var manager = GetGroupManager<TGroup>();
			return manager.GetListeners<TObject>();
		}

		/// <summary>
		/// Listeners run in list order before the change they are told about.
		/// </summary>
		private void OnUnion<TGroup, TObject>(TObject left, TObject right) where TGroup : MyGroup, IMyGroup<TObject>, new() where TObject : IMyObject
		{
			var listener = GetListener<TGroup, TObject>();
			if (listener == null)
				return;

			for (int i = 0; i < listener.Count; i++)
			{
				listener[i].OnUnion(left, right);
			}
		}

		private void OnLink<TGroup, TObject>(TObject left, TObject right) where TGroup : MyGroup, IMyGroup<TObject>, new() where TObject : IMyObject
		{
			var listener = GetListener<TGroup, TObject>();
			if (listener == null)
				return;

			for (int i = 0; i < listener.Count; i++)
			{
				listener[i].OnLink(left, right);
			}
		}

		private void OnUnlink<TGroup, TObject>(TObject left, TObject right) where TGroup : MyGroup, IMyGroup<TObject>, new() where TObject : IMyObject
		{
			var listener = GetListener<TGroup, TObject>();
			if (listener == null)
				return;

			for (int i = 0; i < listener.Count; i++)
			{
				listener[i].OnUnlink(left, right);
			}
		}

		private void OnDisconnect<TGroup, TObject>(TObject entity) where TGroup : MyGroup, IMyGroup<TObject>, new() where TObject : IMyObject
		{
			var listener = GetListener<TGroup, TObject>();
			if (listener == null)
				return;

			for (int i = 0; i < listener.Count; i++)
			{
				listener[i].OnDisconnect(entity);
			}
		}
		#endregion

		#region Persistence

		private IMyPersistenceComponent GetPersistence(MyGroup group) => Persistence.GetGroupPersistence(group);

		private void SetPersistence(MyGroup group, IMyPersistenceComponent persistence) => Persistence.SetForGroup(group, persistence);

		private void RemovePersistence(MyGroup group) => Persistence.RemoveGroup(group);

		/// <summary>
		/// Example: members with persistence A, null, A give A. First null then B gives B. A then B
		/// logs an error and keeps A. An empty group gets null.
		/// </summary>
		private void UpdatePersistence(MyGroup group)
		{
			IMyPersistenceComponent persistence = null;
			foreach (var entity in group.Entities)
			{
				var entityPersistence = Persistence.GetEntityPersistence(entity);
				if (persistence == null)
					persistence = entityPersistence;
				else if (entityPersistence != null && entityPersistence != persistence)
				{
					Log.Error(string.Format("Inconsistent entity persistence among members of group {0}: Options are {1}.", group, string.Join("; ", group.Entities.Select(x => Persistence.GetEntityPersistence(x)).Distinct())));
					break;
				}
			}
			SetPersistence(group, persistence);
		}

		/// <summary>
		/// The survivor adopts the absorbed group's persistence when it has none of its own.
		/// </summary>
		private void UpdatePersistenceAfterUnion(MyGroup mainGroup, MyGroup destroyedGroup)
		{
			UpdatePersistenceIncremental(mainGroup, GetPersistence(destroyedGroup));
		}

		private void UpdatePersistenceAfterAdd(MyGroup group, MyEntity added)
		{
			UpdatePersistenceIncremental(group, GetPersistence(added));
		}

		/// <summary>
		/// Adopts the other persistence when none is set, keeps the current one when the other is
		/// null, and logs while keeping the current one when they differ.
		/// </summary>
		private void UpdatePersistenceIncremental(MyGroup group, IMyPersistenceComponent otherPersistence)
		{
			var current = GetPersistence(group);
			if (current == null && otherPersistence != null)
			{
				SetPersistence(group, otherPersistence);
			}
			else
			{
				if (otherPersistence == null)
					return;
				if (current != otherPersistence)
				{
					Log.Error($"Inconsistent entity persistence among members of group {group}: Options are {current} and {otherPersistence}.");
				}
			}
		}

		#endregion

		#region Synchronization

		/// <summary>
		/// Only the server replicates, and only for groups with Sync set that are already
		/// replicated.
		/// </summary>
		private static bool ShouldSynchronize(MyGroup original) =>
			MyMultiplayer.IsServer && original.Sync && MyMultiplayer.ReplicationLayer.IsReplicated(original);

		/// <summary>
		/// Each group is replicated to the other immediately, then a blocking MergeGroup event
		/// carrying mergeFrom's id is raised. The local merge runs on every path.
		/// </summary>
		private void MergeGroupSynchronized(MyGroup original, MyGroup mergeFrom)
		{
			if (ShouldSynchronize(original))
			{
				// Merge implicitly replicates. It is a safe way to define which group remains.
				MyMultiplayer.ReplicateImmediately(original, mergeFrom);
				// One of the source groups must be destroyed.
				MyMultiplayer.ReplicateImmediately(mergeFrom, original);
				MyMultiplayer.RaiseBlockingEvent(original, mergeFrom, x => x.MergeGroup, mergeFrom.Id);
			}

			MergeGroupsInternal(original, mergeFrom);
		}

		/// <summary>
		/// On the server the event goes out before the local change. A replicated dependency gets a
		/// blocking event; otherwise a plain one is raised.
		/// </summary>
		private void GroupAddEntitySynchronized<TGroup, TObject>(TGroup group, TObject entity) where TGroup : MyGroup, IMyGroup<TObject>, new() where TObject : IMyObject
		{
			if (ShouldSynchronize(group))
			{
				var dependency = group.GetSyncDependency(entity);
				if (MyMultiplayer.ReplicationLayer.IsReplicated(dependency))
				{
					// Use the dependency as from group's perspective it is more important.
					// For instance, if an entity is added to a block-only group, it does not matter than much
					// in the reverse direction: any entity sharing the same group must have validated it can have 
					// the block in it's group.
					MyMultiplayer.ReplicateImmediately(group, dependency);
					// Add the entity.
					MyMultiplayer.RaiseBlockingEvent((MyGroup)group, dependency, x => x.AddEntityToGroup, (TypeId)typeof(IMyGroup<TObject>), entity.Id);
				}
				else
				{
					MyMultiplayer.RaiseEvent((MyGroup)group, x => x.AddEntityToGroup, (TypeId)typeof(IMyGroup<TObject>), entity.Id);
				}
			}

			GroupAddEntityInternal(group, entity);
		}

		/// <summary>
		/// Replicates removal, then removes locally.
		/// </summary>
		private void GroupRemoveEntitySynchronized<TGroup, TObject>(TGroup group, TObject entity) where TGroup : MyGroup, IMyGroup<TObject>, new() where TObject : IMyObject
		{
			if (ShouldSynchronize(group))
				MyMultiplayer.RaiseEvent((MyGroup)group, x => x.RemoveEntityFromGroup, (TypeId)typeof(IMyGroup<TObject>), entity.Id);

			GroupRemoveEntityInternal(group, entity);
		}

		private void GroupAddLinkSynchronized<TGroup, TObject>(TGroup group, TObject left, TObject right) where TGroup : MyGroup, IMyGroup<TObject> where TObject : IMyObject
		{
			if (ShouldSynchronize(group))
				MyMultiplayer.RaiseEvent((MyGroup)group, x => x.AddLinkToGroup, (TypeId)typeof(IMyGroup<TObject>), left.Id, right.Id);

			GroupAddLinkInternal(group, left, right);
		}

		private bool GroupRemoveLinkSynchronized<TGroup, TObject>(TGroup group, TObject left, TObject right) where TGroup : MyGroup, IMyGroup<TObject> where TObject : IMyObject
		{
			if (ShouldSynchronize(group))
				MyMultiplayer.RaiseEvent((MyGroup)group, x => x.RemoveLinkFromGroup, (TypeId)typeof(IMyGroup<TObject>), left.Id, right.Id);

			return GroupRemoveLinkInternal(group, left, right);
		}

		private void GroupAddDataLinkSynchronized<TGroup, TObject, TLink>(TGroup group, TObject left, TObject right, TLink link) where TGroup : MyGroup, IMyGroup<TObject, TLink>, new() where TObject : IMyObject
		{
			if (ShouldSynchronize(group))
				MyMultiplayer.RaiseEvent((MyGroup)group, x => x.AddDataLinkToGroup, (TypeId)typeof(IMyGroup<TObject, TLink>), left.Id, right.Id, (object)link);

			GroupAddDataLinkInternal(group, left, right, link);
		}

		private void GroupAddMultiLinkSynchronized<TGroup, TObject, TLink>(TGroup group, TObject left, TObject right, TLink link) where TGroup : MyGroup, IMyGroupMultiLink<TObject, TLink>, new() where TObject : IMyObject
		{
			if (ShouldSynchronize(group))
				MyMultiplayer.RaiseEvent((MyGroup)group, x => x.AddMultiLinkToGroup, (TypeId)typeof(IMyGroupMultiLink<TObject, TLink>), left.Id, right.Id, (object)link);

			GroupAddMultiLinkInternal(group, left, right, link);
		}

		private bool GroupRemoveMultiLinkSynchronized<TGroup, TObject, TLink>(TGroup group, TObject left, TObject right, TLink link) where TGroup : MyGroup, IMyGroupMultiLink<TObject, TLink>, new() where TObject : IMyObject
		{
			if (ShouldSynchronize(group))
				MyMultiplayer.RaiseEvent((MyGroup)group, x => x.RemoveMultiLinkFromGroup, (TypeId)typeof(IMyGroupMultiLink<TObject, TLink>), left.Id, right.Id, (object)link);

			return GroupRemoveMultiLinkInternal(group, left, right, link);
		}

		/// <summary>
		/// Group data is updated first. The index then maps the entity behind the object, so a
		/// component maps its entity. Persistence is merged incrementally, the change event fires
		/// with previous null, and the operation is recorded.
		/// </summary>
		internal void GroupAddEntityInternal<TGroup, TObject>(TGroup instance, TObject groupEntity) where TGroup : MyGroup, IMyGroup<TObject>, new() where TObject : IMyObject
		{
			instance.AddEntity(groupEntity);
			var map = GetEntityGroupMap(instance.GetType(), true);
			var entity = instance.GetEntity(groupEntity);

			lock (m_groups)
			{
				map[entity.Id] = instance.Id;
			}

			UpdatePersistenceAfterAdd(instance, entity);
			RaiseEntityGroupChanged<TGroup, MyEntity>(entity, null, instance);
			var record = OperationRecord.AddEntity(instance, groupEntity);
			Record(record);
		}

		/// <summary>
		/// The change event fires while the object is still a member; the object is then unmapped
		/// and removed.
		/// </summary>
		internal void GroupRemoveEntityInternal<TGroup, TObject>(TGroup group, TObject entity) where TGroup : MyGroup, IMyGroup<TObject>, new() where TObject : IMyObject
		{
			RaiseEntityGroupChanged(entity, group, null);
			lock (m_groups)
			{
				var map = GetEntityGroupMap<TGroup>();
				map.Remove(group.GetEntityId(entity));
			}
			group.RemoveEntity(entity);

			var record = OperationRecord.RemoveEntity(group, entity);
			Record(record);
		}

		/// <summary>
		/// Edge-only: membership and index stay as they are because UnionInternal already made both
		/// endpoints members.
		/// </summary>
		internal void GroupAddLinkInternal<TGroup, TObject>(TGroup group, TObject left, TObject right) where TGroup : MyGroup, IMyGroup<TObject> where TObject : IMyObject
		{
			group.AddLink(left, right);

			var record = OperationRecord.AddLink(group, left, right);
			Record(record);
		}

		internal bool GroupRemoveLinkInternal<TGroup, TObject>(TGroup group, TObject left, TObject right) where TGroup : MyGroup, IMyGroup<TObject> where TObject : IMyObject
		{
			var result = group.RemoveLink(left, right);

			var record = OperationRecord.RemoveLink(group, left, right);
			Record(record);

			return result;
		}

		internal void GroupAddDataLinkInternal<TGroup, TObject, TLink>(TGroup group, TObject left, TObject right, TLink link) where TGroup : MyGroup, IMyGroup<TObject, TLink>, new() where TObject : IMyObject
		{
			group.AddLink(left, right, link);

			var record = OperationRecord.AddDataLink(group, left, right, link);
			Record(record);
		}

		internal void GroupAddMultiLinkInternal<TGroup, TObject, TLink>(TGroup group, TObject left, TObject right, TLink link) where TGroup : MyGroup, IMyGroupMultiLink<TObject, TLink>, new() where TObject : IMyObject
		{
			group.AddLink(left, right, link);

			var record = OperationRecord.AddMultiLink(group, left, right, link);
			Record(record);
		}

		internal bool GroupRemoveMultiLinkInternal<TGroup, TObject, TLink>(TGroup group, TObject left, TObject right, TLink link) where TGroup : MyGroup, IMyGroupMultiLink<TObject, TLink>, new() where TObject : IMyObject
		{
			var result = group.RemoveLink(left, right, link);

			var record = OperationRecord.RemoveMultiLink(group, left, right, link);
			Record(record);

			return result;
		}

		/// <summary>
		/// mergeFrom's member list is read after Merge to remap each entity to the survivor.
		/// Destroy is then called with unMapEntities false, because those entries now point at the
		/// survivor and unmapping would erase them.
		/// </summary>
		internal void MergeGroupsInternal(MyGroup instance, MyGroup mergeFrom)
		{
			// Don't touch data in m_groups outside lock, it could mess up for other threads.
			var map = GetEntityGroupMap(instance.GetType(), true);
			instance.Merge(mergeFrom);
			lock (m_groups)
			{
				foreach (var e in mergeFrom.Entities)
				{
					map[e.EntityId] = instance.Id;
				}
			}

			UpdatePersistenceAfterUnion(instance, mergeFrom);

			foreach (var entity in mergeFrom.Entities)
				RaiseEntityGroupChanged(entity, instance.GetType(), mergeFrom, instance);
			Destroy(mergeFrom, false);

			// Record
			var record = OperationRecord.Merge(instance, mergeFrom);
			Record(record);
		}

		#endregion

		#endregion

		/// <summary>
		/// Struct enumerable over non-staging scenes from the static registry.
		/// </summary>
		public struct ActiveSceneEnumerable : IEnumerable<MyScene>
		{
			public ActiveSceneEnumerator GetEnumerator() => ActiveSceneEnumerator.Create();

			IEnumerator<MyScene> IEnumerable<MyScene>.GetEnumerator() => GetEnumerator();

			System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator() => GetEnumerator();
		}

		public struct ActiveSceneEnumerator : IEnumerator<MyScene>
		{
			private HashSet<MyScene>.Enumerator m_enumerator;

			private ActiveSceneEnumerator(HashSet<MyScene>.Enumerator enumerator)
			{
				m_enumerator = enumerator;
			}

			public void Dispose()
			{
				m_enumerator.Dispose();
			}

			/// <summary>
			/// Skips staging scenes and stops when the set is exhausted.
			/// </summary>
			public bool MoveNext()
			{
				while (m_enumerator.MoveNext())
				{
					if (!m_enumerator.Current.Staging)
						return true;
				}
				return false;
			}

			public void Reset()
			{
				((System.Collections.IEnumerator)m_enumerator).Reset();
			}

			public MyScene Current => m_enumerator.Current;

			object System.Collections.IEnumerator.Current => Current;

			/// <summary>
			/// Enumerates the static registry directly.
			/// </summary>
			public static ActiveSceneEnumerator Create() => new ActiveSceneEnumerator(m_scenes.GetEnumerator());
		}
	}
}
