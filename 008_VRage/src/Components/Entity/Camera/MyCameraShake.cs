/*
 * Produces a fading random camera jitter. Start records a start time against session game time,
 * along with a duration, a strength and an optional direction hint. ComputeCameraShake runs while
 * a camera matrix is built: it measures the time since that start and, while still inside the
 * duration, offsets the matrix translation along the entity's right and up axes.
 */
using System;
using VRage.Library.Utils;
using VRage.Noise;
using VRage.Session;
using VRageMath;

namespace VRage.Components.Entity.Camera
{
    public class MyCameraShake
    {
        private readonly MyPerlinFast m_shakeNoise = new MyPerlinFast();

        private double m_shakeVigor;
        private double m_shakeDuration;
        private double m_shakeStart;
        private Vector3D? m_hint;

        internal void ComputeCameraShake(MyCameraComponent cameraComponent, ref MatrixD cameraMatrix)
        {
            if (cameraComponent == null || cameraComponent.Entity == null)
                return;

            // With no session, elapsed time counts as 0, which gives a negative delta after any
            // start and so no shake.
            double timeDelta = (MySession.Static?.ElapsedGameTime.TotalSeconds ?? 0) - m_shakeStart;
            
            // Before any Start call the duration is 0, so every delta fails here; this also keeps
            // the division below away from zero.
            if (timeDelta >= m_shakeDuration || timeDelta < 0)
                return;

            double relativeTime = timeDelta / m_shakeDuration;
            // The square root makes the fade fast at first: with duration 2 s, vigor 0.1 and 0.5 s
            // elapsed, relative time 0.25 becomes 0.5, so the current vigor is 0.05.
            relativeTime = Math.Sqrt(relativeTime);
            double curShakeVigor = MathHelper.Lerp(m_shakeVigor, 0, relativeTime);

            // With a hint, the random offsets are halved (±0.025 in that example) and the hint
            // scaled by the current vigor is added, so the shake leans toward the hint.
            double shakeMultiplier = m_hint.HasValue ? 0.5 : 1;
            double rightShake = -(curShakeVigor * shakeMultiplier) + MyRandom.Instance.NextDouble() * 2.0 * (curShakeVigor * shakeMultiplier);
            double upShake = -(curShakeVigor * shakeMultiplier) + MyRandom.Instance.NextDouble() * 2.0 * (curShakeVigor * shakeMultiplier);
            var shakeTranslation = cameraComponent.Entity.WorldMatrix.Right * rightShake + cameraComponent.Entity.WorldMatrix.Up * upShake;
            if (m_hint.HasValue)
                shakeTranslation += m_hint.Value * curShakeVigor;
            
            cameraMatrix.Translation += shakeTranslation;
        }

        public void Start(double duration, double vigor, Vector3D? hint = null)
        {
            double timeDelta = MySession.Static.ElapsedGameTime.TotalSeconds;

            // Don't decrease the shake if there is a higher shake.
            if (m_shakeStart + m_shakeDuration > timeDelta && m_shakeVigor > vigor)
                return;

            // An expired shake, or one of equal or lower vigor, is replaced and its timer
            // restarts.
            m_shakeStart = MySession.Static.ElapsedGameTime.TotalSeconds;
            m_shakeDuration = duration;
            m_shakeVigor = vigor;
            m_hint = hint;
        }
    }
}
