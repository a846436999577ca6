/*
 * Replicates a scene component by type alone: nothing is sent, there is no dependency and the
 * priority is a constant 1. On load, the client looks up the component of type TSceneComponent in
 * the current session's scene and hands it to the loader, returning Retry until that component
 * exists.
 */
using VRage.Library.Collections;
using VRage.Replication;
using VRage.Scene;
using VRage.Session;

namespace VRage.Network
{
    public class MySceneComponentReplicable<TSceneComponent> : MyExternalReplicableEvent<TSceneComponent> where TSceneComponent : class, IMySceneComponent
    {
        public override IMyReplicable GetDependency()
        {
            return null;
        }

        public override float GetPriority(MyClientInfo client)
        {
            return 1;
        }

        public override IMyReplicableSerializationData CreateSerializationData() => new SerializationData();

        class SerializationData : IMyReplicableSerializationData
        {
            bool IMyReplicableSerializationData.Store(IMyReplicable replicable) => true;

            MyReplicableLoadResult IMyReplicableSerializationData.LoadInto(NetworkId replicableId, IMyReplicable replicable, IMyReplicableSceneLoader sceneLoader)
            {
                IMySceneComponent sceneComponent;
                // The lookup is by the generic type, so at most one component of each type can be
                // matched.
                MySession.Static.Scene.Components.TryGetComponent(typeof(TSceneComponent), out sceneComponent);
                if (sceneComponent != null)
                {
                    sceneLoader.AddCustom(replicableId, replicable, sceneComponent);
                    return MyReplicableLoadResult.Success;
                }
                return MyReplicableLoadResult.Retry;
            }

            /// <summary>
            /// Nothing is written, because the type parameter alone identifies the component.
            /// </summary>
            bool IMyReplicableSerializationData.Serialize(BitStream stream) => true;

            bool IMyReplicableSerializationData.Deserialize(BitStream stream) => true;
        }
    }
}
