/*
 * Stands in as a scene component container that never holds anything: lookups fail with a null
 * component and enumeration yields nothing.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VRage.Scene
{
	internal class MyDummySceneComponentContainer : IMySceneComponentContainer
	{
		/// <summary>
		/// Private, so the shared Instance below is the only object of this type.
		/// </summary>
		private MyDummySceneComponentContainer()
		{ }

		public bool TryGetComponent(Type componentType, out IMySceneComponent component)
		{
			component = null;
			return false;
		}

		public IEnumerator<IMySceneComponent> GetEnumerator()
		{
			return Enumerable.Empty<IMySceneComponent>().GetEnumerator();
		}

		System.Collections.IEnumerator System.Collections.IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}

		public static IMySceneComponentContainer Instance = new MyDummySceneComponentContainer();
	}
}
