/*
 * Wraps a ReaderWriterLockSlim that allows recursion, offering paired acquire and release calls
 * plus Token values that release on Dispose. Every Acquire must be matched by the same kind of
 * Release on the same thread, either called directly or through disposing the token in a using
 * block. MyVersion and MyFinalBuildConstants.APP_VERSION carry the application version as a single
 * int.
 */
using System;
using System.Threading;

namespace VRage
{
    /// <summary>
    /// A reader/writer lock: many shared holders or one exclusive holder. The Using forms release it on Dispose.
    /// </summary>
    public class FastResourceLock
    {
        /// <summary>
        /// With recursion supported, a thread may re-enter a lock it already holds; a thread
        /// holding only the read lock that asks for the write lock still gets
        /// LockRecursionException.
        /// </summary>
        private readonly ReaderWriterLockSlim m_lock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);

        /// <summary>
        /// Token is a struct, so a copy of a token releases the lock again if it is also disposed;
        /// dispose each acquisition exactly once.
        /// </summary>
        public struct Token : IDisposable
        {
            private readonly FastResourceLock m_owner;
            private readonly bool m_exclusive;

            internal Token(FastResourceLock owner, bool exclusive)
            {
                m_owner = owner;
                m_exclusive = exclusive;
            }

            public void Dispose()
            {
                if (m_exclusive)
                    m_owner.ReleaseExclusive();
                else
                    m_owner.ReleaseShared();
            }
        }

        public void AcquireShared() { m_lock.EnterReadLock(); }
        public void ReleaseShared() { m_lock.ExitReadLock(); }
        public void AcquireExclusive() { m_lock.EnterWriteLock(); }
        public void ReleaseExclusive() { m_lock.ExitWriteLock(); }

        public Token AcquireSharedUsing()
        {
            AcquireShared();
            return new Token(this, false);
        }

        public Token AcquireExclusiveUsing()
        {
            AcquireExclusive();
            return new Token(this, true);
        }
    }

    /// <summary>
    /// An application version, as one number.
    /// </summary>
    public struct MyVersion
    {
        public readonly int Version;

        public MyVersion(int version)
        {
            Version = version;
        }

        public override string ToString()
        {
            return Version.ToString();
        }
    }
}

namespace VRage.Game
{
    public static class MyFinalBuildConstants
    {
        /// <summary>
        /// A plain static field, so its Version is 0 until some code assigns it.
        /// </summary>
        public static MyVersion APP_VERSION;
    }
}
