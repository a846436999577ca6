/*
 * Holds third-person camera distances, a target offset and an unsafe threshold read from the
 * builder. Init clamps the three floats so none is negative, and GetObjectBuilder copies all four
 * values back into a builder on save.
 */
using System;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Components;
using VRage.ObjectBuilders.Definitions.Components.Camera;
using VRageMath;

namespace VRage.Definitions.Components.Camera
{
    [MyDefinitionType(typeof(MyObjectBuilder_ThirdPersonCameraComponentDefinition))]
    public class MyThirdPersonCameraComponentDefinition : MyCameraComponentDefinition
    {
        public float MinDistance;
        public float MaxDistance;
        public Vector3D TargetOffset;
        public float UnsafeThreshold;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var obj = builder as MyObjectBuilder_ThirdPersonCameraComponentDefinition;
            // With a builder of another type, the fields keep their earlier values after
            // base.Init.
            if (obj == null) return;

            // Negative values are clamped to zero: a MinDistance of -2 becomes 0, while 3.5 stays
            // 3.5. TargetOffset is copied without clamping.
            MinDistance = Math.Max(obj.MinDistance, 0);
            MaxDistance = Math.Max(obj.MaxDistance, 0);
            TargetOffset = obj.TargetOffset;
            UnsafeThreshold = Math.Max(obj.UnsafeThreshold, 0);
        }

        public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            var def = (MyObjectBuilder_ThirdPersonCameraComponentDefinition)base.GetObjectBuilder();
            // The saved values are the clamped ones, so a builder holding -2 round-trips as 0.
            def.MinDistance = this.MinDistance;
            def.MaxDistance = this.MaxDistance;
            def.TargetOffset = this.TargetOffset;
            def.UnsafeThreshold = this.UnsafeThreshold;
            return def;
        }
    }
}
