/*
 * Serializable base builder for fracture components with a nested FracturedShape struct. Each
 * carries its own activator: the struct's returns a default value, and the class's returns a new
 * object.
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
    public class MyObjectBuilder_FractureComponentBase : MyObjectBuilder_ComponentBase
    {
        /// <summary>
        /// Has its own ProtoContract, so protobuf-net serializes the struct as a separate contract.
        /// </summary>
        [ProtoContract]
        public struct FracturedShape
        {
            /// <summary>
            /// default(FracturedShape) yields a zero-initialized value. The untyped overload boxes
            /// that value into an object, while the typed overload returns it by value.
            /// </summary>
            internal class Activator : IActivator, IActivator<FracturedShape>
            {
                object IActivator.CreateInstance()
                {
                    return default(FracturedShape);
                }

                FracturedShape IActivator<FracturedShape>.CreateInstance()
                {
                    return default(FracturedShape);
                }
            }
        }

        /// <summary>
        /// Creates only this base builder. Derived builders such as the cube block variant supply
        /// their own activators.
        /// </summary>
        private class Activator : IActivator, IActivator<MyObjectBuilder_FractureComponentBase>
        {
            object IActivator.CreateInstance()
            {
                return new MyObjectBuilder_FractureComponentBase();
            }

            MyObjectBuilder_FractureComponentBase IActivator<MyObjectBuilder_FractureComponentBase>.CreateInstance()
            {
                return new MyObjectBuilder_FractureComponentBase();
            }
        }
    }
}
