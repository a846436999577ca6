/*
 * Exposes the groups of every active scene to the component debugger. It can return all of them or
 * only those fetched for a requested type.
 */
using System.Collections.Generic;
using VRage.Components;
using VRage.ModAPI;

namespace VRage.Scene
{
	class MyGroupDebugger : ComponentDebugger
	{
		public override IEnumerable<IComponent> Instances
		{
			get
			{
				foreach (var scene in MyScene.ActiveScenes)
				{
					foreach (MyGroup group in scene.GetAllGroups())
						yield return group;
				}
			}
		}

		public override IEnumerable<TChildComponent> OfType<TChildComponent>()
		{
			foreach (var scene in MyScene.ActiveScenes)
			{
				foreach (MyGroup group in scene.GetAllGroups(typeof (TChildComponent)))
					yield return group as TChildComponent;
			}
		}
	}
}
