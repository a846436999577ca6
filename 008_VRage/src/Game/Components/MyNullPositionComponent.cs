/*
 * Gives MyNullPositionComponent a private nested activator that creates new instances through the
 * parameterless constructor, as object for untyped callers or as the concrete class for typed
 * ones.
 */
namespace VRage.Game.Components
{
    public class MyNullPositionComponent : MyPositionComponentBase
    {
        private class MyNullPositionComponentActivator : VRage.Network.IActivator, VRage.Network.IActivator<MyNullPositionComponent>
        {
            object VRage.Network.IActivator.CreateInstance()
            {
                return new MyNullPositionComponent();
            }

            /// <summary>
            /// With the typed interface, callers get MyNullPositionComponent directly, with no cast
            /// from object.
            /// </summary>
            MyNullPositionComponent VRage.Network.IActivator<MyNullPositionComponent>.CreateInstance()
            {
                return new MyNullPositionComponent();
            }
        }
    }
}
