/*
 * Describes a game session in XML: whether it is the default for new scenarios, a load order,
 * entity grouping and the session components to load. Each component entry gives a type and
 * subtype, server and client flags that are true unless set, and its name as element text. The
 * component entries live in a merging list built with a comparer that treats two entries as equal
 * when their names match. Type, subtype and flags play no part in that equality.
 */
using System;
using VRage.ObjectBuilder.Merging;
using System.Collections.Generic;
using System.ComponentModel;
using ProtoBuf;
using System.Xml.Serialization;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.Definitions
{
    using Collections;

    [MyObjectBuilderDefinition("MyObjectBuilder_GameDefinition")]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    [XmlType("VR.SessionDefinition")]
    [Description("Main definition for a game session.")]
    public class MyObjectBuilder_SessionDefinition : MyObjectBuilder_DefinitionBase
    {
        public class Comp
        {
            [XmlAttribute]
            public string Type;
            [XmlAttribute]
            public string Subtype;
            [XmlAttribute]
            public bool Server = true;
            [XmlAttribute]
            public bool Client = true;
            [XmlText]
            public string ComponentName;

            [DefaultComparer]
            public static readonly IEqualityComparer<Comp> ComponentNameComparer = new ComponentNameEqualityComparer();

            /// <summary>
            /// Both Equals and GetHashCode use only ComponentName, so entries that agree on that
            /// name hash alike. A null name hashes to 0, and string.Equals treats two null names as
            /// equal.
            /// </summary>
            private sealed class ComponentNameEqualityComparer : IEqualityComparer<Comp>
            {
                public bool Equals(Comp x, Comp y)
                {
                    return string.Equals(x.ComponentName, y.ComponentName);
                }

                public int GetHashCode(Comp obj)
                {
                    return (obj.ComponentName != null ? obj.ComponentName.GetHashCode() : 0);
                }
            }
        }

        /// <summary>
        /// The load order has a Default attribute and any number of Group elements, collected into
        /// an array.
        /// </summary>
        public class GameLoadOrder
        {
            [XmlAttribute]
            public string Default;

            [XmlElement]
            public string[] Group;
        }

        /// <summary>
        /// Each entry pairs an entity type name with a group name, and both are read as attributes.
        /// </summary>
        public struct EntityOrder
        {
            [XmlAttribute]
            public string Type;
            [XmlAttribute]
            public string Group;
        }

        [DefaultValue(false)]
        [Description("Whether this session definition is the default for new scenarios.")]
        public bool Default = false;
        
        public GameLoadOrder LoadOrder;
        
        [XmlArrayItem("Entity")]
        public List<EntityOrder> EntityGroups;
        
        /// <summary>
        /// SessionComponents starts as an empty list that already uses the name comparer, so it is
        /// not null before any XML is read.
        /// </summary>
        [DefaultValue("empty")]
        [XmlArrayItem("Component")]
        [Description("List of session components to load for this session.")]
        public MyMergingList<Comp> SessionComponents = new MyMergingList<Comp>(Comp.ComponentNameComparer);
    }
}
