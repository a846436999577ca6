/*
 * Turns a render actor about one axis each frame, either spinning freely or driving it to a
 * fraction of the way between a minimum and a maximum angle. Update stores the axis, target,
 * limits, related entity and direction flags, clears the cached limit matrices when their inputs
 * change, and clears the reached flag so stepping resumes. OnUpdateBeforeDraw lets the base class
 * ramp CurrentSpeed first. It then reads the angles through GetRotationStatus and GetAngles, steps
 * by speed times frame time and writes the result to the owner. RefreshRotationDirection runs
 * after every Update and probes one step ahead to learn which way the measured angle moves.
 */
namespace Sandbox.RenderDirect.ActorComponents
{
  using Scene;
  using System;
  using VRage.Game.Entity;
  using VRage.Render.Scene;
  using VRage.Render.Scene.Components;
  using VRage.Utils;
  using VRageMath;
  using VRageRender.Messages;

  public class MyRotationAnimator : MySpinupAnimator
  {
    /// <summary>
    /// Radians; once the remaining distance is below this, the last step covers it exactly and the
    /// target counts as reached.
    /// </summary>
    private const float SKIP_DISTANCE = 0.07f;
    /// <summary>
    /// Target as a fraction of the min-to-max range; NaN means no target, so the actor just spins
    /// at CurrentSpeed.
    /// </summary>
    private float m_desiredState = float.NaN;
    /// <summary>
    /// Rounded current angle from the last frame that had a target.
    /// </summary>
    private float m_lastPosition = float.NaN;
    /// <summary>
    /// Serves both as the axis for CustomAxis rotation and as the pivot point each per-frame step
    /// turns about.
    /// </summary>
    private Vector3 m_customAxis;
    private MyRotationAnimator.RotationAxis m_rotationAxis;
    private bool m_defaultRotationDirection = true;
    /// <summary>
    /// Working flag, flipped by OnUpdateBeforeDraw whenever the remaining distance exceeds half a
    /// turn.
    /// </summary>
    private bool m_reveseRotationDirection;
    /// <summary>
    /// Value as last set by init data; when true the target is measured below min rather than above
    /// it.
    /// </summary>
    private bool m_reveseRotationDirection_DefaultValue;
    /// <summary>
    /// When set, fixes the sign of every step, so false negates it and true keeps it positive,
    /// whatever the direction flags say.
    /// </summary>
    private bool? m_rotationDynamicDirectionOverrideDirection;
    private float m_minTransformAdjust = float.NaN;
    private float m_maxTransformAdjust = float.NaN;
    /// <summary>
    /// Set when the axis is X or Y and the block's forward is up or down; it adds pi to the max
    /// angle and enables the opposite-side arrival test.
    /// </summary>
    private bool m_orientationBasedDirectionRevert;
    private bool m_desiredPositionReached;
    private bool m_skipToFinalPosition;
    private Matrix m_originalRotation;
    private MyEntity m_relatedEntity;
    private MyBlockOrientation m_orientation;
    /// <summary>
    /// Lazily built limit matrices; null means they are rebuilt on the next read.
    /// </summary>
    private Matrix? m_minTransform;
    private Matrix? m_maxTransform;
    public static bool startOne;

    public Vector3 CustomAxis => this.m_customAxis;

    public MyRotationAnimator.RotationAxis RotationAxisOriginal => this.m_rotationAxis;

    public float DesiredState => this.m_desiredState;

    public float LastPosition => this.m_lastPosition;

    public float MinTransformAdjust => this.m_minTransformAdjust;

    public float MaxTransformAdjust => this.m_maxTransformAdjust;

    public bool DefaultRotationDirection => this.m_defaultRotationDirection;

    public bool ReveseRotationDirection => this.m_reveseRotationDirection;

    public bool ReveseRotationDirection_DefaultValue => this.m_reveseRotationDirection_DefaultValue;

    public bool? RotationDynamicDirectionOverrideDirection => this.m_rotationDynamicDirectionOverrideDirection;

    public bool OrientationBasedDirectionRevert => this.m_orientationBasedDirectionRevert;

    public bool DesiredPositionReached
    {
      get => this.m_desiredPositionReached;
      set => this.m_desiredPositionReached = true;
    }

    public bool SkipToFinalPosition => this.m_skipToFinalPosition;

    public Matrix OriginalRotation
    {
      get => this.m_originalRotation;
      set => this.m_originalRotation = value;
    }

    public MyEntity RelatedEntity => this.m_relatedEntity;

    public MyBlockOrientation Orientation => this.m_orientation;

    public Matrix? MinTransformOriginal => this.m_minTransform;

    /// <summary>
    /// Built on first read and cached: a rotation of m_minTransformAdjust degrees about the chosen
    /// axis, then the original rotation, then the related entity's local matrix. CustomAxis falls
    /// to the default and uses Z. With no related entity it returns identity without caching, so a
    /// later read still builds it. For example, an adjust of 90 on AxisY starts from
    /// CreateRotationY(pi/2).
    /// </summary>
    public Matrix MinTransform
    {
      get
      {
        if (!this.m_minTransform.HasValue)
        {
          if (this.m_relatedEntity == null)
            return Matrix.Identity;
          switch (this.m_rotationAxis)
          {
            case MyRotationAnimator.RotationAxis.AxisX:
              this.m_minTransform = new Matrix?(Matrix.CreateRotationX(MathHelper.ToRadians(this.m_minTransformAdjust)) * this.m_originalRotation * this.m_relatedEntity.PositionComp.LocalMatrixRef);
              break;
            case MyRotationAnimator.RotationAxis.AxisY:
              this.m_minTransform = new Matrix?(Matrix.CreateRotationY(MathHelper.ToRadians(this.m_minTransformAdjust)) * this.m_originalRotation * this.m_relatedEntity.PositionComp.LocalMatrixRef);
              break;
            case MyRotationAnimator.RotationAxis.AxisZ:
              this.m_minTransform = new Matrix?(Matrix.CreateRotationZ(MathHelper.ToRadians(this.m_minTransformAdjust)) * this.m_originalRotation * this.m_relatedEntity.PositionComp.LocalMatrixRef);
              break;
            default:
              this.m_minTransform = new Matrix?(Matrix.CreateRotationZ(MathHelper.ToRadians(this.m_minTransformAdjust)) * this.m_originalRotation * this.m_relatedEntity.PositionComp.LocalMatrixRef);
              break;
          }
        }
        return this.m_minTransform.Value;
      }
    }

    public Matrix? MaxTransformOriginal => this.m_maxTransform;

    /// <summary>
    /// Same construction as MinTransform, using m_maxTransformAdjust.
    /// </summary>
    public Matrix MaxTransform
    {
      get
      {
        if (!this.m_maxTransform.HasValue)
        {
          if (this.m_relatedEntity == null)
            return Matrix.Identity;
          switch (this.m_rotationAxis)
          {
            case MyRotationAnimator.RotationAxis.AxisX:
              this.m_maxTransform = new Matrix?(Matrix.CreateRotationX(MathHelper.ToRadians(this.m_maxTransformAdjust)) * this.m_originalRotation * this.m_relatedEntity.PositionComp.LocalMatrixRef);
              break;
            case MyRotationAnimator.RotationAxis.AxisY:
              this.m_maxTransform = new Matrix?(Matrix.CreateRotationY(MathHelper.ToRadians(this.m_maxTransformAdjust)) * this.m_originalRotation * this.m_relatedEntity.PositionComp.LocalMatrixRef);
              break;
            case MyRotationAnimator.RotationAxis.AxisZ:
              this.m_maxTransform = new Matrix?(Matrix.CreateRotationZ(MathHelper.ToRadians(this.m_maxTransformAdjust)) * this.m_originalRotation * this.m_relatedEntity.PositionComp.LocalMatrixRef);
              break;
            default:
              this.m_maxTransform = new Matrix?(Matrix.CreateRotationZ(MathHelper.ToRadians(this.m_maxTransformAdjust)) * this.m_originalRotation * this.m_relatedEntity.PositionComp.LocalMatrixRef);
              break;
          }
        }
        return this.m_maxTransform.Value;
      }
    }

    /// <summary>
    /// Prepares the component for a new owner: the owner's present relative transform becomes the
    /// original rotation, and the target, limits, last position and direction flags go back to
    /// their defaults.
    /// </summary>
    public override void Assign(IMyActor owner)
    {
      base.Assign(owner);
      this.m_originalRotation = this.Owner.RelativeTransform;
      this.m_desiredState = float.NaN;
      this.m_minTransformAdjust = float.NaN;
      this.m_maxTransformAdjust = float.NaN;
      this.m_desiredPositionReached = false;
      this.m_skipToFinalPosition = false;
      this.m_lastPosition = float.NaN;
      this.m_defaultRotationDirection = true;
      this.m_reveseRotationDirection = false;
      this.m_reveseRotationDirection_DefaultValue = false;
      this.m_rotationDynamicDirectionOverrideDirection = new bool?();
      this.m_orientationBasedDirectionRevert = false;
    }

    public override void OnRemove(MyActor owner)
    {
      // Notifies the owner, if there is one, before the base removal runs.
      this.Owner?.RemovedFromAnimator();
      base.OnRemove(owner);
    }

    public override void Update(UpdateData data)
    {
      // The base handles the target speed and the spin-up rates; the fields below change only for
      // rotation init data.
      base.Update(data);
      MyRotationAnimator.RotationAxis rotationAxisOriginal;
      // Each field is applied only when it differs from the stored one, and every change clears
      // m_desiredPositionReached so OnUpdateBeforeDraw resumes stepping.
      if (data is MyRotationAnimatorInitData rotationAnimatorInitData)
      {
        if (this.m_customAxis != rotationAnimatorInitData.CustomAxis)
        {
          this.m_customAxis = rotationAnimatorInitData.CustomAxis;
          this.m_desiredPositionReached = false;
        }
        rotationAxisOriginal = this.m_rotationAxis;
        MyRotationAnimator.RotationAxis rotationAxis = rotationAnimatorInitData.RotationAxis;
        if (rotationAxisOriginal != rotationAxis)
        {
          this.m_rotationAxis = rotationAnimatorInitData.RotationAxis;
          this.m_desiredPositionReached = false;
        }
        bool? nullable1;
        // A new target also switches per-frame updates back on, because the base turns them off
        // once the speed settles at zero.
        if (this.m_desiredState != rotationAnimatorInitData.DesiredState)
        {
          this.NeedsPerFrameActorUpdate = true;
          this.NeedsPerFrameUpdate = true;
          this.m_desiredState = rotationAnimatorInitData.DesiredState;
          this.m_desiredPositionReached = false;
        }
        // A NaN speed in the data keeps the current speed.
        if (this.CurrentSpeed != rotationAnimatorInitData.Speed && !float.IsNaN(rotationAnimatorInitData.Speed))
        {
          this.CurrentSpeed = rotationAnimatorInitData.Speed;
          this.m_desiredPositionReached = false;
        }
        // A null entity in the data keeps the current one. Entities are compared by EntityId, and
        // a new one clears both cached limits because they include its local matrix.
        if (rotationAnimatorInitData.RelatedEntity != null)
        {
          long? entityId1 = this.m_relatedEntity?.EntityId;
          long? entityId2 = rotationAnimatorInitData.RelatedEntity?.EntityId;
          if (entityId1 != entityId2)
          {
            this.m_relatedEntity = rotationAnimatorInitData.RelatedEntity;
            this.m_minTransform = new Matrix?();
            this.m_maxTransform = new Matrix?();
            this.m_desiredPositionReached = false;
          }
        }
        if (rotationAnimatorInitData.SkipToFinalPosition.HasValue)
        {
          bool skipToFinalPosition = this.m_skipToFinalPosition;
          nullable1 = rotationAnimatorInitData.SkipToFinalPosition;
          if (skipToFinalPosition != nullable1.GetValueOrDefault())
          {
            this.m_skipToFinalPosition = rotationAnimatorInitData.SkipToFinalPosition.Value;
            this.m_desiredPositionReached = false;
          }
        }
        // Unlike the other optional fields, an absent override clears the stored one.
        if (rotationAnimatorInitData.RotationDynamicDirectionOverrideDirection.HasValue)
        {
          nullable1 = this.m_rotationDynamicDirectionOverrideDirection;
          bool? dynamicDirectionOverrideDirection = rotationAnimatorInitData.RotationDynamicDirectionOverrideDirection;
          if (nullable1.GetValueOrDefault() != dynamicDirectionOverrideDirection.GetValueOrDefault() || nullable1.HasValue != dynamicDirectionOverrideDirection.HasValue)
          {
            this.m_rotationDynamicDirectionOverrideDirection = new bool?(rotationAnimatorInitData.RotationDynamicDirectionOverrideDirection.Value);
            this.m_desiredPositionReached = false;
          }
        }
        else
          this.m_rotationDynamicDirectionOverrideDirection = new bool?();
        // NaN keeps the current value; a new minimum clears both caches, not just the minimum.
        if (!float.IsNaN(rotationAnimatorInitData.MinTransformAdjust) && this.m_minTransformAdjust != rotationAnimatorInitData.MinTransformAdjust)
        {
          this.m_minTransformAdjust = rotationAnimatorInitData.MinTransformAdjust;
          this.m_minTransform = new Matrix?();
          this.m_maxTransform = new Matrix?();
          this.m_desiredPositionReached = false;
        }
        // Applied whenever present, even if unchanged, since both cached limits start from it.
        if (rotationAnimatorInitData.OriginalRotation.HasValue)
        {
          this.m_originalRotation = rotationAnimatorInitData.OriginalRotation.Value;
          this.m_minTransform = new Matrix?();
          this.m_maxTransform = new Matrix?();
          this.m_desiredPositionReached = false;
        }
        // Only a changed maximum recomputes the orientation revert, and it reads the orientation
        // from this data before m_orientation is stored below.
        if (!float.IsNaN(rotationAnimatorInitData.MaxTransformAdjust) && this.m_maxTransformAdjust != rotationAnimatorInitData.MaxTransformAdjust)
        {
          this.m_orientationBasedDirectionRevert = false;
          this.m_maxTransformAdjust = rotationAnimatorInitData.MaxTransformAdjust;
          this.m_maxTransform = new Matrix?();
          this.m_desiredPositionReached = false;
          MyBlockOrientation orientation = rotationAnimatorInitData.Orientation;
          rotationAxisOriginal = this.m_rotationAxis;
          if ((rotationAxisOriginal == MyRotationAnimator.RotationAxis.AxisY || rotationAxisOriginal == MyRotationAnimator.RotationAxis.AxisX) && (orientation.Forward == Base6Directions.Direction.Up || orientation.Forward == Base6Directions.Direction.Down))
            this.m_orientationBasedDirectionRevert = true;
        }
        // Sets both the working and the default reverse flag; later flips in OnUpdateBeforeDraw
        // change only the working one.
        if (rotationAnimatorInitData.ReveseRotationDirection.HasValue)
        {
          bool rotationDirection = this.m_reveseRotationDirection;
          nullable1 = rotationAnimatorInitData.ReveseRotationDirection;
          if (rotationDirection != nullable1.GetValueOrDefault())
          {
            this.m_reveseRotationDirection = rotationAnimatorInitData.ReveseRotationDirection.Value;
            this.m_reveseRotationDirection_DefaultValue = rotationAnimatorInitData.ReveseRotationDirection.Value;
            this.m_desiredPositionReached = false;
          }
        }
        this.m_orientation = rotationAnimatorInitData.Orientation;
      }
      // Runs after every update, whatever the data type.
      this.RefreshRotationDirection();
    }

    /// <summary>
    /// Sets m_defaultRotationDirection by probing: it applies one positive step of CurrentSpeed
    /// times FrameTime to the owner's relative transform and compares the angle read from that with
    /// the present angle. If the probed angle lies within one step of ±pi, the result is inverted,
    /// treating the comparison as having crossed the seam. For CustomAxis the probe is identity and
    /// GetRotationStatus returns zeros, so the flag ends up true.
    /// </summary>
    private void RefreshRotationDirection()
    {
      Matrix rotation = Matrix.Identity;
      float angle = this.CurrentSpeed * this.FrameTime;
      switch (this.m_rotationAxis)
      {
        case MyRotationAnimator.RotationAxis.AxisX:
          rotation *= Matrix.CreateRotationX(angle);
          break;
        case MyRotationAnimator.RotationAxis.AxisY:
          rotation *= Matrix.CreateRotationY(angle);
          break;
        case MyRotationAnimator.RotationAxis.AxisZ:
          rotation *= Matrix.CreateRotationZ(angle);
          break;
        case MyRotationAnimator.RotationAxis.CustomAxis:
          rotation *= Matrix.CreateFromAxisAngle(this.m_customAxis, angle);
          break;
        default:
          rotation = Matrix.Identity;
          break;
      }
      Matrix nextTransform = Matrix.Multiply(rotation, this.Owner.RelativeTransform);
      float nextMin;
      float nextMax;
      float nextCurrent;
      this.GetRotationStatus(out nextMin, out nextMax, out nextCurrent, new Matrix?(nextTransform));
      float radiansMin;
      float radiansMax;
      float radiansCurrent;
      this.GetRotationStatus(out radiansMin, out radiansMax, out radiansCurrent);
      this.m_defaultRotationDirection = nextCurrent >= radiansCurrent;
      if (nextCurrent - angle < -3.141593f || nextCurrent + angle > 3.141593f)
        this.m_defaultRotationDirection = !this.m_defaultRotationDirection;
    }

    /// <summary>
    /// Shifts the value by at most one full turn towards the range -pi to pi and returns it, so
    /// anything beyond ±3pi stays out of range. Example: 4.0 becomes 4.0 - 6.283 = -2.283.
    /// </summary>
    private float NormalizeRadiansValue(ref float value, bool makeAbsolute = false)
    {
      if (value >= 3.141593f)
        value -= 6.283186f;
      if (value <= -3.141593f)
        value += 6.283186f;
      if (makeAbsolute)
        value = Math.Abs(value);
      return value;
    }

    /// <summary>
    /// Splits the min and max limit matrices and the current matrix into Euler angles with
    /// MyUtils.RotationMatrixToYawPitchRoll and returns the component chosen by desired. The
    /// current matrix is overrideMatrix, or else the owner's relative transform, times the related
    /// entity's local matrix, the same frame the limits use. All outputs stay zero with no related
    /// entity or for CustomAxis.
    /// </summary>
    private void GetAngles(
      MyRotationAnimator.RotationAxis desired,
      out float radiansMin,
      out float radiansMax,
      out float radiansCurrent,
      Matrix? overrideMatrix = null)
    {
      radiansMin = 0.0f;
      radiansMax = 0.0f;
      radiansCurrent = 0.0f;
      if (this.m_relatedEntity == null)
        return;
      Matrix minTransform = this.MinTransform;
      Matrix maxTransform = this.MaxTransform;
      Matrix result = Matrix.Identity;
      result = overrideMatrix.HasValue ? overrideMatrix.Value * this.m_relatedEntity.PositionComp.LocalMatrixRef : this.Owner.RelativeTransform * this.m_relatedEntity.PositionComp.LocalMatrixRef;
      float minPitch;
      float minYaw;
      float minRoll;
      MyUtils.RotationMatrixToYawPitchRoll(ref minTransform, out minPitch, out minYaw, out minRoll);
      float maxPitch;
      float maxYaw;
      float maxRoll;
      MyUtils.RotationMatrixToYawPitchRoll(ref maxTransform, out maxPitch, out maxYaw, out maxRoll);
      float currentPitch;
      float currentYaw;
      float currentRoll;
      MyUtils.RotationMatrixToYawPitchRoll(ref result, out currentPitch, out currentYaw, out currentRoll);
      switch (desired)
      {
        case MyRotationAnimator.RotationAxis.AxisX:
          radiansMin = minPitch;
          radiansMax = maxPitch;
          radiansCurrent = currentPitch;
          break;
        case MyRotationAnimator.RotationAxis.AxisY:
          radiansMin = minYaw;
          radiansMax = maxYaw;
          radiansCurrent = currentYaw;
          break;
        case MyRotationAnimator.RotationAxis.AxisZ:
          radiansMin = minRoll;
          radiansMax = maxRoll;
          radiansCurrent = currentRoll;
          break;
      }
    }

    /// <summary>
    /// Picks which Euler component measures the configured axis for the block orientation. AxisX
    /// reads Y when forward is horizontal and up is vertical, or when forward is up or down, and
    /// reads X otherwise. AxisY reads X when up is vertical and forward is any horizontal
    /// direction, and reads Y otherwise. AxisZ reads Z, and CustomAxis returns zeros.
    /// </summary>
    private void GetRotationStatus(
      out float radiansMin,
      out float radiansMax,
      out float radiansCurrent,
      Matrix? overrideMatrix = null)
    {
      radiansMin = 0.0f;
      radiansMax = 0.0f;
      radiansCurrent = 0.0f;
      switch (this.m_rotationAxis)
      {
        case MyRotationAnimator.RotationAxis.AxisX:
          this.GetAngles(MyRotationAnimator.RotationAxis.AxisX, out radiansMin, out radiansMax, out radiansCurrent, overrideMatrix);
          if ((this.m_orientation.Forward == Base6Directions.Direction.Left || this.m_orientation.Forward == Base6Directions.Direction.Right || this.m_orientation.Forward == Base6Directions.Direction.Forward || this.m_orientation.Forward == Base6Directions.Direction.Backward) && (this.m_orientation.Up == Base6Directions.Direction.Up || this.m_orientation.Up == Base6Directions.Direction.Down))
          {
            this.GetAngles(MyRotationAnimator.RotationAxis.AxisY, out radiansMin, out radiansMax, out radiansCurrent, overrideMatrix);
            break;
          }
          if (this.m_orientation.Forward == Base6Directions.Direction.Up || this.m_orientation.Forward == Base6Directions.Direction.Down)
            this.GetAngles(MyRotationAnimator.RotationAxis.AxisY, out radiansMin, out radiansMax, out radiansCurrent, overrideMatrix);
          break;
        case MyRotationAnimator.RotationAxis.AxisY:
          this.GetAngles(MyRotationAnimator.RotationAxis.AxisY, out radiansMin, out radiansMax, out radiansCurrent, overrideMatrix);
          if ((this.m_orientation.Forward == Base6Directions.Direction.Left || this.m_orientation.Forward == Base6Directions.Direction.Right || this.m_orientation.Forward == Base6Directions.Direction.Forward) && (this.m_orientation.Up == Base6Directions.Direction.Up || this.m_orientation.Up == Base6Directions.Direction.Down))
          {
            this.GetAngles(MyRotationAnimator.RotationAxis.AxisX, out radiansMin, out radiansMax, out radiansCurrent, overrideMatrix);
            break;
          }
          if (this.m_orientation.Forward == Base6Directions.Direction.Backward && (this.m_orientation.Up == Base6Directions.Direction.Up || this.m_orientation.Up == Base6Directions.Direction.Down))
            this.GetAngles(MyRotationAnimator.RotationAxis.AxisX, out radiansMin, out radiansMax, out radiansCurrent, overrideMatrix);
          break;
        case MyRotationAnimator.RotationAxis.AxisZ:
          this.GetAngles(MyRotationAnimator.RotationAxis.AxisZ, out radiansMin, out radiansMax, out radiansCurrent, overrideMatrix);
          break;
      }
    }

    /// <summary>
    /// Advances the rotation by one frame. With a target, it measures the distance to the target
    /// along the chosen way round. If that is over half a turn it flips direction and waits a
    /// frame, and it snaps when close. Without a target it spins freely. It then builds the step
    /// about m_customAxis and gives the new relative transform to the owner.
    /// </summary>
    public override void OnUpdateBeforeDraw()
    {
      // Ramps CurrentSpeed first, so this frame's step uses the updated speed.
      base.OnUpdateBeforeDraw();
      // Nothing moves once the target is reached until an Update changes something.
      if (this.m_desiredPositionReached)
        return;
      bool rotationReached = false;
      float angle = this.CurrentSpeed * this.FrameTime;
      Matrix rotation = Matrix.Identity;
      bool forwardDirection = !this.m_reveseRotationDirection;
      if (!float.IsNaN(this.m_desiredState) && this.m_relatedEntity != null)
      {
        Matrix minTransform = this.MinTransform;
        Matrix maxTransform = this.MaxTransform;
        float radiansMin;
        float radiansMax;
        float radiansCurrent;
        this.GetRotationStatus(out radiansMin, out radiansMax, out radiansCurrent);
        // Rounding to three decimals makes values closer than about 0.0005 rad compare equal.
        float min = (float) Math.Round(radiansMin, 3);
        float max = (float) Math.Round(radiansMax, 3);
        if (this.m_orientationBasedDirectionRevert)
          max += 3.141593f;
        float current = (float) Math.Round(radiansCurrent, 3);
        // Near the ±pi seam the current angle moves a full turn to the other side, matching the
        // direction of travel. Example: current 3.10 with a step of 0.05 and default direction
        // true gives 3.10 - 6.283 = -3.183.
        if (current > 3.141593f - angle && this.m_defaultRotationDirection)
          current -= MathHelper.TwoPi;
        else if (current < -3.141593f + angle && !this.m_defaultRotationDirection)
          current += MathHelper.TwoPi;
        // When max is not above min, the range wraps through pi. Example: min 1.0 and max -1.0
        // give 3.1416 - 1.0 + 3.1416 - 1.0 = 4.283.
        float range = max > min ? max - min : 3.141593f - min + (3.141593f + max);
        // Example: min 1.0, range 2.0 and desired state 0.25 give 1.5; with the default reverse
        // flag set, the target is 0.5 instead.
        float target = min + range * this.m_desiredState;
        if (this.m_reveseRotationDirection_DefaultValue)
          target = min - range * this.m_desiredState;
        if (target > MathHelper.TwoPi)
          target -= MathHelper.TwoPi;
        this.NormalizeRadiansValue(ref target);
        // increasing ends up true exactly when the working reverse flag equals the default
        // direction flag.
        bool increasing = !forwardDirection;
        if (!this.m_defaultRotationDirection)
          increasing = !increasing;
        float distance;
        // The distance is measured around the circle in the chosen sense. Example, increasing with
        // target 0.5 and current 2.0: 3.1416 + 0.5 + 3.1416 - 2.0 = 4.783, more than half a turn,
        // so the direction flips below.
        if (increasing)
          distance = target > current ? target - current : 3.141593f + target + (3.141593f - current);
        else
          distance = target < current ? current - target : 3.141593f - target + (3.141593f + current);
        // The infinity check keeps the loop finite, since subtracting from infinity leaves
        // infinity.
        while (distance >= MathHelper.TwoPi && !float.IsInfinity(distance))
          distance -= MathHelper.TwoPi;
        this.m_lastPosition = current;
        // Flipping the working flag makes the next frame measure the other way round; nothing
        // moves this frame.
        if (distance > 3.141593f)
        {
          this.m_reveseRotationDirection = !this.m_reveseRotationDirection;
          return;
        }
        // With either revert flag set, a gap of about pi between the absolute target and current
        // values, within one step, counts as arrival.
        if ((this.m_orientationBasedDirectionRevert || this.m_reveseRotationDirection_DefaultValue) && Math.Abs(Math.Abs(Math.Abs(target) - Math.Abs(current)) - 3.141593f) < angle)
        {
          rotationReached = true;
          this.m_desiredPositionReached = true;
        }
        // One-shot: covers the whole distance this frame but leaves m_desiredPositionReached
        // false, so the next frame measures again.
        if (this.m_skipToFinalPosition)
        {
          this.m_skipToFinalPosition = false;
          angle = distance;
          rotationReached = true;
        }
        // Within SKIP_DISTANCE the last step is exactly the remaining distance.
        if (MyRotationAnimator.SKIP_DISTANCE > Math.Abs(distance))
        {
          rotationReached = true;
          angle = distance;
          this.m_desiredPositionReached = true;
        }
      }
      // An override fixes the sign; otherwise steps are negative when not reversed or when there
      // is no target.
      if (this.m_rotationDynamicDirectionOverrideDirection.HasValue)
      {
        if (!this.m_rotationDynamicDirectionOverrideDirection.Value)
          angle *= -1f;
      }
      else if (forwardDirection || float.IsNaN(this.m_desiredState))
        angle *= -1f;
      // The step is wrapped in a shift by -m_customAxis and back, so points turn about
      // m_customAxis; with a zero vector this is a plain rotation about the origin.
      rotation = Matrix.Identity;
      rotation.Translation -= this.m_customAxis;
      switch (this.m_rotationAxis)
      {
        case MyRotationAnimator.RotationAxis.AxisX:
          rotation *= Matrix.CreateRotationX(angle);
          break;
        case MyRotationAnimator.RotationAxis.AxisY:
          rotation *= Matrix.CreateRotationY(angle);
          break;
        case MyRotationAnimator.RotationAxis.AxisZ:
          rotation *= Matrix.CreateRotationZ(angle);
          break;
        case MyRotationAnimator.RotationAxis.CustomAxis:
          rotation *= Matrix.CreateFromAxisAngle(this.m_customAxis, angle);
          break;
        default:
          rotation = Matrix.Identity;
          break;
      }
      rotation.Translation += this.m_customAxis;
      Matrix transform;
      if (this.m_customAxis == Vector3.Zero)
        transform = Matrix.Multiply(rotation, this.Owner.RelativeTransform);
      else
        transform = rotation * this.Owner.RelativeTransform;
      // RotationReached fires on snap, skip or opposite-side arrival; RotationChanged fires only
      // for a nonzero step.
      this.Owner.SetRelativeTransform(ref transform);
      if (rotationReached)
        this.Owner.RotationReached();
      if (angle == 0.0)
        return;
      this.Owner.RotationChanged();
    }

    /// <summary>
    /// CustomAxis rotates about m_customAxis, while the limit matrices treat it as AxisZ and the
    /// angle readings for it are zero.
    /// </summary>
    public enum RotationAxis
    {
      AxisX,
      AxisY,
      AxisZ,
      CustomAxis,
    }
  }
}
