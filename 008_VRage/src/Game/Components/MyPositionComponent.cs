/*
 * Gives MyPositionComponent a private activator whose untyped and typed CreateInstance methods
 * each return a fresh instance made by the parameterless constructor.
 */
namespace VRage.Game.Components
{
    public class MyPositionComponent : MyPositionComponentBase
    {
        private class MyPositionComponentActivator : VRage.Network.IActivator, VRage.Network.IActivator<MyPositionComponent>
        {
            object VRage.Network.IActivator.CreateInstance()
            {
                return new MyPositionComponent();
            }

            MyPositionComponent VRage.Network.IActivator<MyPositionComponent>.CreateInstance()
            {
                return new MyPositionComponent();
            }
        }
    }
}
