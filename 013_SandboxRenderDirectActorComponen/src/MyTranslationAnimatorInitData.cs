/*
 * Message data read by MyTranslationAnimator.Update: the offset range, axis and base transform,
 * the target or starting phase, and whether movement loops forever.
 */
using VRageMath;

namespace Sandbox.RenderDirect.ActorComponents
{
    public class MyTranslationAnimatorInitData : MySpinupAnimatorInitData<MyTranslationAnimator>
    {
        public float MinPosition;
        public float MaxPosition;
        public float AnimationOffset;
        public Matrix BaseRelativeTransform;
        public Base6Directions.Direction TranslationAxis;
        public float DesiredPosition;
        public bool InfiniteMovement;
    }
}
