/*
 * Holds voxel mesher settings as a list of postprocessing steps. Each step is a postprocessing
 * object builder with a ForPhysics attribute.
 */
using VRage.Game;
using VRage.ObjectBuilders.Definitions;
using System.Xml.Serialization;
using VRage.Serialization.Xml;
using VRage.ObjectBuilder;

namespace VRage.ObjectBuilders.Definitions.Components
{
	[MyObjectBuilderDefinition(null)]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_VoxelMesherComponentDefinition : MyObjectBuilder_EntityComponentDefinition
	{
		/// <summary>
		/// Each Postprocessing element is read and written through MyAbstractXmlSerializer wrapped
		/// around the step type. The list starts empty, not null.
		/// </summary>
		[XmlElement("Postprocessing", typeof(MyAbstractXmlSerializer<MyObjectBuilder_VoxelPostprocessing>))]
		public MySerializableList<MyObjectBuilder_VoxelPostprocessing> PostprocessingSteps = new MySerializableList<MyObjectBuilder_VoxelPostprocessing>();
	}

	/// <summary>
	/// Marked MyXmlSerializable, not as an object builder definition like the other classes in this
	/// file.
	/// </summary>
	[MyXmlSerializable]
	[XmlSerializerAssembly("VRage.Game.XmlSerializers")]
	public class MyObjectBuilder_VoxelPostprocessing : MyObjectBuilder_Base
	{
		[XmlAttribute]
		public bool ForPhysics;
	}
}
