/*
 * A block occupies an integer range of cells in a grid, set by its Position, its Orientation and
 * the bounding box of its MyBlockDefinition. Create builds a block through the factory keyed by
 * the definition's type, loads the definition, picks a model at random and takes a fresh id from
 * the scene; Deserialize instead restores the id from the builder. GetRange caches the grid-space
 * min and max corners and recomputes them lazily, because the Position and Orientation setters
 * both mark the cache dirty. Serialize stores that range min rather than Position, and Deserialize
 * turns it back into a Position. Static helpers convert between block-local and grid coordinates.
 */
using System;
using System.Collections.Generic;
using Havok;
using VRage.Components;
using VRage.Core;
using VRage.Scene;
using VRage.Definitions.Block;
using VRage.Definitions.Components;
using VRage.Factory;
using VRage.Game;
using VRage.Game.Common;
using VRage.Library.Utils;
using VRage.Logging;
using VRage.Models;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Block;
using VRageMath;

namespace VRage.Entity.Block
{
    /// <summary>
    /// Factory attribute for block definitions
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true, Inherited = false)]
    public class MyBlockTypeAttribute : MyFactoryTagAttribute
    {
        /// <summary>
        /// Tags a block class with an object builder type it can be created from; MyBlock carries
        /// two such tags, and the cube block one has IsMain set to false.
        /// </summary>
        public MyBlockTypeAttribute(Type objectBuilderType) : base(objectBuilderType, true) { }
    }

    /// <summary>
    /// Represents a continuous volume that belongs to a grid.
    /// Blocks are fully contained within single grids.
    /// </summary>
    [MyFactorable(typeof(MyObjectFactory<MyBlockTypeAttribute, MyBlock>))]
    [MyBlockType(typeof(MyObjectBuilder_Block))]
    [MyBlockType(typeof(MyObjectBuilder_CubeBlock), IsMain = false)]
    public class MyBlock : IMyObject<BlockId>
    {
        /// <summary>
        /// Payload of OnModelChanged: the block and the model it had before the change, which is
        /// null when a fresh block gets its first model.
        /// </summary>
        public struct ModelChangedArgs
        {
            public MyBlock Block;
            public IMyModel OldModel;
        }

        /// <summary>
        /// Defaults to facing Forward with Up as up, so a block that never received a saved
        /// orientation still has a valid one for GetRange.
        /// </summary>
        MyBlockOrientation m_orientation = new MyBlockOrientation(Base6Directions.Direction.Forward,
                                                                  Base6Directions.Direction.Up);
        IMyModel m_model;
        Vector3I m_position;
        Vector3I m_min;
        Vector3I m_max;
        /// <summary>
        /// Starts true so the first GetRange computes m_min and m_max; every write to Position or
        /// Orientation sets it again.
        /// </summary>
        bool m_isRangeDirty = true;
        private MyBlockDefinition m_definition;

        /// <summary>
        /// Registered once when the type loads; Create passes it to the scene's id allocator.
        /// </summary>
        public static SceneObjectTypeId SceneType = SceneObjectTypeId.Register("Block");

        public event Action<ModelChangedArgs> OnModelChanged;

        public static MyObjectFactory<MyBlockTypeAttribute, MyBlock> Factory => MyObjectFactory<MyBlockTypeAttribute, MyBlock>.Get();

        /// <summary>
        /// The unique ID of this cube block
        /// </summary>
        public BlockId Id { get; private set; }

        /// <summary>
        /// The ID of the cube block defintion that describes this instance
        /// </summary>
        public MyDefinitionId DefinitionId { get; private set; }

        /// <summary>
        /// Gets the cube block definition that describes this instance
        /// </summary>
        public MyBlockDefinition Definition => m_definition;

        /// <summary>
        /// The position of this block in grid coordinates
        /// </summary>
        public Vector3I Position
        {
            get { return m_position; }
            set
            {
                m_position = value;
                m_isRangeDirty = true;
            }
        }

        /// <summary>
        /// The block's orientation within its grid
        /// </summary>
        public MyBlockOrientation Orientation
        {
            get { return m_orientation; }
            set
            {
                m_orientation = value;
                m_isRangeDirty = true;
            }
        }

        /// <summary>
        /// The definition/description of this block in local coordinates.
        /// I.e. if its orientation is altered, this does not change.
        /// </summary>
        public IMyModel Model => m_model;

        /// <summary>
        /// Create a new block of the given type and cubegrid.
        /// </summary>
        public static TCubeBlock Create<TCubeBlock>(MyDefinitionId blockDefinitionId, MyScene containingScene) where TCubeBlock : MyBlock
        {
            TCubeBlock block = default(TCubeBlock);

            // Returns null when the factory has no type registered for the definition's builder
            // type, before any instance is made.
            if (Factory.GetProducedType(blockDefinitionId.TypeId) == null)
                return default(TCubeBlock);

            block = Factory.CreateInstance<TCubeBlock>(blockDefinitionId.TypeId);

            // A missing definition also yields null, and the instance is dropped without an id
            // being allocated.
            if (!block.InitFromDefinitionId(blockDefinitionId))
                return default(TCubeBlock);

            block.Id = (BlockId)containingScene.IdAllocator.AllocateObjectId(SceneType);
            return block;
        }

        bool InitFromDefinitionId(MyDefinitionId blockDefinitionId)
        {
            // DefinitionId is stored even when the lookup below fails, so a failed block still
            // reports which id was asked for.
            DefinitionId = blockDefinitionId;
            m_definition = MyDefinitionManager.Get<MyBlockDefinition>(DefinitionId);
            if (m_definition == null)
            {
                MyLog.Default.Error("Block definition does not exist: " + DefinitionId);
                return false;
            }

            // Index 0 picks the preview model and index k picks AdditionalModels[k-1]; with 2
            // additional models, Next(0,3) yields 0, 1 or 2, so every model can be chosen.
            var randomModel = MyRandom.Instance.Next(0, m_definition.AdditionalModels.Count + 1);
            var modelData = MyModels.GetModelOnlyData(randomModel == 0 ? m_definition.PreviewModel : m_definition.AdditionalModels[randomModel - 1]);

            // Raises OnModelChanged with the previous model, which is null on a fresh block.
            SetModel(modelData);

            return true;
        }

        public virtual void Deserialize(MyObjectBuilder_Block builder)
        {
            // Stops on a missing definition, so Orientation, Id and Position are not taken from
            // the builder.
            if (!InitFromDefinitionId(builder.DefinitionId))
                return;

            Orientation = builder.Orientation;
            // Takes the saved id instead of allocating one as Create does.
            Id = (BlockId)builder.Id;

            // On a fresh block Position is zero, so min is just the offset from Position to the
            // range corner, and subtracting it from the saved Min gives the Position; e.g. an
            // offset of (-1,0,0) and a saved Min of (4,2,2) give Position (5,2,2).
            GetRange(out var min, out var max);
            Position = builder.Min - min;

            // Refreshes the cache for the new Position, since the setter marked it dirty; the
            // values returned here are not used.
            GetRange(out min, out max);
        }

        public virtual MyObjectBuilder_Block Serialize()
        {
            var block = Factory.CreateObjectBuilder<MyObjectBuilder_Block>(this);
            block.Orientation = Orientation;
            // Stores the range min from GetRange, which recomputes it if Position or Orientation
            // changed since it was last cached.
            GetRange(out var min, out _);
            block.Min = min;
            block.DefinitionId = DefinitionId;
            block.Id = Id.Value;
            return block;
        }

        /// <summary>
        /// The range of blocks in grid coordinate space [0,0,0] - [+inf,+inf,+inf]
        /// </summary>
        /// <param name="min">Range min</param>
        /// <param name="max">Range max</param>
        public void GetRange(out Vector3I min, out Vector3I max)
        {
            // Requires a loaded Definition, because the block's bounding box is read from it.
            if (m_isRangeDirty)
            {
                var minRange = Definition.BoundingBox.Min;

                var maxRange = Definition.BoundingBox.Max;

                var center = Position;

                // Get local right, up and forward vectors
                var forward = Base6Directions.GetIntVector(Orientation.Forward);
                // Negating Left gives the grid vector of the block's right side, so the box's X
                // runs along it.
                var left = -Base6Directions.GetIntVector(Orientation.Left);
                var up = Base6Directions.GetIntVector(Orientation.Up);

                // Saturate the direction vectors
                var sForward = Vector3I.Clamp(forward, Vector3I.Zero, Vector3I.One);
                var sLeft = Vector3I.Clamp(-left, Vector3I.Zero, Vector3I.One);
                var sUp = Vector3I.Clamp(-up, Vector3I.Zero, Vector3I.One);

                // Multiply in the size
                Vector3I sMax = -forward * maxRange.Z + left * maxRange.X + up * maxRange.Y;
                Vector3I sMin = -forward * minRange.Z + left * minRange.X + up * minRange.Y;

                // Multiply in the position
                Vector3I p1 = center + sMin + sForward + sLeft + sUp;
                Vector3I p2 = center + sMax + sForward + sLeft + sUp;

                // The rotation can swap which corner is smaller, so the component-wise Min and Max
                // keep m_min <= m_max on every axis; e.g. p1 (3,0,-2) and p2 (1,2,0) give (1,0,-2)
                // and (3,2,0).
                Vector3I.Min(ref p1, ref p2, out m_min);
                Vector3I.Max(ref p1, ref p2, out m_max);

                m_isRangeDirty = false;
            }

            min = m_min;
            max = m_max;
        }

        public Vector3I GridToBlockCoords(Vector3I gridCoords)
        {
            return GridCoordsToBlockLocal(m_position, gridCoords, Orientation);
        }

        /// <summary>
        /// Converts a grid cell to block-local coordinates by applying the inverse orientation:
        /// each local axis is looked up as a grid direction via TransformDirectionInverse and
        /// scaled by the matching component of the offset from the block position. A zero offset
        /// returns zero at once.
        /// </summary>
        public static Vector3I GridCoordsToBlockLocal(Vector3I blockPosInGrid, Vector3I gridCoords, MyBlockOrientation blockOrient)
        {
            var localCoord = gridCoords - blockPosInGrid;
            if (localCoord == Vector3I.Zero)
                return localCoord;

            Base6Directions.Direction forwardInGrid = blockOrient.TransformDirectionInverse(Base6Directions.Direction.Forward);
            Base6Directions.Direction leftInGrid = blockOrient.TransformDirectionInverse(Base6Directions.Direction.Left);
            Base6Directions.Direction upInGrid = blockOrient.TransformDirectionInverse(Base6Directions.Direction.Up);

            Vector3I localZ = -Base6Directions.GetIntVector(forwardInGrid) * localCoord.Z;
            Vector3I localX = -Base6Directions.GetIntVector(leftInGrid) * localCoord.X;
            Vector3I localY = Base6Directions.GetIntVector(upInGrid) * localCoord.Y;

            return localZ + localX + localY;
        }

        public Vector3I BlockToGridCoords(Vector3I blockCoords)
        {
            return BlockLocalToGridCoords(m_position, blockCoords, Orientation);
        }

        /// <summary>
        /// Appends one grid cell for each of the definition's Positions; a list that is passed in
        /// is not cleared first, so its earlier contents stay ahead of the new cells.
        /// </summary>
        public List<Vector3I> GetBlockGridCoords(List<Vector3I> allocatedList = null)
        {
            var list = allocatedList ?? new List<Vector3I>(Definition.Positions.Count);
            foreach (Vector3I pos in Definition.Positions)
            {
                Vector3I adjPos = BlockToGridCoords(pos);
                list.Add(adjPos);
            }
            return list;
        }

        /// <summary>
        /// Maps a local cell to grid space using the orientation's forward, right and up grid
        /// vectors, with local Z running opposite to forward; a zero local cell maps to the block
        /// position itself.
        /// </summary>
        public static Vector3I BlockLocalToGridCoords(Vector3I gridCoordPos, Vector3I localCoord, MyBlockOrientation orientation)
        {
            if (localCoord == Vector3I.Zero)
                return gridCoordPos;

            Vector3I localZ = Base6Directions.GetIntVector(orientation.Forward);
            Vector3I localX = -Base6Directions.GetIntVector(orientation.Left);
            Vector3I localY = Base6Directions.GetIntVector(orientation.Up);

            Vector3I blockZ = -localZ * localCoord.Z;
            Vector3I blockX = localX * localCoord.X;
            Vector3I blockY = localY * localCoord.Y;

            return gridCoordPos + (blockZ + blockX + blockY);
        }

        /// <summary>
        /// Moves and rotates the block by an integer grid transform; the old position is read
        /// before the setters run, and both setters mark the cached range dirty.
        /// </summary>
        internal void Transform(ref MatrixI transform)
        {
            Vector3I.Transform(ref m_position, ref transform, out var pos);
            Base6Directions.Direction fwd = transform.GetDirection(Orientation.Forward);
            Base6Directions.Direction up = transform.GetDirection(Orientation.Up);
            Orientation = new MyBlockOrientation(fwd, up);
            Position = pos;
        }

        internal void SetModel(IMyModel newModel, Action<MyBlock> OnBeforeModelChanged = null)
        {
            // The old model is captured before the swap so listeners can compare it with the new
            // one.
            ModelChangedArgs args = new ModelChangedArgs { Block = this, OldModel = m_model };

            m_model = newModel;

            // The callback runs after m_model already holds the new model, but before
            // OnModelChanged listeners are told.
            if (OnBeforeModelChanged != null)
                OnBeforeModelChanged(this);

            OnModelChanged?.Invoke(args);
        }

        public HkShape GetCollisionShapeSafe()
        {
            // A null model, or one whose collision shape is not valid, falls back to the
            // definition's shape after an error is logged.
            var result = Model?.CollisionShape ?? HkShape.Empty;
            if (result.IsValid)
                return result;
            MyLog.Default.Error($"Block {DefinitionId} is missing physical shape!");
            return Definition.GetFallbackShape();
        }

        public override string ToString()
        {
            // Gives the definition, then the Id in brackets, then " at " and the Position.
            return Definition + "[" + Id + "] at " + Position;
        }

        IMyObjectIdentifier IMyObject.Id => Id;

        bool IMyObject.NeedsSerialize => true;

        /// <summary>
        /// A builder that is not a MyObjectBuilder_Block makes this cast throw
        /// InvalidCastException.
        /// </summary>
        void IMyObject.Deserialize(MyObjectBuilder_Base builder) => Deserialize((MyObjectBuilder_Block)builder);
        
        MyObjectBuilder_Base IMyObject.Serialize() => Serialize();
    }
}
