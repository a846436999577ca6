/*
 * Gives MyNullRenderComponent a nested activator whose two explicit CreateInstance methods each
 * return a newly constructed instance, typed either as object or as the class.
 */
namespace VRage.Game.Components
{
    public class MyNullRenderComponent : MyRenderComponentBase
    {
        private class MyNullRenderComponentActivator : VRage.Network.IActivator, VRage.Network.IActivator<MyNullRenderComponent>
        {
            object VRage.Network.IActivator.CreateInstance()
            {
                return new MyNullRenderComponent();
            }

            MyNullRenderComponent VRage.Network.IActivator<MyNullRenderComponent>.CreateInstance()
            {
                return new MyNullRenderComponent();
            }
        }
    }
}
