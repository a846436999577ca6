/*
 * Names a session component by its object builder type and finds that component in a session
 * through the session's container interface. Equality, hashing, the operators and the default
 * comparer all compare only that type, so two ids made from the same type act as the same key.
 */
using System.Collections.Generic;
using VRage.Collections;
using VRage.Network;
using VRage.ObjectBuilder;
using VRage.Scene;
using VRage.Serialization;

namespace VRage.Session
{
	public struct SessionComponentId : IMyObjectIdentifier<MySession, MySessionComponent>, IMyObjectIdentifier
	{
		/// <remarks>
		/// Serialization does not work with types otherwise, which we can work around by naming it something it deserializes into.
		/// </remarks>
		[Serialize]
		private TypeId m_typeId { get { return (TypeId)m_type; } set { m_type = (MyObjectBuilderType)value; } }

		private MyObjectBuilderType m_type;

		public MyObjectBuilderType Value { get { return m_type; } }

		public SessionComponentId(MyObjectBuilderType type) { m_type = type; }
		/// <summary>
		/// Takes the type the component factory reports for this component, so it matches an id
		/// built directly from that type.
		/// </summary>
		public SessionComponentId(MySessionComponent component) { m_type = MySessionComponentFactory.Get().GetObjectBuilderType(component); }

		public override string ToString()
		{
			return string.Format("Session/{0}", m_type.ShortName);
		}

		#region Container

		public bool TryGetObject(MySession container, out MySessionComponent instance)
		{
			return ((IMyObjectContainer<SessionComponentId, MySessionComponent>)container).TryGetObject(this, out instance);
		}

		/// <summary>
		/// Untyped form for callers holding plain objects; a container that does not implement the
		/// typed interface makes the cast throw rather than return false.
		/// </summary>
		public bool TryGetObject(object container, out object instance)
		{
			MySessionComponent typed;
			if (((IMyObjectContainer<SessionComponentId, MySessionComponent>)container).TryGetObject(this, out typed))
			{
				instance = typed;
				return true;
			}
			// Out parameters must be set on every path, so a failed lookup yields null.
			instance = null;
			return false;
		}
		#endregion

		/// <summary>
		/// Matches Equals and GetHashCode, so collections using it agree with the == operator.
		/// </summary>
		[DefaultComparer]
		public readonly static IEqualityComparer<SessionComponentId> Comparer = new TypeEqualityComparer();
		private sealed class TypeEqualityComparer : IEqualityComparer<SessionComponentId>
		{
			public bool Equals(SessionComponentId x, SessionComponentId y) { return x.m_type.Equals(y.m_type); }
			public int GetHashCode(SessionComponentId obj) { return obj.m_type.GetHashCode(); }
		}

		public bool Equals(SessionComponentId other)
		{
			return m_type.Equals(other.m_type);
		}

		public override bool Equals(object obj)
		{
			if (obj == null)
				return false;
			return obj is SessionComponentId && Equals((SessionComponentId)obj);
		}

		public override int GetHashCode()
		{
			return m_type.GetHashCode();
		}

		public static bool operator ==(SessionComponentId left, SessionComponentId right) { return left.Equals(right); }
		public static bool operator !=(SessionComponentId left, SessionComponentId right) { return !left.Equals(right); }
	}
}
