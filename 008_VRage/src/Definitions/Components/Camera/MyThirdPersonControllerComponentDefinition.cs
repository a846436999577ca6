/*
 * Carries the tuning values of a third-person camera controller: smoothing coefficients for zoom,
 * yaw and pitch, a camera radius, target offsets at minimum and maximum distance, an unsafe
 * capsule and a minimum scroll offset. Init copies them from the builder unchanged.
 * GetObjectBuilder writes them back and converts the capsule between the builder's
 * Start/End/Radius form and CapsuleD.
 */
using ObjectBuilders.Definitions;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;
using VRage.ObjectBuilders.Definitions.Components;
using VRage.ObjectBuilders.Definitions.Components.Camera;
using VRage.Utils;
using VRageMath;

namespace VRage.Definitions.Components.Camera
{
    [MyDefinitionType(typeof(MyObjectBuilder_ThirdPersonControllerComponentDefinition))]
    public class MyThirdPersonControllerComponentDefinition : MyEntityComponentDefinition
    {
        public float SmoothingZoomCoeff;
        public float SmoothingYawCoeff;
        public float SmoothingPitchCoeff;
        public float SmoothingAccYawCoeff;
        public float OffsetAccYawCoeff;

        public float CameraRadius;
        public Vector3 TargetOffsetMinDist;
        public Vector3 TargetOffsetMaxDist;
        /// <summary>
        /// Stored as a CapsuleD with endpoints P0 and P1; the builder holds the same data as Start,
        /// End and Radius.
        /// </summary>
        public CapsuleD UnsafeCapsule;

        public float MinScrollOffset;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var obj = builder as MyObjectBuilder_ThirdPersonControllerComponentDefinition;
            // A builder of another type leaves every controller field at its previous value, which
            // is zero on a fresh instance.
            if (obj == null) return;

            // Values are copied without range checks, so zero or negative coefficients from data
            // pass straight through.
            SmoothingZoomCoeff = obj.SmoothingZoomCoeff;
            SmoothingYawCoeff = obj.SmoothingYawCoeff;
            SmoothingPitchCoeff = obj.SmoothingPitchCoeff;
            SmoothingAccYawCoeff = obj.SmoothingAccYawCoeff;
            OffsetAccYawCoeff = obj.OffsetAccYawCoeff;
            CameraRadius = obj.CameraRadius;
            TargetOffsetMinDist = obj.TargetOffsetMinDist;
            TargetOffsetMaxDist = obj.TargetOffsetMaxDist;
            // Builder Start maps to P0 and End maps to P1. GetObjectBuilder maps them back the
            // same way, so a capsule from (0,0,0) to (0,1,0) with radius 0.5 round-trips
            // unchanged.
            UnsafeCapsule = new CapsuleD(obj.UnsafeCapsule.Start, obj.UnsafeCapsule.End, obj.UnsafeCapsule.Radius);
            MinScrollOffset = obj.MinScrollOffset;
        }

        public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            var def = (MyObjectBuilder_ThirdPersonControllerComponentDefinition)base.GetObjectBuilder();
            def.SmoothingZoomCoeff = this.SmoothingZoomCoeff;
            def.SmoothingYawCoeff = this.SmoothingYawCoeff;
            def.SmoothingPitchCoeff = this.SmoothingPitchCoeff;
            def.SmoothingAccYawCoeff = this.SmoothingAccYawCoeff;
            def.OffsetAccYawCoeff = this.OffsetAccYawCoeff;
            def.CameraRadius = this.CameraRadius;
            def.TargetOffsetMinDist = this.TargetOffsetMinDist;
            def.TargetOffsetMaxDist = this.TargetOffsetMaxDist;
            // A new capsule builder object is created on every call.
            def.UnsafeCapsule = new MyObjectBuilder_ThirdPersonUnsafeCapsule
            {
                Start = this.UnsafeCapsule.P0,
                End = this.UnsafeCapsule.P1,
                Radius = this.UnsafeCapsule.Radius
            };
            def.MinScrollOffset = this.MinScrollOffset;

            return def;
        }
    }
}
