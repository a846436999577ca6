/*
 * Model for one fractured piece. It holds a name, a Havok collision shape, mass properties, and a
 * local bounding box computed once from the shape's AABB. It has no parts, dummies or bones. Its
 * collision-shape list contains the shape only when the shape is valid. Line hits are answered by
 * a Havok ray cast.
 */
using System.Collections.Generic;
using Havok;
using VRage.Components.Physics;
using VRage.Game.Models;
using VRageMath;
using VRageRender.Import;

namespace VRage.Models
{
    public class MyFracturedPieceModel : IMyModel
    {
        public readonly string AssetName;
        public readonly HkShape CollisionShape;
        public readonly BoundingBox LocalBoundingBox;
        public readonly HkMassProperties MassProperties;

        public MyFracturedPieceModel(string assetName, HkShape collisionShape, HkMassProperties massProps)
        {
            AssetName = assetName;
            CollisionShape = collisionShape;
            MassProperties = massProps;

            Vector4 minV = default(Vector4), maxV = default(Vector4);
            // The AABB comes back as Vector4 values, and only their xyz components are used for
            // the box.
            collisionShape.GetLocalAABB(0, ref minV, ref maxV);
            LocalBoundingBox = new BoundingBox(new Vector3(minV), new Vector3(maxV));
        }

        string IMyModel.AssetName => AssetName;
        HkShape IMyModel.CollisionShape => CollisionShape;

        BoundingBox IMyModel.BoundingBox => LocalBoundingBox;

        public IEnumerable<MyModelPart> ModelParts { get { yield break; } }
        public IEnumerable<MyModelDummy> Dummies { get { yield break; } }
        public ICollection<MyModelBone> Bones { get { return System.Array.Empty<MyModelBone>(); } }

        public IEnumerable<HkShape> CollisionShapes
        {
            get
            {
                if (CollisionShape.IsValid)
                    yield return CollisionShape;
            }
        }

        public IEnumerable<string> AssetNames
        {
            get
            {
                yield return AssetName;
            }
        }

        /// <summary>
        /// The segment is cast in single precision. HitFraction is the position along the segment,
        /// so a fraction of 0.25 on a 40-unit line gives a distance of 10. Only Distance and
        /// BoneWeights are written.
        /// </summary>
        public bool GetIntersectionWithLine(ref LineD line, ref MyIntersectionResultLineTriangle result, IntersectionFlags flags = IntersectionFlags.ALL_TRIANGLES)
        {
            var hkResult = new HkShape.ShapeHitInfo();
            if (CollisionShape.CastRay((Vector3)line.From, (Vector3)line.To, 0, ref hkResult))
            {
                result.Distance = hkResult.HitFraction * line.Length;
                result.BoneWeights = null;
                return true;
            }

            return false;
        }
    }
}
