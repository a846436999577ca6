/*
 * Attribute that names the manager class for a group type and checks the pairing when it is bound
 * to that type. Init returns false for open generic group types and throws for types not derived
 * from MyGroup. It closes a generic manager definition over the group type, then requires the
 * manager to derive from MyGroupManager<> with exactly that group type as its argument.
 */
using System;
using VRage.Collections;
using VRage.Game;
using VRage.Meta;
using VRage.Scene;

namespace VRage.Scene
{
    [MyAttributeMetadataIndexer(typeof(MyGroupManagerAttribute), typeof(MyGroupFactory))]
    public sealed class MyGroupManagerAttribute : Attribute, IMyGroupManagerAttribute
    {
        public Type ManagerType { get; set; }

        public MyGroupManagerAttribute(Type managerType)
        {
            ManagerType = managerType;
        }

        public bool Init(Type groupType)
        {
            if (groupType.IsGenericTypeDefinition)
                return false;
            if (!typeof(MyGroup).IsAssignableFrom(groupType))
                throw new ArgumentException(string.Format("Cannot annotate type {0} with [MyGroupManager], the type is not a group.", groupType.PrettyFormat()), nameof(groupType));

            // For example, MyGroupManager<> placed on group G becomes MyGroupManager<G>. The
            // property is overwritten, so this attribute instance keeps the closed type from then
            // on.
            if (ManagerType.IsGenericTypeDefinition)
                ManagerType = ManagerType.MakeGenericType(groupType);

            // Verify that the manager extends MyGroupManager<T>(typeof(T) == groupType) and store this type.
            var managerBase = ManagerType.GetGenericBase(typeof(MyGroupManager<>));
            if(managerBase == null)
                throw new ArgumentException("The manager type does not extend MyGroupManager<>.", nameof(groupType));
            // A manager built for another group type fails here even if that type is related to
            // groupType.
            if (managerBase.GenericTypeArguments[0] != groupType)
                throw new ArgumentException($"The manager must extend MyGroupManager<{groupType.PrettyFormat()}>.", nameof(groupType));

            return true;
        }
    }
}
