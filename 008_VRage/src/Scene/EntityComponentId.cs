/*
 * Identifies a component by the entity that owns it plus the component's definition id, so it can
 * cross the network and later be turned back into the live component. Resolution can start from a
 * scene (entity lookup, then component lookup), from an entity, or from a component container, and
 * the untyped TryGetObject picks among these by the container's runtime type. Equality, Comparer
 * and the hash all use both parts.
 */
using VRage.Collections;
using VRage.Game;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.Network;
using VRage.ObjectBuilders;
using VRage.Serialization;
using System.Collections.Generic;

namespace VRage.Scene
{
	[RpcSerializable]
	public struct EntityComponentId : IMyObjectIdentifier<MyScene, MyEntityComponent>, IMyObjectIdentifier, IMyObjectIdentifier<MyEntity, MyEntityComponent>, IMyObjectIdentifier<MyEntityComponentContainer, MyEntityComponent>
	{
		/// <summary>
		/// Gives the same answers as Equals and GetHashCode below, so collections behave the same
		/// with this comparer or the default one.
		/// </summary>
		[DefaultComparer]
		public static readonly IEqualityComparer<EntityComponentId> Comparer = new EntityIdComponentEqualityComparer();

		private sealed class EntityIdComponentEqualityComparer : IEqualityComparer<EntityComponentId>
		{
			public bool Equals(EntityComponentId x, EntityComponentId y)
			{
				return x.m_entityId == y.m_entityId && x.m_component.Equals(y.m_component);
			}

			public int GetHashCode(EntityComponentId obj)
			{
				// Multiplying by 397 before the XOR means equal entity and component hashes don't
				// cancel to zero, as they would with a plain XOR.
				return obj.m_entityId.GetHashCode() * 397 ^ obj.m_component.GetHashCode();
			}
		}

		[Serialize]
		private EntityId m_entityId;

		/// <summary>
		/// Not serialized itself; the SerializableComponentId property below converts it to and
		/// from the form that is serialized.
		/// </summary>
		private MyDefinitionId m_component;

		[Serialize]
		private SerializableDefinitionId SerializableComponentId
		{
			get
			{
				return (SerializableDefinitionId) m_component;
			}
			set
			{
				m_component = (MyDefinitionId) value;
			}
		}

		public EntityId EntityId => m_entityId;

		public MyDefinitionId Component => m_component;

		public EntityComponentId(EntityId entityId, MyDefinitionId component)
		{
			m_entityId = entityId;
			m_component = component;
		}

		/// <summary>
		/// Reads the owner from component.Entity, so the component must already be attached to an
		/// entity.
		/// </summary>
		public EntityComponentId(MyEntityComponent component)
		{
			m_entityId = (EntityId) component.Entity.Id.Value;
			m_component = component.DefinitionId;
		}

		/// <summary>
		/// A missing entity gives false with a null instance; otherwise the result is the entity's
		/// own component lookup.
		/// </summary>
		public bool TryGetObject(MyScene scene, out MyEntityComponent instance)
		{
			MyEntity entity;
			if (!scene.TryGetEntity(m_entityId, out entity))
			{
				instance = null;
				return false;
			}
			return entity.Components.TryGet(m_component, out instance);
		}

		public bool TryGetObject(MyEntity container, out MyEntityComponent instance)
		{
			return container.Components.TryGet(m_component, out instance);
		}

		public bool TryGetObject(MyEntityComponentContainer container, out MyEntityComponent instance)
		{
			return container.TryGet(m_component, out instance);
		}

		bool IMyObjectIdentifier.TryGetObject(object container, out object instance)
		{
			MyEntityComponent instance2;
			MyScene scene;
			MyEntity entity;
			MyEntityComponentContainer container2;
			// Tried in the order scene, entity, container; any other type, a null container or a
			// failed lookup ends in false with a null instance.
			if ((scene = container as MyScene) != null)
			{
				if (TryGetObject(scene, out instance2))
				{
					instance = instance2;
					return true;
				}
			}
			else if ((entity = container as MyEntity) != null)
			{
				if (TryGetObject(entity, out instance2))
				{
					instance = instance2;
					return true;
				}
			}
			else if ((container2 = container as MyEntityComponentContainer) != null)
			{
				if (TryGetObject(container2, out instance2))
				{
					instance = instance2;
					return true;
				}
			}
			instance = null;
			return false;
		}

		public override string ToString()
		{
			// EntityId is not IFormattable, so the X16 specifier is ignored and EntityId.ToString
			// supplies the padding itself: 255 prints as 00000000000000FF.
			return $"Entity({EntityId:X16})/{Component}";
		}

		public bool Equals(EntityComponentId other)
		{
			return m_entityId == other.m_entityId && m_component.Equals(other.m_component);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (obj is EntityComponentId)
			{
				EntityComponentId other = (EntityComponentId) obj;
				return Equals(other);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return m_entityId.GetHashCode() * 397 ^ m_component.GetHashCode();
		}

		public static bool operator ==(EntityComponentId left, EntityComponentId right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(EntityComponentId left, EntityComponentId right)
		{
			return !left.Equals(right);
		}
	}
}
