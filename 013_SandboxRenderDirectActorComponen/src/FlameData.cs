/*
 * Carries one update's worth of thrust-flame drawing data for MyThrustFlameAnimator: colours,
 * flare size and intensity, flame materials and length scale, the flame list, glares, glare query
 * size and light position.
 */
namespace Sandbox.RenderDirect.ActorComponents
{
  using VRage.Collections;
  using VRage.Utils;
  using VRageMath;
  using VRageRender.Messages;

  public class FlameData : UpdateData<MyThrustFlameAnimator>
  {
    public float GridScale;
    public Vector4 IdleColor;
    public Vector4 FullColor;
    public Vector2 FlareSize;
    public float FlareIntensity;
    public float FlameLengthScale;
    public MyStringId FlameLengthMaterial;
    public MyStringId FlamePointMaterial;
    public ListReader<MyThrustFlameAnimator.FlameInfo> Flames;
    public MySubGlare[] Glares;
    public float GlareQuerySize;
    public Vector3D LightPosition;
  }
}
