/*
 * Pairs an entity id with a component definition id in a value type that can be serialized and
 * remapped, and converts implicitly to and from EntityComponentId. Equality and hashing both use
 * the two fields, so equal values hash alike and can serve as dictionary keys.
 */
using ProtoBuf;
using VRage.Game;
using VRage.ModAPI;
using VRage.ObjectBuilder;
using VRage.ObjectBuilders;
using VRage.Serialization.Xml;

namespace VRage.Scene
{
	/// <summary>
	/// Serializable way to reference entity components
	/// </summary>
	[MyXmlSerializable]
	public struct SerializableEntityComponentId : IMyRemappable
	{

		public EntityId EntityId;
		public SerializableDefinitionId ComponentId;

		public SerializableEntityComponentId(EntityId entity, SerializableDefinitionId definitionId)
		{
			EntityId = entity;
			ComponentId = definitionId;
		}

		public static implicit operator SerializableEntityComponentId(EntityComponentId compId)
		{
			return new SerializableEntityComponentId(compId.EntityId, compId.Component);
		}

        public static implicit operator EntityComponentId(SerializableEntityComponentId compId)
        {
            return new EntityComponentId(compId.EntityId, compId.ComponentId);
        }

        /// <summary>
        /// Only EntityId is rewritten, in place through ref; ComponentId stays unchanged. Calling
        /// this on a temporary copy of the struct would discard the new id.
        /// </summary>
        public void Remap(IMySceneRemapper remapper)
        {
            remapper.Remap(ref EntityId);
        }

        public bool Equals(SerializableEntityComponentId other)
        {
            return EntityId.Equals(other.EntityId) && ComponentId.Equals(other.ComponentId);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            // The type test rejects boxed values of any other type before unboxing for the field
            // comparison.
            return obj is SerializableEntityComponentId && Equals((SerializableEntityComponentId)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the multiply wrap on overflow instead of throwing, and scaling by
                // 397 keeps the two hashes from cancelling when combined.
                return (EntityId.GetHashCode() * 397) ^ ComponentId.GetHashCode();
            }
        }

        public static bool operator ==(SerializableEntityComponentId left, SerializableEntityComponentId right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(SerializableEntityComponentId left, SerializableEntityComponentId right)
        {
            return !left.Equals(right);
        }
    }
}
