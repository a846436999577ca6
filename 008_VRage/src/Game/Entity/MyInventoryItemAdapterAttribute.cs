/*
 * Marks a class as an inventory item adapter for a given type. A class may carry several of these,
 * and a null type is rejected at construction.
 */
using System;

namespace VRage.Game.Entity
{
	[AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
	public class MyInventoryItemAdapterAttribute : Attribute
	{
		readonly Type m_adaptedType;


		public MyInventoryItemAdapterAttribute(Type adaptedType)
		{
			if (adaptedType == null)
				throw new ArgumentNullException("adaptedType");
			m_adaptedType = adaptedType;
		}

		public Type AdaptedType { get { return m_adaptedType; } }
	}
}
