/*
 * Spin-up and spin-down rates read by MySpinupAnimator.Update.
 */
namespace Sandbox.RenderDirect.ActorComponents
{
  using VRageRender.Messages;

  public class MySpinupAnimatorInitData : SealedComponentData
  {
    public float SpinUpSpeed;
    public float SpinDownSpeed;
  }
}
