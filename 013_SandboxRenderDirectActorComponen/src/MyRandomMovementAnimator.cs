/*
 * Makes a render actor wander between random points inside a box placed relative to a parent block
 * actor. Update copies settings from a MyRandomMovementAnimatorInitData, skipping fields left as
 * NaN or null, records the actor's starting pose relative to the parent, and builds the box around
 * that pose. Each frame, OnUpdateBeforeDraw picks a new destination when one is needed. It then
 * asks LookAt for the pitch and yaw still needed to face the current leg, turns the actor by a
 * fraction of that, and moves it along its own forward axis. No movement happens until both box
 * corners have arrived through Update.
 */
using System;
using System.Diagnostics;
using VRage;
using VRage.Game;
using VRage.Game.Entity;
using VRage.Library.Utils;
using VRage.Render.Scene;
using VRage.Render.Scene.Components;
using VRage.Utils;
using VRageMath;
using VRageRender;
using VRageRender.Messages;

namespace Sandbox.RenderDirect.ActorComponents
{
    /// <summary>
    /// Settings message for the random movement animator. In Update, a NaN float or a null nullable
    /// means "keep the current value". Orientation has no such sentinel and is copied whenever it
    /// differs.
    /// </summary>
    public class MyRandomMovementAnimatorInitData : MySpinupAnimatorInitData<MyRandomMovementAnimator>
    {
        public MyEntity RelatedEntity;
        public float SlowdownFactor = float.NaN;
        public float SlowdownAmount = float.NaN;
        public float MaxTimeOnOneVector = float.NaN;
        public MyBlockOrientation Orientation;
        public Matrix? OriginalRotation;
        public float TurningSpeed = float.NaN;
        public Vector3? Min;
        public Vector3? Max;
        public uint? ParentBlockActorId;
        public float MinDistanceToNewPointAsMaxDistanceMultiplier = float.NaN;
        public float MaxElevationRad = float.NaN;
        public float Speed = float.NaN;

        /// <summary>
        /// Puts every field back to its "not provided" value, so the same instance can be reused
        /// without carrying over old settings.
        /// </summary>
        public static void Clear(ref MyRandomMovementAnimatorInitData str)
        {
            str.Min = null;
            str.Max = null;
            str.Speed = float.NaN;
            str.TurningSpeed = float.NaN;
            str.RelatedEntity = null;
            str.Orientation = MyBlockOrientation.Identity;
            str.OriginalRotation = null;
            str.MaxTimeOnOneVector = float.NaN;
            str.SlowdownFactor = float.NaN;
            str.SlowdownAmount = float.NaN;
            str.MinDistanceToNewPointAsMaxDistanceMultiplier = float.NaN;
            str.MaxElevationRad = float.NaN;
            str.ParentBlockActorId = null;
        }
    }

    public class MyRandomMovementAnimator : MySpinupAnimator
    {
        /// <summary>
        /// Each frame the remaining slowdown headroom is multiplied by this factor, so braking
        /// builds up gradually over a leg.
        /// </summary>
        private float m_slowdownFactor = 0.98f;
        /// <summary>
        /// The largest amount subtracted from CurrentSpeed by the end of a long leg.
        /// </summary>
        private float m_slowdownAmount = 0.4f;
        /// <summary>
        /// With the default maximum, a leg never ends on time, because the timer cannot exceed this
        /// value.
        /// </summary>
        private float m_maxTimeOnOneVector = float.MaxValue;

        private float m_turningSpeed;

        /// <summary>
        /// Fraction of the current leg travelled; a new destination is chosen once it passes 1.
        /// </summary>
        private float m_routeProgress;
        private float m_stepLength;
        private float m_currentSlowdown;
        private float m_currentSlowdownMaxAmount;
        /// <summary>
        /// A new coordinate must lie at least this fraction of the box extent away from the
        /// previous destination's coordinate, which is enforced in NextFloat.
        /// </summary>
        private float m_minDistanceToNewPointAsMaxDistanceMultiplier = 0.45f;
        /// <summary>
        /// Limit on target pitch, here π/4 radians, applied in LookAt.
        /// </summary>
        private float m_maxElevationRad = 0.785398f;
        /// <summary>
        /// The actor's pose relative to the parent at the moment the parent id was received; the
        /// box is offset by its translation.
        /// </summary>
        private Matrix m_originalLocalPosition = Matrix.Identity;

        private uint? m_parentBlockActorId;

        private Vector3? m_min, m_max;
        private Vector3? m_destination, m_previousDestination;

        private const float SKIP_DISTANCE = 0.07f;

        private MyEntity m_relatedEntity;        

        /// <summary>
        /// The actor's current pose expressed in the parent block actor's space; recomputed on
        /// every read.
        /// </summary>
        private Matrix m_localPosition => Owner.WorldMatrix * m_parentBlockActor.WorldMatrixInv;

        private MyBlockOrientation m_orientation;

        private BoundingBox? m_box;
        private readonly Random m_random = new Random();
        private readonly Stopwatch m_timer = new Stopwatch();

        /// <summary>
        /// Looked up by id on every access rather than cached.
        /// </summary>
        private MyActor m_parentBlockActor => m_parentBlockActorId != null ? MyIDTracker<MyActor>.FindByID((uint)m_parentBlockActorId) : null;

        /// <summary>
        /// Vector from where the leg started to its destination; its length scales the per-frame
        /// step.
        /// </summary>
        private Vector3? m_route;

        /// <summary>
        /// Clears the bounds so that OnUpdateBeforeDraw stays idle until Update supplies new ones.
        /// </summary>
        public override void Assign(IMyActor owner)
        {
            base.Assign(owner);
            m_min = null;
            m_max = null;
        }

        public override void OnRemove(MyActor owner)
        {
            // Lets the owner know it is no longer driven by this animator before the base class
            // detaches it.
            Owner?.RemovedFromAnimator();
            base.OnRemove(owner);
        }

        public override void Update(UpdateData data)
        {
            base.Update(data);

            if (data is MyRandomMovementAnimatorInitData initData)
            {
                if (m_orientation != initData.Orientation)
                    m_orientation = initData.Orientation;

                // A changed corner discards the box so that it is rebuilt at the end of this call.
                if (initData.Min != null && m_min != initData.Min)
                {
                    m_min = initData.Min;
                    m_box = null;
                }
                if (initData.Max != null && m_max != initData.Max)
                {
                    m_max = initData.Max;
                    m_box = null;
                }
                if (CurrentSpeed != initData.Speed && !float.IsNaN(initData.Speed))
                    CurrentSpeed = initData.Speed;
                if (m_turningSpeed != initData.TurningSpeed && !float.IsNaN(initData.TurningSpeed))
                    m_turningSpeed = initData.TurningSpeed;
                // A parent id is only ever set or replaced, never cleared by a null. Setting it
                // captures the current relative pose as the origin of the box.
                if (m_parentBlockActorId != initData.ParentBlockActorId)
                {
                    if (initData.ParentBlockActorId != null)
                    {
                        m_parentBlockActorId = initData.ParentBlockActorId;
                        if (m_parentBlockActorId != null)
                        {
                            var parentBlockActor = m_parentBlockActor;
                            if (parentBlockActor != null)
                                m_originalLocalPosition = Owner.WorldMatrix * parentBlockActor.WorldMatrixInv;
                        }
                    }
                }
                if (m_minDistanceToNewPointAsMaxDistanceMultiplier != initData.MinDistanceToNewPointAsMaxDistanceMultiplier && !float.IsNaN(initData.MinDistanceToNewPointAsMaxDistanceMultiplier))
                    m_minDistanceToNewPointAsMaxDistanceMultiplier = initData.MinDistanceToNewPointAsMaxDistanceMultiplier;
                if (m_maxElevationRad != initData.MaxElevationRad && !float.IsNaN(initData.MaxElevationRad))
                    m_maxElevationRad = initData.MaxElevationRad;
                if (m_maxTimeOnOneVector != initData.MaxTimeOnOneVector && !float.IsNaN(initData.MaxTimeOnOneVector))
                {
                    m_maxTimeOnOneVector = initData.MaxTimeOnOneVector;
                    // Starts the timer that OnUpdateBeforeDraw checks to force a new leg.
                    m_timer.Start();
                }
                // Entities are compared by EntityId, so a different instance with the same id is
                // not stored.
                if (initData.RelatedEntity != null && this.m_relatedEntity?.EntityId != initData.RelatedEntity.EntityId)
                    m_relatedEntity = initData.RelatedEntity;
                if (m_slowdownAmount != initData.SlowdownAmount && !float.IsNaN(initData.SlowdownAmount))
                    m_slowdownAmount = initData.SlowdownAmount;
                if (m_slowdownFactor != initData.SlowdownFactor && !float.IsNaN(initData.SlowdownFactor))
                    m_slowdownFactor = initData.SlowdownFactor;

                // The box is the min/max offsets moved by the translation of the original local
                // pose.
                if (!m_box.HasValue)
                    m_box = new BoundingBox(m_originalLocalPosition.Translation + m_min.Value, m_originalLocalPosition.Translation + (Vector3)m_max);
            }
        }

        /// <summary>
        /// Returns a random value between min and max. When current is given, the value keeps at
        /// least acceptedDist from it. Example: range 0..10 with multiplier 0.45 gives acceptedDist
        /// 4.5. For current 3, either branch yields a value in 7.5..10. For current 5, it yields
        /// 0..0.5 or 9.5..10 depending on the coin flip.
        /// </summary>
        private float NextFloat(float min, float max, float? current = null)
        {
            float dist = Math.Abs(max - min);
            float acceptedDist = dist * m_minDistanceToNewPointAsMaxDistanceMultiplier;

            if (current != null)
            {
                float minValue = min;
                float maxValue = max;
                if (min > max)
                {
                    maxValue = min;
                    minValue = max;
                }

                float minAcceptable = (float)current - acceptedDist;
                float maxAcceptable = (float)current + acceptedDist;

                // Coin flip for the side. If the preferred side has no room beyond acceptedDist,
                // the other side is used.
                if (m_random.Next(0, 2) == 0)
                {
                    if (min < minAcceptable)
                    {
                        return (float)(m_random.NextDouble() * (min - minAcceptable) + minAcceptable);
                    }
                    else
                    {
                        return (float)(m_random.NextDouble() * (max - maxAcceptable) + maxAcceptable);
                    }
                }
                else
                {
                    if (max > maxAcceptable)
                    {
                        return (float)(m_random.NextDouble() * (max - maxAcceptable) + maxAcceptable);
                    }
                    else
                    {
                        return (float)(m_random.NextDouble() * (min - minAcceptable) + minAcceptable);
                    }
                }
            }

            return (float)(m_random.NextDouble() * (max - min) + min);
        }

        /// <summary>
        /// Each axis is picked independently and pushed away from the previous destination's
        /// coordinate. Without a box it returns the origin.
        /// </summary>
        private Vector3 GetRandomPositionInBox()
        {
            if (m_box != null)
            {
                Vector3 randomPoint = Vector3.Zero;
                randomPoint.X = NextFloat(((BoundingBox)m_box).Min.X, ((BoundingBox)m_box).Max.X, m_destination?.X);
                randomPoint.Y = NextFloat(((BoundingBox)m_box).Min.Y, ((BoundingBox)m_box).Max.Y, m_destination?.Y);
                randomPoint.Z = NextFloat(((BoundingBox)m_box).Min.Z, ((BoundingBox)m_box).Max.Z, m_destination?.Z);
                return randomPoint;
            }
            return Vector3.Zero;
        }

        /// <summary>
        /// Wraps an angle by one turn when it reaches ±π. A single step is enough only for inputs
        /// within 3π.
        /// </summary>
        private float NormalizeRadiansValue(ref float value)
        {
            if (value >= 3.141593f)
            {
                value -= 6.283186f;
            }
            if (value <= -3.141593f)
            {
                value += 6.283186f;
            }
            return value;
        }

        /// <summary>
        /// Returns (pitch delta, yaw delta, 0) in radians. The target direction is the leg
        /// direction from the previous destination to the destination, not the direction from the
        /// current position.
        /// </summary>
        public Vector3 LookAt()
        {
            m_orientation.GetMatrix(out var fromBlockOrientationToModelPostion);
            var nearestVector = (((Vector3)m_destination) - (Vector3)m_previousDestination).Normalized();
            Vector3.GetAzimuthAndElevation(nearestVector, out float targetDegreeAzimuth, out float targetDegreeElevation);
            Vector3.GetAzimuthAndElevation(m_localPosition.Forward, out float currentDegreeAzimuth, out float currentDegreeElevation);

            if (targetDegreeElevation > m_maxElevationRad)
                targetDegreeElevation = m_maxElevationRad;
            else if ( targetDegreeElevation < -m_maxElevationRad)
                targetDegreeElevation = -m_maxElevationRad;
                
            return new Vector3(GetRemainingRotation(targetDegreeElevation, currentDegreeElevation),
                GetRemainingRotation(targetDegreeAzimuth, currentDegreeAzimuth), 0);
        }

        /// <summary>
        /// Signed shortest turn from current to target, with invalid angles treated as 0. Example:
        /// target 3.0 and current -3.0 give 6.0, which exceeds π, so the result becomes about
        /// -0.28.
        /// </summary>
        private float GetRemainingRotation(float target, float current, bool direction = true)
        {
            if(!target.IsValid())
                target = 0f;
            if(!current.IsValid())
                current = 0f;
            float res = 0f;
            if (direction == true)
            {
                res = (target - current);
            }
            else
            {
                res = (current - target);
            }

            if (Math.Abs(res) > 3.141593f)
            {
                if(res > 0f)
                    res -= MathHelper.TwoPi;
                else
                    res += MathHelper.TwoPi;
            }
    
            return res;
        }

        public override void OnUpdateBeforeDraw()
        {
            base.OnUpdateBeforeDraw();

            // Bounds arrive only through Update, so nothing moves before that.
            if (m_min == null || m_max == null)
                return;

            m_orientation.GetMatrix(out var fromBlockOrientationToModelPostion);

            Vector3 results = Vector3.Zero;
            
            // The slowdown grows toward m_slowdownAmount as m_currentSlowdownMaxAmount decays.
            // With 0.4 and 0.98, one frame after a leg starts the slowdown is 0.4 - 0.392 = 0.008.
            m_currentSlowdown = m_slowdownAmount - m_currentSlowdownMaxAmount;

            var localDistance = m_localPosition.Translation;
            var localPosition = m_box.Value.Contains(localDistance);
            // A new leg starts when there is no destination, the leg is complete, the leg has run
            // too long, or the actor has left the box. An actor outside the box is sent back to
            // its centre.
            if (m_destination == null || m_routeProgress > 1f || m_timer.Elapsed.TotalSeconds > m_maxTimeOnOneVector || localPosition == ContainmentType.Disjoint)
            {
                if (localPosition == ContainmentType.Disjoint)
                    m_destination = m_box.Value.Center;
                else
                    m_destination = GetRandomPositionInBox();
                // The leg starts from the actor's actual position, not from the old destination.
                m_previousDestination = m_localPosition.Translation;
                m_route = (Vector3)m_destination - (Vector3)m_previousDestination;
                m_routeProgress = 0f;

                m_currentSlowdown = 0;
                m_currentSlowdownMaxAmount = m_slowdownAmount;

                m_timer.Reset();
                m_timer.Start();
            }

            results = LookAt();

            // Example: route length 2, effective speed 0.5 and FrameTime 1/60 give a step of about
            // 0.0167 per frame, while progress rises by about 0.0083, so the leg lasts about 120
            // frames.
            m_stepLength = (float)(((Vector3)m_route).Length() * (CurrentSpeed - m_currentSlowdown) * FrameTime);
            m_currentSlowdownMaxAmount *= m_slowdownFactor;

            Matrix newTransform = Owner.RelativeTransform;
            Matrix rotationMatrix = Matrix.Identity;
            // Only a fraction of the remaining turn, set by m_turningSpeed, is applied each frame,
            // which makes the heading ease toward the target.
            rotationMatrix *= Matrix.CreateRotationX(results.X * m_turningSpeed);
            rotationMatrix *= Matrix.CreateRotationY(results.Y * m_turningSpeed);
            rotationMatrix *= Matrix.CreateRotationZ(results.Z * m_turningSpeed); 
            
            // The rotation is applied before the existing transform, so it turns the actor about
            // its own axes.
            newTransform = Matrix.Multiply(rotationMatrix, Owner.RelativeTransform);

            m_routeProgress += (float)((CurrentSpeed - m_currentSlowdown) * FrameTime);
 
            // The actor moves along its current heading, not straight at the destination. Steering
            // comes only from the rotation above.
            newTransform.Translation = Owner.RelativeTransform.Translation + Owner.RelativeTransform.Forward * m_stepLength ;

            //Apply as relative transform
            if (newTransform.IsValid()) 
                Owner.SetRelativeTransform(ref newTransform);
            Owner.RotationChanged();
        }

        /// <summary>
        /// Rotation axis choices; the rotation animator's init data carries one of them.
        /// </summary>
        public enum RotationAxis
        {
            AxisX,
            AxisY,
            AxisZ,
            CustomAxis
        }
    }
}
