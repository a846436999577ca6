/*
 * Gives session code a single shared instance, set in OnLoad and cleared in OnUnload, that passes
 * timed, repeating and fixed updates on to the component's Scheduler. Each scheduling method first
 * checks that a session exists and throws otherwise. Every public scheduling entry point is marked
 * obsolete.
 */
using VRage.Engine;
using VRage.Session;
using System;

namespace VRage.Systems
{
	[MySessionComponent(null, AlwaysOn = true)]
	[Obsolete("MyUpdateScheduler is obsolete, use scheduling methods in your component (session, entity, system, group, etc.) or one of their schedulers.")]
	public class MyUpdateComponent : MySessionComponent
	{
		/// <summary>
		/// Set on load and cleared on unload. It is null outside a loaded session, so callers must
		/// check it before use.
		/// </summary>
		public static MyUpdateComponent Static;

		public const string ObsoleteMessage = "MyUpdateScheduler is obsolete, use scheduling methods in your component (session, entity, system, group, etc.) or one of their schedulers.";

		protected override void OnLoad()
		{
			Static = this;
		}

		protected override void OnUnload()
		{
			Static = null;
			base.OnUnload();
		}

		[Obsolete(ObsoleteMessage)]
		public void Schedule(MyTimedUpdate timedUpdate, long delay = 0)
		{
			// Throws when no session exists, rather than handing the callback to a scheduler that
			// is not running.
			if (MySession.Static == null)
				throw new NullReferenceException("MyUpdateComponent.Schedule(): Session is not available");

			Scheduler.AddScheduledCallback(timedUpdate, delay);
		}

		[Obsolete(ObsoleteMessage)]
		public void AddForUpdate(MyTimedUpdate timedUpdate, long intervalMilliseconds)
		{
			if (MySession.Static == null)
				throw new NullReferenceException("MyUpdateComponent.AddForUpdate(): Session is not available");

			Scheduler.AddScheduledUpdate(timedUpdate, intervalMilliseconds);
		}

		[Obsolete(ObsoleteMessage)]
		public long RemoveFromUpdate(MyTimedUpdate timedUpdate)
		{
			if (MySession.Static == null)
				throw new NullReferenceException("MyUpdateComponent.RemoveFromUpdate(): Session is not available");

			return Scheduler.RemoveScheduledUpdate(timedUpdate);
		}

		[Obsolete(ObsoleteMessage)]
		public void AddFixedUpdate(MyFixedUpdate update, int updateOrder = 0)
		{
			if (MySession.Static == null)
				throw new NullReferenceException("MyUpdateComponent.AddFixedUpdate(): Session is not available");

			Scheduler.AddFixedUpdate(update, updateOrder);
		}

		[Obsolete(ObsoleteMessage)]
		public void RemoveFixedUpdate(MyFixedUpdate update)
		{
			if (MySession.Static == null)
				throw new NullReferenceException("MyUpdateComponent.RemoveFixedUpdate(): Session is not available");

			Scheduler.RemoveFixedUpdate(update);
		}
	}
}
