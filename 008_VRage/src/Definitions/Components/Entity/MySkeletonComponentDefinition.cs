/*
 * Holds skeleton settings: the bone for the first-person camera, the ragdoll data file and root
 * body, and named ragdoll bone sets. Each bone set arrives from the builder as one space-separated
 * string plus a collision radius, and is split into a bone array. GetObjectBuilder joins each
 * array back with single spaces and writes the sets in the dictionary's enumeration order.
 */
using System.Collections.Generic;
using System.Linq;
using ObjectBuilders.Definitions;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Components;
using VRage.Utils;

namespace VRage.Definitions.Components.Entity
{
    [MyDefinitionType(typeof(MyObjectBuilder_SkeletonComponentDefinition))]
    public class MySkeletonComponentDefinition : MyEntityComponentDefinition
    {
        public class RagdollBoneSet
        {
            public string[] Bones;
            public float CollisionRadius;

            /// <summary>
            /// Splits on single spaces only: "Head Neck Spine" gives three bones, while two
            /// adjacent spaces produce an empty entry.
            /// </summary>
            public RagdollBoneSet(string bones, float radius)
            {
                Bones = bones.Split(' ');
                CollisionRadius = radius;
            }
        }

        public string BoneFirstPersonCamera;

        public string RagdollDataFile;

        public string RagdollRootBody;

        /// <summary>
        /// Starts empty. Init replaces it only when the builder has mappings; otherwise the
        /// existing dictionary stays.
        /// </summary>
        public Dictionary<string, RagdollBoneSet> RagdollBonesMappings = new Dictionary<string, RagdollBoneSet>();

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            MyObjectBuilder_SkeletonComponentDefinition definition = (MyObjectBuilder_SkeletonComponentDefinition)builder;

            BoneFirstPersonCamera = definition.BoneFirstPersonCamera;

            RagdollDataFile = definition.RagdollDataFile;
            RagdollRootBody = definition.RagdollRootBody;

            // ToDictionary keys on the set name and throws ArgumentException if two sets share a
            // name.
            if (definition.RagdollBonesMappings != null)
                RagdollBonesMappings = definition.RagdollBonesMappings.Select(x => x).ToDictionary(x => x.Name, x => new RagdollBoneSet(x.Bones, x.CollisionRadius));
        }

        public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            // Returns null, rather than throwing, when the base builder is not a skeleton builder.
            MyObjectBuilder_SkeletonComponentDefinition definition = base.GetObjectBuilder() as MyObjectBuilder_SkeletonComponentDefinition;
            if (definition == null)
                return null;

            definition.BoneFirstPersonCamera = BoneFirstPersonCamera;

            definition.RagdollDataFile = RagdollDataFile;
            definition.RagdollRootBody = RagdollRootBody;

            // When the dictionary is null or empty, the builder's mappings stay as the base
            // produced them.
            if (RagdollBonesMappings != null && RagdollBonesMappings.Count > 0)
            {
                // Index i follows the dictionary's enumeration order, and each bone array is
                // joined back into one space-separated string.
                definition.RagdollBonesMappings = new MyBoneSetDefinition[RagdollBonesMappings.Count];           
                int i = 0;
                foreach (var boneData in RagdollBonesMappings)
                {
                    definition.RagdollBonesMappings[i].Name = boneData.Key;
                    definition.RagdollBonesMappings[i].Bones = string.Join(" ", boneData.Value.Bones);
                    definition.RagdollBonesMappings[i].CollisionRadius = boneData.Value.CollisionRadius;
                    i++;
                }
            }

            if (definition.RagdollBonesMappings != null)
                RagdollBonesMappings = definition.RagdollBonesMappings.Select(x => x).ToDictionary(x => x.Name, x => new RagdollBoneSet(x.Bones, x.CollisionRadius));

            return definition;
        }
    }
}
