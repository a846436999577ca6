/*
 * Carries settings for MyRotationAnimator. Clear returns its fields to NaN, null or default values
 * so an instance can be reused.
 */
using VRage.Game.Entity;
using VRage.Render.Scene;
using VRage.Render.Scene.Components;
using VRage.Utils;
using VRageMath;
using VRageRender.Messages;

namespace Sandbox.RenderDirect.ActorComponents
{
    public class MyRotationAnimatorInitData : MySpinupAnimatorInitData<MyRotationAnimator>
    {
        public MyEntity RelatedEntity;
        public float MinTransformAdjust = float.NaN;
        public float MaxTransformAdjust = float.NaN;
        public float DesiredState = float.NaN;
        public float Speed = float.NaN;

        public bool? SkipToFinalPosition;

        /// <summary>
        /// A new instance starts with true, but Clear sets this field to null.
        /// </summary>
        public bool? ReveseRotationDirection = true;
        public bool? RotationDynamicDirectionOverrideDirection;

        public Vector3 CustomAxis;
		public MyRotationAnimator.RotationAxis RotationAxis;

        public MyBlockOrientation Orientation;

        public Matrix? OriginalRotation;

        /// <summary>
        /// Resets every field, including the axis, which becomes CustomAxis with a zero vector.
        /// </summary>
        public static void Clear(ref MyRotationAnimatorInitData str)
        {
            str.MinTransformAdjust = float.NaN;
            str.MaxTransformAdjust = float.NaN;
            str.Speed = float.NaN;
            str.RelatedEntity = null;
            str.DesiredState = float.NaN;
            str.ReveseRotationDirection = null;
            str.SkipToFinalPosition = null;
            str.RotationDynamicDirectionOverrideDirection = null;
            str.CustomAxis = Vector3.Zero;
            str.RotationAxis = MyRotationAnimator.RotationAxis.CustomAxis;
            str.Orientation = MyBlockOrientation.Identity;
            str.OriginalRotation = null;
        }


    }
}
