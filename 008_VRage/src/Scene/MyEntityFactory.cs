/*
 * Extends the entity object factory so that each registered entity type is also indexed by the
 * component factory, when one exists, and gets container event listening set up.
 */
using System;
using System.Collections.Concurrent;
using VRage.Components;
using VRage.Factory;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.ObjectBuilders;
using VRage.Utils;

namespace VRage.Scene
{
	public class MyEntityFactory : MyObjectFactory<MyEntityTypeAttribute, MyEntity>
	{
		protected override void RegisterDescriptor(MyEntityTypeAttribute descriptor, Type type)
		{
			base.RegisterDescriptor(descriptor, type);
			MyComponentFactory.Static?.Index(type);
			MyEntityComponent.Factory.AddContainerEventListener(type);
		}

		/// <summary>
		/// Hides the base Get and casts the shared base instance, so that instance must be a
		/// MyEntityFactory or the cast throws.
		/// </summary>
		new public static MyEntityFactory Get()
		{
			return (MyEntityFactory)MyObjectFactory<MyEntityTypeAttribute, MyEntity>.Get();
		}
	}
}
