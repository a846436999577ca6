using HVector3 = Havok.HkVector4;

using System;
using VRage.Game;
using VRage.Game.Common;
using VRage.Game.Components;
using VRage.Game.Entity;
using VRage.ObjectBuilders;
using VRage.Collections;
using VRage.Serialization;
using VRage.Generics;
using VRage.Factory;
using VRage.Library.Utils;
using VRage.Components;
using VRage.Utils;
using VRage.Components.Entity.Debug;
using VRage.Logging;

namespace VRage.Scene
{
    /// <summary>
    /// Registers a group type with the group factory.
    /// </summary>
    /// <remarks>
    /// This attribute inherits from <see cref="MyFactoryTagAttribute"/>, it is used for registration.
    /// </remarks>
    public class MyGroupAttribute : MyFactoryTagAttribute
    {
        /// <summary>
        /// Unless set in the attribute, a registered group uses GroupFlags.Default.
        /// </summary>
        public GroupFlags Flags = GroupFlags.Default;

        public MyGroupAttribute(Type objectBuilderType, bool mainBuilder = true) :
            base(objectBuilderType, mainBuilder)
        {
        }
    }
    /// <summary>
    /// Extension methods for myobjectfactory.
    /// </summary>
    public static class MyGroupFactoryExtensions
    {
        public static GroupFlags GetFlags<TGroup>(this MyObjectFactory<MyGroupAttribute, MyGroup> self)
            where TGroup : MyGroup
        {
            MyGroupAttribute attribute;
            if (self.TryGetAttribute(typeof(TGroup), out attribute))
                return attribute.Flags;
            // Types registered without MyGroupAttribute get default flags, not GroupFlags.Default.
            return default(GroupFlags);
        }

        public static GroupFlags GetFlags(this MyObjectFactory<MyGroupAttribute, MyGroup> self, MyGroup group)
        {
            MyGroupAttribute attribute;
            if (self.TryGetAttribute(group, out attribute))
                return attribute.Flags;
            return default(GroupFlags);
        }
    }
}
namespace VRage.Scene
{
    /// <summary>
    /// Attaches a listener to a group type.
    /// </summary>
    /// <remarks>
    /// Adds a listener of the specified type to a group holding the attributed type. The listener type can be an
    /// open generic type (such as <![CDATA[MyGroupEventControler<>]]>), in which case it must have a single type parameter and it will be substituted with the type to which the attribute is applied. This is provided for binding event controllers easily.
    /// </remarks>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MyGroupListenerAttribute : Attribute, IMyGroupListenerAttribute
    {
        /// <summary>
        /// The type to which the current listener is attached.
        /// </summary>
        public Type GroupType { get; private set; }

        /// <summary>
        /// The final type of the listener after optional substitution.
        /// </summary>
        public Type ListenerType { get; private set; }

        public MyGroupListenerAttribute(Type listenerType)
        {
            ListenerType = listenerType;
        }

        public bool Init(Type annotated)
        {
            GroupType = annotated;
            // An open generic listener is closed over the annotated group type; it must take
            // exactly one type parameter.
            if (ListenerType.IsGenericTypeDefinition)
            {
                try { ListenerType = ListenerType.MakeGenericType(GroupType); }
                catch (Exception e)
                {
                    MyLog.Default.Error("Cannot add listener {0} to group {1}, listener is generic and substitution failed:",
                        ListenerType, GroupType, e.Message);
                    // After logging, the exception is rethrown, so registering the group type
                    // fails rather than going on without the listener.
                    throw;
                }
            }
            // Always returns true; failure is reported only by the exception above.
            return true;
        }
    }
}
namespace VRage.Scene
{
    /// <summary>
    /// Manager of <see cref="MyGroup"/> instances.
    /// </summary>
    public abstract class MyGroupManager
    {
        public MyScene Scene { get; private set; }

        /// <summary>
        /// Each manager creates groups of its own kind.
        /// </summary>
        internal abstract MyGroup CreateGroup();

        protected internal MyGroupManager() { }

        public virtual void Init(MyScene scene)
        {
            Scene = scene;
        }

        public abstract void Disconnect(MyEntity entity);
    }
}
