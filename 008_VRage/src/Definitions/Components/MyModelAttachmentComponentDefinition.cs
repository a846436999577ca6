/*
 * Loads named attachment points from the builder, plus a flag for disabling dynamic physics. Each
 * point has a bone name, an offset matrix and an optional default entity definition. The offset
 * matrix is built from an optional translation and an optional rotation given in degrees; a
 * missing part defaults to zero translation or identity rotation. Points are keyed by hashed name
 * and exposed read-only.
 */
using System.Collections.Generic;
using ObjectBuilders.Definitions;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Components;
using VRage.Utils;
using VRageMath;

namespace VRage.Definitions.Components
{
    [MyDefinitionType(typeof (MyObjectBuilder_ModelAttachmentComponentDefinition))]
    public class MyModelAttachmentComponentDefinition : MyEntityComponentDefinition
    {
        public class AttachmentPoint
        {
            /// <summary>
            /// The setters are internal, so only code in this assembly, such as Init, fills in
            /// points.
            /// </summary>
            public MyStringHash Name { get; internal set; }
            public string Bone { get; internal set; }
            public MatrixD Offset { get; internal set; }
            public MyDefinitionId? DefaultEntity { get; internal set; }
        }

        private Dictionary<MyStringHash, AttachmentPoint> m_attachmentPoints = new Dictionary<MyStringHash, AttachmentPoint>();

        public IReadOnlyDictionary<MyStringHash, AttachmentPoint> AttachmentPoints { get { return m_attachmentPoints; } }

        public bool DisableDynamicPhysics { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var attachmentBuilder = builder as MyObjectBuilder_ModelAttachmentComponentDefinition;

            // Cleared so that a repeated Init replaces the previous points instead of merging with
            // them.
            m_attachmentPoints.Clear();

            if (attachmentBuilder.Attachments != null)
            {
                foreach (var def in attachmentBuilder.Attachments)
                {
                    AttachmentPoint p = new AttachmentPoint();
                    p.Name = MyStringHash.GetOrCompute(def.Name);
                    p.Bone = def.Bone;

                    Vector3D offset = Vector3D.Zero;
                    Quaternion rotation = Quaternion.Identity;

                    if (def.Offset.HasValue)
                        offset = def.Offset.Value;

                    // Rotation X, Y and Z are in degrees and are used as yaw, pitch and roll. For
                    // example, (90, 0, 0) becomes a yaw of π/2 radians.
                    if (def.Rotation.HasValue)
                        rotation = Quaternion.CreateFromYawPitchRoll(MathHelper.ToRadians(def.Rotation.Value.X),
                            MathHelper.ToRadians(def.Rotation.Value.Y), MathHelper.ToRadians(def.Rotation.Value.Z));

                    // Combines the translation and the rotation into one matrix; with neither
                    // given, this is the identity.
                    p.Offset = MatrixD.CreateTranslationOrientation(ref offset, ref rotation);

                    p.DefaultEntity = null;

                    if (def.DefaultEntity != null)
                    {
                        p.DefaultEntity = def.DefaultEntity;
                    }

                    // When two attachments share a name, only the later one is kept.
                    m_attachmentPoints[p.Name] = p;
                }
            }

            // Defaults to true whenever the builder leaves the flag null.
            DisableDynamicPhysics = true;
            if (attachmentBuilder.DisableDynamicPhysics != null)
            {
                DisableDynamicPhysics = attachmentBuilder.DisableDynamicPhysics.Value;
            }
        }
    }
}
