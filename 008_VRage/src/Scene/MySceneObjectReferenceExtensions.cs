/*
 * Finds the closed form of IMyObjectIdentifier<,> on the identifier's runtime type and returns its
 * second type argument; if that type implements no such interface, it throws ArgumentException.
 */
using System;
using System.Linq;

namespace VRage.Scene
{
    public static class MySceneObjectReferenceExtensions
    {
        public static Type GetObjectType(this IMyObjectIdentifier identifier)
        {
            var interfaceType = identifier.GetType()
                .GetInterfaces()
                .FirstOrDefault(x =>
                    x.IsGenericType
                    && x.GetGenericTypeDefinition() == typeof(IMyObjectIdentifier<,>));

            if (interfaceType == null)
            {
                throw new ArgumentException($"Reference instance does not implement the generic version of IMySceneObjectReference.");
            }

            // Index 1 is the second type argument, so an identifier implementing
            // IMyObjectIdentifier<A, B> yields B.
            return interfaceType.GenericTypeArguments[1];
        }
    }
}
