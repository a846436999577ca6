/*
 * Holds a saved blueprint document under a <Blueprint> root. It has a version, name, author and
 * description text, an embedded scene, and two numeric ids.
 */
using System;
using System.Xml.Serialization;
using VRage;
using VRage.Serialization.Xml;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Scene;

namespace VRage.ObjectBuilders.Definitions
{
    [XmlRoot("Blueprint")]
    [MyXmlSerializable]
    public class MyObjectBuilder_Blueprint : MyObjectBuilder_Base
    {
        public SerializableVersion Version;
        public string Name;
        public string Author;
        public string Description;

        /// <summary>
        /// Holds the blueprint's contents as a nested scene builder; it is null if the element is
        /// absent.
        /// </summary>
        public MyObjectBuilder_Scene SubScene;
                
        /// <summary>
        /// Both ids are ulong and read 0 when omitted.
        /// </summary>
        public ulong WorkshopId;
        public ulong CreatorId;
    }

}
