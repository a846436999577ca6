/*
 * Base for replicables whose replicated instance is itself the event proxy, exposed as Target.
 */
using VRage.Library.Collections;
using VRage.Replication;

namespace VRage.Network
{
    public abstract class MyExternalReplicableEvent<T> : MyExternalReplicable<T>, IMyProxyTarget 
        where T : class, IMyEventProxy
    {
        public IMyEventProxy Target => Instance;
    }
}
