using System;
using VRage.Scripting;

namespace VRage.Scene
{
    /// <summary>
    /// Marks a listener class for one group type; the annotated class itself becomes the listener
    /// type when the attribute is initialised.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class MyListenerForGroupAttribute : Attribute, IMyGroupListenerAttribute
    {
        /// <summary>
        /// Records the annotated class as the listener type and always reports success.
        /// </summary>
        public bool Init(Type annotated)
        {
            ListenerType = annotated;
            return true;
        }

        /// <summary>
        /// Type of the group this listener is listening to.
        /// </summary>
        public Type GroupType { get; private set; }

        /// <summary>
        /// Type of the listener.
        /// </summary>
        public Type ListenerType { get; private set; }

        public MyListenerForGroupAttribute(Type groupType)
        {
            GroupType = groupType;
        }
    }
}
