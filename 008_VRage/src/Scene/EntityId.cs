/*
 * Wraps a 64-bit unsigned entity number as a typed id that compares and hashes by value, prints in
 * hex, reads and writes XML, and resolves to a live entity through a scene. Implicit conversions
 * from long and ulong let plain numbers be used wherever an EntityId is expected.
 */
using VRage.Collections;
using VRage.Game.Entity;
using VRage.Network;
using VRage.Serialization;
using System.Collections.Generic;
using System.Diagnostics;
using System.Xml.Schema;
using System.Xml;
using System.Xml.Serialization;

namespace VRage.Scene
{
	[RpcSerializable]
	[DebuggerDisplay("{ToString()}")]
	public struct EntityId : IMyObjectIdentifier<MyScene, MyEntity>, IMyObjectIdentifier, IXmlSerializable
	{
		private sealed class ValueEqualityComparer : IEqualityComparer<EntityId>
		{
			public bool Equals(EntityId x, EntityId y)
			{
				return x.m_value == y.m_value;
			}

			public int GetHashCode(EntityId obj)
			{
				return obj.m_value.GetHashCode();
			}
		}

		[DefaultComparer]
		public static readonly IEqualityComparer<EntityId> Comparer = new ValueEqualityComparer();

		/// <summary>
		/// The zero id, built through the long conversion.
		/// </summary>
		public static readonly EntityId Null = 0L;

		[Serialize]
		private ulong m_value;

		[NoSerialize]
		public ulong Value => m_value;

		public EntityId(ulong value)
		{
			m_value = value;
		}

		/// <summary>
		/// Reinterprets the bits, so negative values wrap: -1 becomes FFFFFFFFFFFFFFFF.
		/// </summary>
		public static implicit operator EntityId(long entityId)
		{
			return new EntityId((ulong) entityId);
		}

		public static implicit operator EntityId(ulong entityId)
		{
			return new EntityId(entityId);
		}

		public bool TryGetObject(MyScene scene, out MyEntity instance)
		{
			return scene.TryGetEntity(this, out instance);
		}

		/// <summary>
		/// Casts directly to MyScene, so an argument of any other type throws InvalidCastException
		/// instead of returning false.
		/// </summary>
		bool IMyObjectIdentifier.TryGetObject(object scene, out object instance)
		{
			MyEntity instance2;
			if (TryGetObject((MyScene) scene, out instance2))
			{
				instance = instance2;
				return true;
			}
			instance = null;
			return false;
		}

		public bool Equals(EntityId other)
		{
			return m_value == other.m_value;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			if (obj is EntityId)
			{
				EntityId other = (EntityId) obj;
				return Equals(other);
			}
			return false;
		}

		public override int GetHashCode()
		{
			return m_value.GetHashCode();
		}

		public static bool operator ==(EntityId left, EntityId right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(EntityId left, EntityId right)
		{
			return !left.Equals(right);
		}

		public override string ToString()
		{
			return m_value.ToString("X16");
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		/// <summary>
		/// Expects the decimal text that WriteXml writes, not the hex from ToString, and
		/// ulong.Parse throws on anything else. The final Read moves past the closing tag, so the
		/// caller continues after this element.
		/// </summary>
		public void ReadXml(XmlReader reader)
		{
			string s = reader.ReadString();
			m_value = ulong.Parse(s);
			reader.Read();
		}

		public void WriteXml(XmlWriter writer)
		{
			writer.WriteString(m_value.ToString());
		}
	}
}
