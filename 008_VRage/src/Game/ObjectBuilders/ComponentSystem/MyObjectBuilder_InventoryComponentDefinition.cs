/*
 * Holds the serializable builder for an inventory component definition and a nested inventory
 * constraint type. Both are tagged for protobuf-net and pregenerated XML serializers. Each type
 * owns an activator whose CreateInstance methods build a new instance.
 */
using ProtoBuf;
using System;
using System.Xml.Serialization;
using VRage.Network;
using VRage.ObjectBuilders;


namespace VRage.Game.ObjectBuilders.ComponentSystem
{
    [MyObjectBuilderDefinition]
    [ProtoContract]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_InventoryComponentDefinition : MyObjectBuilder_ComponentDefinitionBase
    {
        /// <summary>
        /// Carries a separate ProtoContract, so protobuf-net handles the constraint type as its own
        /// contract.
        /// </summary>
        [ProtoContract]
        public class InventoryConstraintDefinition
        {
            /// <summary>
            /// Internal, unlike the outer private activator, so other code in the assembly can name
            /// it. Both overloads return a fresh constraint definition.
            /// </summary>
            internal class Activator : IActivator, IActivator<InventoryConstraintDefinition>
            {
                object IActivator.CreateInstance()
                {
                    return new InventoryConstraintDefinition();
                }

                InventoryConstraintDefinition IActivator<InventoryConstraintDefinition>.CreateInstance()
                {
                    return new InventoryConstraintDefinition();
                }
            }
        }

        /// <summary>
        /// Builds only the outer definition builder. It can be called only through the two
        /// interfaces because its methods are explicit implementations.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_InventoryComponentDefinition>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_InventoryComponentDefinition();
            }

            MyObjectBuilder_InventoryComponentDefinition IActivator<MyObjectBuilder_InventoryComponentDefinition>.CreateInstance()
            {
                return new MyObjectBuilder_InventoryComponentDefinition();
            }
        }
    }
}
