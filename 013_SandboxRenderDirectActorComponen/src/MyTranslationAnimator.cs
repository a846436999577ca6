/*
 * Moves an actor back and forth along one axis of a base transform, driven by the spin-up speed
 * from MySpinupAnimator. Each frame a phase value advances by speed times frame time.
 * UpdateAnimation maps the phase through a sine curve to an offset between MinPosition and
 * MaxPosition. In looping mode the phase starts at AnimationOffset and wraps forever. Otherwise it
 * runs toward DesiredPosition, snaps to it and stops until new init data arrives.
 */
using VRage.Game.Entity;
using VRageMath;
using VRageRender;
using VRageRender.Messages;

namespace Sandbox.RenderDirect.ActorComponents
{
    public class MyTranslationAnimator : MySpinupAnimator
    {
        private Matrix m_baseRelativeTransform;
        private Base6Directions.Direction m_translationAxis;
        private float m_minPosition;
        private float m_maxPosition;
        private float m_currentPosition;
        private float m_desiredPosition;
        private bool m_infiniteMovement;
        private bool m_stopped;

        public override void Construct()
        {
            base.Construct();
            m_baseRelativeTransform = Matrix.Identity;
            m_translationAxis = Base6Directions.Direction.Up;
        }

        public override void Update(UpdateData data)
        {
            // The base class handles its own data first. Only MyTranslationAnimatorInitData is
            // handled here.
            base.Update(data);
            var msgData = data as MyTranslationAnimatorInitData;
            if (msgData != null)
            {
                m_stopped = false;
                m_minPosition = msgData.MinPosition;
                m_maxPosition = msgData.MaxPosition;
                m_translationAxis = msgData.TranslationAxis;
                m_baseRelativeTransform = msgData.BaseRelativeTransform;
                m_desiredPosition = msgData.DesiredPosition;
                m_infiniteMovement = msgData.InfiniteMovement;
                // Only looping mode sets the phase from AnimationOffset. A finite move keeps the
                // current phase and travels from it to DesiredPosition.
                if (msgData.InfiniteMovement)
                {
                    m_currentPosition = msgData.AnimationOffset;
                }
                else
                {
                    ManualSpeedResetOnly = true;
                }
                UpdateAnimation();
            }
        }

        public override void OnUpdateBeforeDraw()
        {
            // A finished finite move skips all work, including the base speed update, until new
            // init data clears m_stopped.
            if (m_stopped && m_infiniteMovement == false)
            {
                return;
            }
            base.OnUpdateBeforeDraw();
            float moveLength = CurrentSpeed * FrameTime;
            if (m_infiniteMovement == false)
            {
                // Once the phase reaches or passes the target, it snaps to the target and speed
                // drops to 0. For example, with a target of 0.5, a phase of 0.4 plus a step of 0.2
                // gives 0.6, which snaps to 0.5.
                if (m_desiredPosition >= m_currentPosition)
                {     
                    m_currentPosition = (m_currentPosition + moveLength) % 1f;
                    if (m_desiredPosition <= m_currentPosition)
                    {
                        m_currentPosition = m_desiredPosition;
                        CurrentSpeed = 0f;
                        m_stopped = true;
                    }
                }
                else
                {
                    m_currentPosition = (m_currentPosition - moveLength) % 1f;
                    if (m_desiredPosition >= m_currentPosition)
                    {
                        m_currentPosition = m_desiredPosition;
                        CurrentSpeed = 0f;
                        m_stopped = true;
                    }
                }
            }
            else
            {
                m_currentPosition = (m_currentPosition + moveLength) % 1f;
            }
            UpdateAnimation();
        }

        private void UpdateAnimation()
        {
            Matrix position = m_baseRelativeTransform;
            Vector3 direction = position.GetDirectionVector(m_translationAxis);
            float x = m_currentPosition;
            // Folding the phase around 0.5 and shifting the sine by -0.25 gives MinPosition at
            // phase 0, the midpoint at 0.25 and MaxPosition at 0.5, then a return toward
            // MinPosition as the phase nears 1.
            if (x > 0.5f)
            {
                x = 1f - x;
            }
            float sineFactor = (MyMath.FastSin((float)((x - 0.25f) * 6.2831854820251465)) / 2f) + 0.5f;
            float lerp = MathHelper.Lerp(m_minPosition, m_maxPosition, sineFactor);
            var translation = position.Translation;
            // The offset is applied along the chosen axis of the base transform, starting from the
            // base transform's translation.
            translation += direction * lerp;
            position.Translation = translation;
            Owner.SetRelativeTransform(ref position);
        }
    }
}
