using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace VRage.Factory
{
    /// <summary>
    /// Base class for object factories
    /// This class should never be directly derived from,
    /// instead derive from real factory that will implement this behavior
    /// </summary>
    public abstract class MyObjectFactory
    {
        /// <summary>
        /// One registry keyed by created type, shared by every factory subclass. It has no locking.
        /// </summary>
        protected static readonly Dictionary<Type, MyObjectFactory> Factories = new Dictionary<Type, MyObjectFactory>();

        abstract internal object CreateObjectInstance(VRage.ObjectBuilder.MyObjectBuilderType objectBuilderType);

        /// <summary>
        /// The internal constructor keeps direct derivation within this assembly.
        /// </summary>
        internal MyObjectFactory()
        {
        }

        /// <summary>
        /// Looks up the exact type only. Returns false with a null factory when none is registered.
        /// </summary>
        public static bool TryGetFactory<TCreatedType>(out MyObjectFactory factory)
        {
            return Factories.TryGetValue(typeof(TCreatedType), out factory);
        }

        public static bool TryGetFactory(Type factoredObjectType, out MyObjectFactory factory)
        {
            return Factories.TryGetValue(factoredObjectType, out factory);
        }
    }
}
