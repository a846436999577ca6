/*
 * Holds an entity's serialized components as a list of component builders, written as Component
 * elements through MyAbstractXmlSerializer. GetComponent scans this list, and the extension method
 * AddComponent appends to it.
 */
using ProtoBuf;
using System;
using System.Xml.Serialization;
using VRage.Game;
using VRage.Game.ObjectBuilders.ComponentSystem;
using VRage.ObjectBuilder;
using VRage.Serialization;
using VRage.Serialization.Xml;

namespace VRage.ObjectBuilders.Components
{
    [MyXmlSerializable]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_ComponentContainer : MyObjectBuilder_Base
    {
        [DynamicItem(false)]
        [XmlElement("Component", Type = typeof(MyAbstractXmlSerializer<MyObjectBuilder_EntityComponent>))]
        public MySerializableList<MyObjectBuilder_EntityComponent> Components = new MySerializableList<MyObjectBuilder_EntityComponent>();

        /// <summary>
        /// Returns the first component whose type is T or derives from T. It returns null when the
        /// list is null or holds no match, and any later matches are ignored.
        /// </summary>
        public T GetComponent<T>() where T : MyObjectBuilder_EntityComponent
        {
            if (Components == null)
                return null;

            foreach(var component in Components)
            {
                var result = component as T;
                if (result != null)
                    return result;
            }

            return null;
        }
    }

    public static class MyObjectBuilder_ComponentContainerExtensions
    {
        /// <summary>
        /// Appends without checking for an existing component of the same type. If one already
        /// exists, GetComponent returns the earlier one.
        /// </summary>
        public static void AddComponent(this MyObjectBuilder_ComponentContainer self, MyObjectBuilder_EntityComponent ob)
        {
            self.Components.Add(ob);
        }
    }
}
