/*
 * Carries the state of one session save: where the session data lives, when the save started, its
 * log and persistence, and which files changed, were deleted or are ignored. Init must run first
 * and BeforeSaving is a hook before writing. OnSaved sets Success from the ExceptionCollector that
 * gathered per-file failures, which can also be turned into a SnapshotException.
 */
using System.Collections.Generic;
using System.IO;
using VRage.Logging;
using VRage.Network;
using VRage.Profiler;

namespace VRage.Session
{
    public class MySessionDelta
    {
        internal Dictionary<string, ulong> ModifiedFiles = new Dictionary<string, ulong>();
        internal HashSet<string> Deleted = new HashSet<string>();
        public HashSet<string> IgnoredPaths = new HashSet<string>();

        public MySessionPersistence Persistence { get; private set; }
        public string SessionName { get; protected set; }
        public string SessionPath { get; private set; }
        public System.DateTime Time { get; private set; }
        public NamedLogger Log { get; private set; }

        public bool Success { get; internal set; }

        public void Init(MySession session)
        {
            SessionPath = session.DataPath;
            // Local time at Init, not at the end of the save.
            Time = System.DateTime.Now;
            Log = session.Log.WithName("Saving");
            Persistence = session.Persistence;
        }

        public virtual void BeforeSaving(string destPath)
        {
        }

        protected internal virtual void OnSaved(in ExceptionCollector ex, string destPath)
        {
            // True only when no failure was collected.
            Success = !ex.HasAny;
        }

        /// <summary>
        /// Because this is a struct whose list is created on the first Add, a copy taken before
        /// that Add never sees later failures; the lock lets several threads call Add.
        /// </summary>
        protected internal struct ExceptionCollector
        {
            private readonly object m_syncRoot;

            private List<MyTuple<string, System.Exception>> m_exceptions;

            public ExceptionCollector(object syncRoot)
            {
                m_syncRoot = syncRoot;
                m_exceptions = null;
            }

            public void Add(string path, System.Exception e)
            {
                lock (m_syncRoot)
                {
                    m_exceptions = m_exceptions ?? new List<MyTuple<string, System.Exception>>();
                    m_exceptions.Add(MyTuple.Create(path, e));
                }
            }

            /// <summary>
            /// Call only when HasAny is true; with no failures the list is null, and the
            /// SnapshotException constructor throws on it.
            /// </summary>
            public System.Exception GetException()
            {
                return new SnapshotException(m_exceptions);
            }

            public bool HasAny => m_exceptions != null;
        }
    }

    public class SnapshotException : System.Exception
    {
        public readonly Failure[] Failures;

        public SnapshotException(Failure[] failures)
        {
            Failures = failures;
        }

        public SnapshotException(List<MyTuple<string, System.Exception>> failures)
        {
            Failures = new Failure[failures.Count];

            // Copies each path and exception pair into a Failure, keeping their order.
            for (int i = 0; i < failures.Count; i++)
            {
                Failures[i] = new Failure(failures[i].Item1, failures[i].Item2);
            }
        }

        public override string Message => "One or more files could not be created or copied to the destination path.";

        public struct Failure
        {
            public readonly string Path;
            public readonly System.Exception Exception;

            public Failure(string path, System.Exception exception)
            {
                Path = path;
                Exception = exception;
            }
        }
    }
}
