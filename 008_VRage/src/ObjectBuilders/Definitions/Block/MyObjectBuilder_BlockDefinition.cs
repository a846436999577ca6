using VRage.Serialization;
using VRage.Game;
using VRage.Game.ObjectBuilders.Definitions;
using VRageMath;
using System.Xml.Serialization;

namespace VRage.ObjectBuilders.Definitions.Block
{
    [MyObjectBuilderDefinition(null)]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_BlockDefinition : MyObjectBuilder_PhysicalModelDefinition
    {
        /// <summary>
        /// The block space (bounding box) of the block in the grid.
        /// This defines how big the block is, and collisions against other things.
        /// </summary>
        public BlockShape? BlockSpace;

        /// <summary>
        /// Bounding box.
        /// </summary>
        [XmlElement("BoundingBox")]
        public SerializableBoundingBoxI[] BoundingBoxes;

        /// <summary>
        /// Position relative to 0,0,0 'corner' of bounding box(s).
        /// </summary>
        [XmlArrayItem("Position")]
        public SerializableVector3I[] Positions;

        /// <summary>
        /// Null when the block names no grid data definition.
        /// </summary>
        public SerializableDefinitionId? GridDataDefinitionId;

        /// <summary>
        /// Null means Visible was not given in the data.
        /// </summary>
        public bool? Visible;

        public string PreviewModel;

        /// <summary>
        /// Null means DamagesVoxels was not given in the data.
        /// </summary>
        public bool? DamagesVoxels;

        public bool CheckNeighbouringEdges;

        /// <summary>
        /// Per-cell shape. Positions and BoundingBoxes must be the same length, and so must
        /// CarvePositions and CarveBoundingBoxes, because entries are paired by index.
        /// </summary>
        public struct BlockShape
        {
            /// <summary>
            /// Positions for each occupied cell.
            /// </summary>
            [XmlElement("Position")]
            public SerializableVector3I[] Positions;

            /// <summary>
            /// Optional set of position that are hollow, used to carve the BoundingBoxes.
            /// </summary>
            [XmlElement("CarvePosition")]
            public SerializableVector3I[] CarvePositions;

            /// <summary>
            /// Bounding box per position. Size must match.
            /// </summary>
            [XmlElement("BoundingBox")]
            public SerializableBoundingBoxI[] BoundingBoxes;

            /// <summary>
            /// Bounding box for carving positions. Size must match.
            /// </summary>
            [XmlElement("CarveBoundingBox")]
            public SerializableBoundingBoxI[] CarveBoundingBoxes;
        }
    }
}
