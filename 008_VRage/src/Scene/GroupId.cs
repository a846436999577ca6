/*
 * Works like EntityId but for groups: a typed ulong that compares and hashes by value, prints as
 * 16 hex digits, writes decimal to XML, and resolves through the scene's group lookup. Unlike
 * EntityId, it defines no Null constant.
 */
using System.Collections.Generic;
using System.Xml;
using System.Xml.Schema;
using System.Xml.Serialization;
using VRage.Collections;
using VRage.Game.Entity;
using VRage.Network;
using VRage.Serialization;

namespace VRage.Scene
{
	[RpcSerializable]
	public struct GroupId : IMyObjectIdentifier<MyScene, MyGroup>, IMyObjectIdentifier, IXmlSerializable
	{
		private sealed class ValueEqualityComparer : IEqualityComparer<GroupId>
		{
			public bool Equals(GroupId x, GroupId y)
			{
				return x.m_value == y.m_value;
			}

			public int GetHashCode(GroupId obj)
			{
				return obj.m_value.GetHashCode();
			}
		}

		[DefaultComparer]
		public static readonly IEqualityComparer<GroupId> Comparer = new ValueEqualityComparer();

		[Serialize]
		private ulong m_value;

		public ulong Value => m_value;

		public GroupId(ulong value)
		{
			m_value = value;
		}

		/// <summary>
		/// Reinterprets the bits, so negative inputs wrap: -2 becomes FFFFFFFFFFFFFFFE.
		/// </summary>
		public static implicit operator GroupId(long groupId)
		{
			return new GroupId((ulong) groupId);
		}

		public static implicit operator GroupId(ulong groupId)
		{
			return new GroupId(groupId);
		}

		public bool TryGetObject(MyScene scene, out MyGroup instance)
		{
			return scene.TryGetGroup(this, out instance);
		}

		/// <summary>
		/// The direct cast means an argument that is not a MyScene throws InvalidCastException
		/// rather than returning false.
		/// </summary>
		bool IMyObjectIdentifier.TryGetObject(object scene, out object instance)
		{
			MyGroup instance2;
			if (TryGetObject((MyScene) scene, out instance2))
			{
				instance = instance2;
				return true;
			}
			instance = null;
			return false;
		}

		public bool Equals(GroupId other)
		{
			return m_value == other.m_value;
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
			{
				return false;
			}
			return obj is GroupId && Equals((GroupId) obj);
		}

		public override int GetHashCode()
		{
			return m_value.GetHashCode();
		}

		public static bool operator ==(GroupId left, GroupId right)
		{
			return left.Equals(right);
		}

		public static bool operator !=(GroupId left, GroupId right)
		{
			return !left.Equals(right);
		}

		public override string ToString()
		{
			// Zero-padded uppercase hex, so 4096 gives 0000000000001000. XML uses decimal instead,
			// so the two text forms can't be swapped.
			return m_value.ToString("X16");
		}

		public XmlSchema GetSchema()
		{
			return null;
		}

		public void ReadXml(XmlReader reader)
		{
			// ReadString takes the element text, ulong.Parse requires decimal digits and throws
			// otherwise, and Read then steps past the closing tag.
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
