/*
 * Spin-up init data whose constructor calls SetComponent with TComponent.
 */
namespace Sandbox.RenderDirect.ActorComponents
{
  public class MySpinupAnimatorInitData<TComponent> : MySpinupAnimatorInitData
  {
    public MySpinupAnimatorInitData() => this.SetComponent<TComponent>();
  }
}
