/*
 * Lets the component debugger list the current session's components and filter them by type,
 * always through the static session.
 */
using System.Collections.Generic;
using System.Linq;
using VRage.Components;

namespace VRage.Session
{
	class MySessionComponentDebugger : ComponentDebugger
	{
		public override IEnumerable<IComponent> Instances => MySession.Static.Components;
		public override IEnumerable<TChildComponent
		> OfType<TChildComponent>() => MySession.Static.OfType<TChildComponent>();
	}
}
