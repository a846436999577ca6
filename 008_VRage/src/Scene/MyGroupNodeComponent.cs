using System.Runtime.CompilerServices;
using VRage.Components;
using VRage.Game.Components;
using VRage.Game.Entity;

namespace VRage.Scene
{
    /// <summary>
    /// Stores references to group(s) that this component belongs to. In case you have groups that represent some relations from the component's
    /// point of view this allows you to etablish connection between this group and its node.
    /// </summary>
    public class MyGroupNodeComponent<TGroup> : MyEntityComponent, IMyGroupNodeComponent<TGroup> where TGroup : MyGroup
    {
        protected GroupProxy<TGroup> Groups;
    }

    /// <summary>
    /// Shortcuts that reach groups through the component's scene and entity.
    /// </summary>
    public static class MyGroupNodeComponentExtensions
    {
        public static GroupProxy<TGroup> Groups<TGroup>(this IMyGroupNodeComponent<TGroup> self) where TGroup : MyGroup, new()
        {
            return self.Scene.Groups<TGroup>();
        }

        public static TGroup GetGroup<TGroup>(this IMyGroupNodeComponent<TGroup> self) where TGroup : MyGroup, new()
        {
            return self.Scene.GetGroup<TGroup, MyEntity>(self.Entity);
        }
    }
}
