/*
 * Ramps a speed toward a target at fixed rates for animators derived from it. Init data sets the
 * spin-up and spin-down rates, and a float update sets the target speed and picks which rate
 * applies. Each frame before drawing, CurrentSpeed moves by rate times frame time until it lands
 * on the target.
 */
namespace Sandbox.RenderDirect.ActorComponents
{
  using System;
  using VRage.Render.Scene.Components;
  using VRageRender.Messages;

  public class MySpinupAnimator : MyRenderDirectComponent
  {
    private float m_spinUpSpeed;
    private float m_spinDownSpeed;
    private float m_targetSpeed;
    private float m_currentSpeed;
    private float m_speedIncrement;
    public bool ManualSpeedResetOnly;

    public float CurrentSpeed
    {
      get => this.m_currentSpeed;
      set => this.m_currentSpeed = value;
    }

    public override void Construct()
    {
      base.Construct();
      this.m_currentSpeed = 0.0f;
      this.m_speedIncrement = 0.0f;
      this.AllowsParallelUpdate = true;
    }

    public override void Update(UpdateData data)
    {
      if (data is FloatData floatData)
      {
        this.m_targetSpeed = (float) floatData;
        // Per-frame updates stay on unless both the target and current speed are zero.
        this.NeedsPerFrameUpdate = this.m_targetSpeed != 0.0 || this.m_currentSpeed != 0.0;
        float speedDifference = this.m_targetSpeed - this.m_currentSpeed;
        // The spin-down rate is stored negated, so adding the increment moves toward the target.
        // Example: current 0, target 10 and spin-up 5 give 5 per second, or 0.08 over a 0.016 s
        // frame.
        this.m_speedIncrement = speedDifference == 0.0 ? 0.0f : (speedDifference > 0.0 ? this.m_spinUpSpeed : this.m_spinDownSpeed);
      }
      else
      {
        if (!(data is MySpinupAnimatorInitData animatorInitData))
          return;
        this.m_spinUpSpeed = animatorInitData.SpinUpSpeed;
        this.m_spinDownSpeed = -animatorInitData.SpinDownSpeed;
      }
    }

    public override void OnUpdateBeforeDraw()
    {
      if (this.m_speedIncrement == 0.0)
        return;
      this.UpdateSpeed(this.FrameTime);
    }

    private void UpdateSpeed(float time)
    {
      float increment = time * this.m_speedIncrement;
      float difference = Math.Abs(this.m_currentSpeed - this.m_targetSpeed);
      // Within one increment the speed snaps to the target; with ManualSpeedResetOnly it neither
      // snaps nor steps, staying just short.
      if (difference > Math.Abs(increment))
      {
        this.m_currentSpeed += increment;
      }
      else
      {
        if (this.ManualSpeedResetOnly)
          return;
        this.m_speedIncrement = 0.0f;
        this.m_currentSpeed = this.m_targetSpeed;
        if (this.m_currentSpeed != 0.0)
          return;
        // Updates stop only once the speed has settled at zero.
        this.NeedsPerFrameUpdate = false;
      }
    }
  }
}
