/*
 * Gives MyNullGameLogicComponent an activator with two CreateInstance methods. Each one builds a
 * new instance with the parameterless constructor; one returns it as object and the other as the
 * class.
 */
namespace VRage.Game.Components
{
    public class MyNullGameLogicComponent : MyGameLogicComponent
    {
        private class MyNullGameLogicComponentActivator : VRage.Network.IActivator, VRage.Network.IActivator<MyNullGameLogicComponent>
        {
            object VRage.Network.IActivator.CreateInstance()
            {
                // Every call returns a separate object, since nothing is cached between calls.
                return new MyNullGameLogicComponent();
            }

            MyNullGameLogicComponent VRage.Network.IActivator<MyNullGameLogicComponent>.CreateInstance()
            {
                return new MyNullGameLogicComponent();
            }
        }
    }
}
