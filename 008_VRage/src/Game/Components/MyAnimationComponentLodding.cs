/*
 * Decides how often an entity's animation controller updates by building a
 * MyAnimationLodDescriptor from the active camera, the session role and the entity's rough
 * on-screen size. Without a camera, a server gets the minimum pattern and a client gets pattern 0
 * with every flag off. The entity selected for debugging always gets the full pattern, and a
 * dedicated server always gets the minimum. Other clients pick a pattern by comparing a projected
 * size against the thresholds. The static fields are mutable values shared by every instance.
 */
using VRage.Components.Entity.Camera;
using VRage.Game.SessionComponents;
using VRage.Session;
using VRageMath;
using VRageRender.Animations;
using VRageRender.Utils;

namespace VRage.Game.Components
{
    public class MyAnimationComponentLodding
    {
        /// <summary>
        /// The patterns are also compared as numbers below (255, 85, 23, 1), so their numeric order
        /// from Full down to Eighth matters.
        /// </summary>
        public static byte UpdatePatternFull    = 0b11111111;
        public static byte UpdatePatternHalf    = 0b01010101;
        public static byte UpdatePatternQuarter = 0b00010111;
        public static byte UpdatePatternEighth  = 0b00000001;

        public static byte ServerMinimumUpdatePattern = UpdatePatternEighth;

        /// <summary>
        /// Lower bounds on the projected size relSize, tested from largest to smallest.
        /// </summary>
        public static float UpdateThreshFull    = 0.25f;
        public static float UpdateThreshHalf    = 0.125f;
        public static float UpdateThreshQuarter = 0.0625f;


        /// <summary>
        /// Interpolation is requested only when relSize reaches this value, 0.25 by default.
        /// </summary>
        public static float InterpolationMinimum  = UpdateThreshFull;
        public static float TransitionsMinimum    = UpdateThreshQuarter;

        private readonly MyAnimationControllerComponent m_animationComp;

        public MyAnimationComponentLodding(MyAnimationControllerComponent owner)
        {
            m_animationComp = owner;
        }

        public MyAnimationLodDescriptor ComputeLodLevel()
        {
            MyCameraComponent activeCamera = MyCameraComponent.ActiveCamera;
            if (activeCamera == null)
            {
                // No camera: servers still animate at the minimum pattern, while clients get
                // pattern 0 and every flag off.
                if (MySession.Static.IsServer)
                    return new MyAnimationLodDescriptor(ServerMinimumUpdatePattern, m_animationComp.UpdateOffset, false, true, true);
                return new MyAnimationLodDescriptor(0, m_animationComp.UpdateOffset, false, false, false);
            }
                

            if (MySessionComponentAnimationSystem.Static.EntitySelectedForDebug == m_animationComp.Entity)
            {
                return new MyAnimationLodDescriptor(UpdatePatternFull, m_animationComp.UpdateOffset, true, true, true);
            }

            if (MySession.Static.IsDedicated)
            {
                // Dedicated
                return new MyAnimationLodDescriptor(ServerMinimumUpdatePattern, m_animationComp.UpdateOffset, false, true, true);
            }

            // Client traditional

            // This is a bit rough measure of screen space occupied, but since we don't have any better idea this should be sufficient
            float distance = (float)Vector3D.Distance(activeCamera.GetPosition(), m_animationComp.Entity.GetPosition());

            // Projects a point whose height is the length of the entity's local bounding box
            // diagonal and whose depth is minus the camera distance, and uses the resulting Y as
            // the size measure.
            float relSize = Vector3.Transform(new Vector3(0, m_animationComp.Entity.PositionComp.LocalAABB.Size.Length(), -distance),
                activeCamera.GetProjectionSetup().ProjectionMatrix).Y;

            string debugText = null;
            byte updatePattern;
            // Example: relSize 0.1 fails 0.25 and 0.125 but passes 0.0625, so the quarter pattern
            // is chosen.
            if (relSize >= UpdateThreshFull)
            {
                updatePattern = UpdatePatternFull;
                debugText = "lod=100%";
            }
            else if (relSize >= UpdateThreshHalf)
            {
                updatePattern = UpdatePatternHalf;
                debugText = "lod=50%";
            }
            else if (relSize >= UpdateThreshQuarter)
            {
                updatePattern = UpdatePatternQuarter;
                debugText = "lod=25%";
            }
            else
            {
                updatePattern = UpdatePatternEighth;
                debugText = "lod=12.5%";
            }

            bool isServerMinimumUpdate = MySession.Static.IsServer;

            // With the default values every branch above yields at least the Eighth pattern, which
            // equals the server minimum, so this clamp only acts if the statics are changed.
            if (updatePattern < ServerMinimumUpdatePattern && isServerMinimumUpdate)
            {
                updatePattern = ServerMinimumUpdatePattern;
                debugText = "lod=server";
            }

            if (MyAnimationControllerDebugDraw.Enable)
            {
                MyDebugDrawHelper.DrawNamedPoint(m_animationComp.Entity.GetPosition(), debugText, Color.AntiqueWhite);
            }

            // Interpolation depends on relSize alone. The last two flags are true whenever the
            // pattern is at least Eighth, which holds for every branch with default values.
            return new MyAnimationLodDescriptor(updatePattern, m_animationComp.UpdateOffset, relSize >= InterpolationMinimum, updatePattern >= UpdatePatternEighth, updatePattern >= UpdatePatternEighth);
        }
    }

}
