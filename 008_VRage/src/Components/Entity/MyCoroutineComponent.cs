/*
 * Runs IEnumerator-based coroutines on an entity during fixed updates, within a time budget for
 * each update. StartCoroutine wraps a routine in a MyCoroutine, adds it to a CachingList and
 * registers FixedUpdate the first time. FixedUpdate applies pending list changes and steps each
 * coroutine once until the budget runs out. It unregisters itself when the list is empty. A
 * coroutine that yields another MyCoroutine is paused: the yielded one joins the list and is
 * stepped on its own, and the waiter resumes once it finishes. The extension methods find or
 * create the component on an entity's container.
 */
using System;
using System.Collections;
using System.Diagnostics;
using VRage.Collections;
using VRage.Engine;
using VRage.Game.Components;
using VRage.Session;
using VRage.Utils;
using VRageMath;
using VRageRender;

namespace VRage.Components.Entity
{
    [MyComponent(typeof(MyObjectBuilder_CoroutineComponent), AllowAutomaticCreation = true)]
    public class MyCoroutineComponent : MyEntityComponent
    {
        public static bool EnableDebugDraw = false;
        /// <summary>
        /// Checked against a stopwatch started in each FixedUpdate; once it is spent, the
        /// coroutines left in the list are not stepped until a later update.
        /// </summary>
        public TimeSpan FrameBudget { get; set; } = TimeSpan.FromMilliseconds(0.1);

        /// <summary>
        /// Makes sure StartCoroutine registers FixedUpdate only once; it is cleared again when
        /// FixedUpdate unregisters itself on an empty list.
        /// </summary>
        private bool m_isUpdateRegistered = false;

        /// <summary>
        /// FixedUpdate calls ApplyChanges before and after its loop, around the adds and removes it
        /// makes while iterating.
        /// </summary>
        private CachingList<MyCoroutine> m_coroutines = new CachingList<MyCoroutine>();

        public int ActiveCoroutines => m_coroutines.Count;

        /// <summary>
        /// The routine is not stepped here; its first MoveNext happens in a later FixedUpdate. The
        /// returned handle can be passed to StopCoroutine or yielded from another coroutine to wait
        /// on it.
        /// </summary>
        public MyCoroutine StartCoroutine(IEnumerator routine)
        {
            var coroutine = new MyCoroutine(routine);

            m_coroutines.Add(coroutine);

            if(!m_isUpdateRegistered)
            {
                m_isUpdateRegistered = true;
                AddFixedUpdate(FixedUpdate);
            }

            return coroutine;
        }

        /// <summary>
        /// Removes the coroutine and releases any coroutine waiting on it, so that waiter advances
        /// again next update. It then recurses into whatever this coroutine was waiting on. For
        /// example, if A waits on B and B waits on C, stopping A also stops B and C.
        /// </summary>
        public void StopCoroutine(MyCoroutine routine)
        {
            m_coroutines.Remove(routine);

            foreach (var potantialWaiter in m_coroutines)
            {
                if (ReferenceEquals(potantialWaiter.WaitForCoroutine, routine))
                {
                    potantialWaiter.WaitForCoroutine = null;
                }
            }


            if (routine?.WaitForCoroutine != null)
            {
                StopCoroutine(routine.WaitForCoroutine);
            }
        }

        public void StopAllCoroutines()
        {
            m_coroutines.Clear();
        }

        [FixedUpdate(false, -1)]
        void FixedUpdate()
        {
            // A zero budget would trigger the break before any coroutine ran, so it is replaced
            // with 1 ms.
            if (FrameBudget.Ticks == 0)
            {
                FrameBudget = TimeSpan.FromMilliseconds(1); // Just in case
            }

            m_coroutines.ApplyChanges();


            Stopwatch byteWatch = new Stopwatch();
            byteWatch.Start();

            // Debug text starts at the entity's bounding-box centre and moves one unit down the
            // camera's up axis per line.
            var pos = Entity.PositionComp.WorldAABB.Center;

            foreach (var coroutine in m_coroutines)
            {
                if(byteWatch.Elapsed >= FrameBudget)
                {
                    break;
                }
                // Current is whatever the wrapped routine last yielded; only a yielded MyCoroutine
                // makes the caller wait.
                MyCoroutine current = coroutine.Current as MyCoroutine;

                // Handles a newly yielded coroutine that is neither the coroutine itself nor the
                // one it is already waiting on. It is stepped once right away and added to the
                // list if it has not finished. If it finishes on that first step, the check below
                // releases the waiter in this same pass.
                if (current != null && !ReferenceEquals(current, coroutine) && !ReferenceEquals(coroutine.WaitForCoroutine, current))
                {
                    coroutine.WaitForCoroutine = current;
                    coroutine.WaitForCoroutine.MoveNext();

                    if (!coroutine.WaitForCoroutine.Finished && !m_coroutines.Contains(current))
                    {
                        m_coroutines.Add(current);
                    }
                }

                // Once the awaited coroutine has finished, the waiter is released and stepped in
                // this same iteration.
                if (coroutine.WaitForCoroutine != null && coroutine.WaitForCoroutine.Finished)
                {
                    coroutine.WaitForCoroutine = null;
                }

                if (coroutine.WaitForCoroutine == null)
                {
                    // A routine whose MoveNext returns false is done and leaves the list.
                    if (!coroutine.MoveNext())
                    {
                        m_coroutines.Remove(coroutine);
                    }

                    if (EnableDebugDraw)
                    {
                        MyRenderProxy.DebugDrawText3D(pos, coroutine.ToString(), Color.Red, 1, false);
                        pos -= Camera.MyCameraComponent.ActiveCamera.GetWorldMatrix().Up;
                    }
                }
            }
            // Commits removals of finished coroutines and additions of awaited ones made during
            // the loop.
            m_coroutines.ApplyChanges();

            // Unregister updates if not doing anything
            if (m_coroutines.Count == 0)
            {
                // A later StartCoroutine registers FixedUpdate again through m_isUpdateRegistered.
                m_isUpdateRegistered = false;
                RemoveFixedUpdate(FixedUpdate);
            }
        }
    }

    public static class MyCoroutineExtensions
    {
        /// <summary>
        /// Returns null when the component is in no container; otherwise it adds a
        /// MyCoroutineComponent to the container on first use.
        /// </summary>
        public static MyCoroutine StartCoroutine(this MyEntityComponent component, IEnumerator routine)
        {
            if (component?.Container == null)
                return null;

            var coroutineComponent = component.Container.Get<MyCoroutineComponent>();

            if (coroutineComponent == null)
            {
                coroutineComponent = new MyCoroutineComponent();
                component.Container.Add(coroutineComponent);
            }

            return coroutineComponent.StartCoroutine(routine);
        }

        public static void StopCoroutine(this MyEntityComponent component, MyCoroutine routine)
        {
            // Does nothing if there is no container or no coroutine component.
            component?.Container?.Get<MyCoroutineComponent>()?.StopCoroutine(routine);
        }
    }

    /// <summary>
    /// Wraps an IEnumerator so the component can track completion and waiting. Finished becomes
    /// true when MoveNext returns false, and WaitForCoroutine is managed by MyCoroutineComponent.
    /// </summary>
    public class MyCoroutine : IEnumerator
    {
        protected IEnumerator Routine { get; set; }
        internal MyCoroutine WaitForCoroutine { get; set; }

        public bool Finished { get; private set; }

        public MyCoroutine(IEnumerator routine)
        {
            Routine = routine;
        }

        public object Current => Routine.Current;

        public bool MoveNext()
        {
            bool moveNext = Routine.MoveNext();
            Finished = !moveNext;
            return moveNext;
        }

        public void Reset()
        {
            Routine.Reset();
        }

        public override string ToString()
        {
            // Used as the debug-draw label, giving the type name of the wrapped routine.
            return Routine.GetType().Name;
        }
    }

    public class WaitForGameTime : MyCoroutine
    {
        /// <summary>
        /// Routine is assigned after base(null) because WaitForSecondsRoutine is an instance
        /// method, which a base-constructor argument cannot call.
        /// </summary>
        public WaitForGameTime(TimeSpan duration):base(null)
        {
            Routine = WaitForSecondsRoutine(duration);
        }

        IEnumerator WaitForSecondsRoutine(TimeSpan duration)
        {
            // Iterator bodies run lazily, so the target is taken on the first MoveNext, not at
            // construction. For example, with 10 s elapsed and a 2 s duration, it yields null on
            // each step until game time reaches 12 s.
            TimeSpan targetTime = MySession.Static.ElapsedGameTime + duration;

            while (MySession.Static.ElapsedGameTime < targetTime)
            {
                yield return null;
            }
        }
    }
}
