/*
 * Serializable builder for cube block fracture components, extending the fracture component base
 * builder and tagged for protobuf-net and pregenerated XML serializers.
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
    public class MyObjectBuilder_FractureComponentCubeBlock : MyObjectBuilder_FractureComponentBase
    {
        /// <summary>
        /// Returns the derived cube block builder, not the base type. Each call constructs a new
        /// instance through an explicit interface method.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_FractureComponentCubeBlock>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_FractureComponentCubeBlock();
            }

            MyObjectBuilder_FractureComponentCubeBlock IActivator<MyObjectBuilder_FractureComponentCubeBlock>.CreateInstance()
            {
                return new MyObjectBuilder_FractureComponentCubeBlock();
            }
        }
    }
}
