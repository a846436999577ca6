// Stand-in for the model builder tool's configuration data classes, written from this project's
// callers (003 builds through them, 004 fills them from a loaded model). A model's <name>.xml beside
// its scene file is one MyModelConfiguration:
//   <Model Name="Default">
//     <Parameter Name="RescaleFactor">0.01</Parameter>
//     <Material Name="Hull"><Parameter Name="Technique">MESH</Parameter></Material>
//     <LOD Distance="15" Model="hull_LOD1" />
//   </Model>
// A LOD's Model is the LOD scene file's path relative to the model's folder, without extension.
using System.Xml.Serialization;

namespace MwmBuilder.Configuration
{
    [XmlRoot("Model")]
    public class MyModelConfiguration
    {
        [XmlAttribute]
        public string Name;

        [XmlElement("Parameter")]
        public MyModelParameter[] Parameters = new MyModelParameter[0];

        [XmlElement("Material")]
        public MyMaterialConfiguration[] Materials = new MyMaterialConfiguration[0];

        [XmlElement("LOD")]
        public MyLODConfiguration[] LODs = new MyLODConfiguration[0];
    }

    public class MyMaterialConfiguration
    {
        [XmlAttribute]
        public string Name;

        [XmlElement("Parameter")]
        public MyModelParameter[] Parameters = new MyModelParameter[0];
    }

    public class MyModelParameter
    {
        [XmlAttribute]
        public string Name;

        [XmlText]
        public string Value;
    }

    public class MyLODConfiguration
    {
        [XmlAttribute]
        public float Distance;

        [XmlAttribute]
        public string Model;
    }
}
