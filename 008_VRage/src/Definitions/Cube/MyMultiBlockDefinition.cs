/*
 * Describes a multiblock as a set of cube-block parts, each with a definition id, grid position
 * and orientation, plus the overall bounding box of those parts. Init copies the parts and
 * computes each part's far corner and the combined Min and Max. It takes these from the sizes of
 * the referenced MyLegacyCubeBlockDefinition entries, found through MyDefinitionManager. The
 * handler's AfterLoad then links each legacy cube block that names a multiblock subtype to that
 * multiblock, in both directions, with at most one main block per multiblock.
 */
using System.Collections.Generic;
using VRage.Components;
using VRage.Definitions;
using VRage.Definitions.Cube;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Logging;
using VRage.Utils;
using VRageMath;
using VRageMath.Spatial;

namespace VRage.Definitions.Cube
{
    [MyDefinitionType(typeof(MyObjectBuilder_MultiBlockDefinition), typeof(Handler))]
    [MyDependency(typeof(MyLegacyCubeBlockDefinition))]
    public class MyMultiBlockDefinition : MyDefinitionBase
    {
        /// <summary>
        /// One part of the multiblock; Min is its grid position, and Init fills Max from the
        /// block's rotated size. Max stays at zero if the block definition is not found.
        /// </summary>
        public class MyMultiBlockPartDefinition
        {
            public MyDefinitionId Id;

            public Vector3I Min;
            public Vector3I Max;
            public Base6Directions.Direction Forward;
            public Base6Directions.Direction Up;
        }

        protected class Handler : MyDefinitionHandler
        {
            public override void AfterLoad(MyDefinitionSet set, List<MyDefinitionBase> definitions)
            {
                // Walks every legacy cube block in the set, not only the multiblock definitions
                // passed in, because the link is named on the block side.
                foreach (MyLegacyCubeBlockDefinition blockDefinition in set.GetDefinitions<MyLegacyCubeBlockDefinition>())
                {
                    if (blockDefinition.MultiBlockSubtype != null)
                    {
                        MyMultiBlockDefinition multiBlockDefinition = set.GetDefinition<MyMultiBlockDefinition>(MyStringHash.GetOrCompute(blockDefinition.MultiBlockSubtype), false);

                        if (multiBlockDefinition == null)
                        {
                            MyLog.Default.Error("Cannot find multi block {0}, referenced by block {1}.", blockDefinition.MultiBlockSubtype, blockDefinition.Id);
                        }
                        else
                        {
                            // The first block to claim a multiblock keeps it; later blocks naming
                            // the same subtype are logged and left unlinked.
                            if (multiBlockDefinition.MainBlockDefinition != null)
                            {
                                MyDefinitionBase.Log.Error($"Block definition {blockDefinition} refers to a multiblock {multiBlockDefinition} that is already referenced by {multiBlockDefinition.MainBlockDefinition}.");
                            }
                            else
                            {
                                multiBlockDefinition.MainBlockDefinition = blockDefinition;
                                blockDefinition.MultiBlock = multiBlockDefinition;
                            }
                        }
                    }
                }
            }
        }

        public MyMultiBlockPartDefinition[] BlockDefinitions;
        public Vector3I Min;
        public Vector3I Max;
        public MyLegacyCubeBlockDefinition MainBlockDefinition;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            MyObjectBuilder_MultiBlockDefinition multiBlockDefinition = builder as MyObjectBuilder_MultiBlockDefinition;

            // A null or empty part list leaves BlockDefinitions null, which makes the bounds check
            // below log an error.
            if (multiBlockDefinition.BlockDefinitions != null && multiBlockDefinition.BlockDefinitions.Length != 0)
            {
                BlockDefinitions = new MyMultiBlockPartDefinition[multiBlockDefinition.BlockDefinitions.Length];
                for (int i = 0; i < multiBlockDefinition.BlockDefinitions.Length; i++)
                {
                    BlockDefinitions[i] = new MyMultiBlockPartDefinition();
                    MyObjectBuilder_MultiBlockDefinition.MyOBMultiBlockPartDefinition obBlockDefinition = multiBlockDefinition.BlockDefinitions[i];
                    BlockDefinitions[i].Id = obBlockDefinition.Id;
                    BlockDefinitions[i].Min = obBlockDefinition.Position;
                    BlockDefinitions[i].Forward = obBlockDefinition.Orientation.Forward;
                    BlockDefinitions[i].Up = obBlockDefinition.Orientation.Up;
                }
            }

            // Seeded with extreme values so the first resolved part sets both corners outright.
            Min = Vector3I.MaxValue;
            Max = Vector3I.MinValue;

            if (BlockDefinitions != null)
            {
                foreach (MyMultiBlockPartDefinition blockDefinition in BlockDefinitions)
                {
                    MyLegacyCubeBlockDefinition cubedef;
                    if (MyDefinitionManager.TryGet(blockDefinition.Id, out cubedef))
                    {
                        MatrixI m = new MatrixI(blockDefinition.Forward, blockDefinition.Up);
                        // Size - One turns the block's size into the offset from its first to its
                        // last cell, so a 1x2x3 block gives (0,1,2). The orientation matrix may
                        // permute and negate those offsets, and Abs keeps them non-negative. A
                        // part at (4,0,0) whose rotated offsets come out as (2,1,0) therefore gets
                        // Max (6,1,0).
                        Vector3I size = Vector3I.Abs(Vector3I.TransformNormal(cubedef.Size - Vector3I.One, ref m));
                        blockDefinition.Max = blockDefinition.Min + size;
                        Min = Vector3I.Min(Min, blockDefinition.Min);
                        Max = Vector3I.Max(Max, blockDefinition.Max);
                    }
                }
            }

            // Min keeps its seed only when no part resolved, including when there are no parts at
            // all; parts that fail while others resolve are skipped without a message.
            if (Min == Vector3I.MaxValue)
                Log.Error("Could not find one or more of a MultiBlock's BlockDefinition ids. Check if they are spelled correctly! MultiBlock id: " + multiBlockDefinition.Id);
        }
    }
}
