/*
 * Routes named string events between the components of one entity container. A listener is
 * registered for an event id only if some component in the container, or the entity itself,
 * reports that id through IMyComponentEventProvider. Listeners for each id are combined into one
 * multicast delegate in a lazily created dictionary. Invoke calls that delegate with the id and,
 * on the server, can broadcast the id so clients run their own handlers through InvokeClient. The
 * extension methods reach the bus through its container, and all handlers are dropped when the bus
 * leaves its container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Game.SessionComponents;
using VRage.Logging;
using VRage.Network;
using VRage.ObjectBuilders.Components;
using VRageMath;

namespace VRage.Game.Components
{
	[MyComponentAttribute(typeof(MyObjectBuilder_ComponentEventBus),AllowAutomaticCreation=true)]
	[ReplicatedComponentAttribute]
	public class MyComponentEventBus : MyEntityComponent, IMyEventProxy, IMyEventOwner
	{
		/// <summary>
		/// When set, every handled invocation also shows the event id as red floating text at the
		/// centre of the entity's bounds.
		/// </summary>
		public static bool DebugDrawEvents = false;

		/// <summary>
		/// Stays null until the first TryAddListener call, so every reader checks for null first.
		/// </summary>
		Dictionary<string, Action<string>> m_handlers;

		/// <summary>
		/// Behaves like TryAddListener but also logs an error when no provider declares the id.
		/// </summary>
		public bool AddListener(string eventId, Action<string> listener)
		{
			if(listener == null)
			{
				MyLog.Default.Error("While adding listener for event {0}, listener was null.");
				return false;
			}
			if (!TryAddListener(eventId, listener))
			{
				MyLog.Default.Error("Event {0} could not be hooked, could not find any component providing it.", new object[] { eventId });
				return false;
			}
			return true;
		}

		public bool TryAddListener(string eventId, Action<string> listener)
		{
			if(listener == null)
			{
				MyLog.Default.Error("While adding listener for event {0}, listener was null.");
				return false;
			}

			if(m_handlers == null)
				m_handlers = new Dictionary<string, Action<string>>();

			// Ids that no provider declares are refused, so a listener cannot wait on an event
			// that nothing raises.
			if (!FindProvider(eventId))
				return false;

			Action<string> handler;
			if(m_handlers.TryGetValue(eventId, out handler))
			{
				// A delegate already in the list is not added again, so it still runs once per
				// event.
				if (!handler.GetInvocationList().Contains(listener))
				handler += listener;
			}
			else
				handler = listener;

			// Delegates are immutable and += makes a new instance, so the result must be written
			// back.
			m_handlers[eventId] = handler;

			return true;
		}

		private bool FindProvider(string name)
		{
			//Try find some child
			MyEntityComponent provider = null;
			foreach(var child in Container)
			{
				var prov = child as IMyComponentEventProvider;
				if(prov != null && prov.HasEvent(name))
				{
					// The first provider found is kept and any later one only logs a warning;
					// registration succeeds either way.
					if(provider == null)
						provider = child;
					else
					{
						MyLog.Default.Warning("Component {0} redefines event {1}, that was already defined for component {2}.", new object[] {child, name, provider});
					}

				}
			}

			if (provider != null)
				return true;

			//Try as self
			var selfprov = Entity as IMyComponentEventProvider;
			if(selfprov != null && selfprov.HasEvent(name))
				return true;

			return false;
		}

		public void RemoveListener(string id, Action<string> listener)
		{
			if(m_handlers == null)
				return;

			Action<string> handler;
			if(!m_handlers.TryGetValue(id, out handler))
				return;
			handler -= listener;
			// Removing the last listener leaves null, so the entry is deleted; removing an absent
			// listener leaves the delegate unchanged.
			if(handler == null)
			{
				m_handlers.Remove(id);
			}
			else
				m_handlers[id] = handler;
		}

		public void Invoke(string id, bool replicateIfServer = false)
		{
			if (string.IsNullOrWhiteSpace(id))
				return;
			if (m_handlers == null)
				return;
			Action<string> handler;
			if (m_handlers.TryGetValue(id, out handler))
			{
				handler.Invoke(id);
				if (DebugDrawEvents)
					MyDebugFloatingTexts.AddText(Entity.PositionComp.WorldAABB.Center, Entity.PositionComp.WorldMatrix.Up, "Event: " + id, Color.Red, 1, 1);
			}
			// The broadcast happens even when there is no local handler; clients only run their
			// own handlers and do not broadcast again.
			if (replicateIfServer && VRage.Network.MyMultiplayer.IsServer)
			{
				VRage.Network.MyMultiplayer.RaiseEvent(this, x => x.InvokeClient, id);
			}
		}

		[VRage.Network.Event, VRage.Network.Reliable, VRage.Network.Broadcast]
		void InvokeClient(string id)
		{
			if (m_handlers == null)
				return;
			Action<string> handler;
			if (m_handlers.TryGetValue(id, out handler))
			{
				handler.Invoke(id);
				if (DebugDrawEvents)
					MyDebugFloatingTexts.AddText(Entity.PositionComp.WorldAABB.Center, Entity.PositionComp.WorldMatrix.Up, "Event: " + id, Color.Red, 1, 1);
			}
		}

		public override void OnBeforeRemovedFromContainer()
		{
			base.OnBeforeRemovedFromContainer();
			if(m_handlers != null)
				m_handlers.Clear();
		}
	}

	public static class MyComponentEventExtensions
	{
		public static bool HookEvent(this MyEntityComponentContainer self, string name, Action<string> handler)
		{
			// A null name or a missing bus returns false without logging.
			if (name == null)
				return false;
			MyComponentEventBus bus;
			bus = self.Get<MyComponentEventBus>();
			if (bus == null)
				return false;
			return bus.AddListener(name, handler);
		}

		public static void UnHookEvent(this MyEntityComponentContainer self, string name, Action<string> handler)
		{
			if (name == null)
				return;
			MyComponentEventBus bus;
			bus = self.Get<MyComponentEventBus>();
			if (bus != null)
				bus.RemoveListener(name, handler);
		}
	}
}
