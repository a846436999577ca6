/*
 * Marks MySessionComponentDefinition as a definition type linked by its attribute to
 * MyObjectBuilder_SessionComponentDefinition. It also gives the class an activator that creates
 * new instances through the parameterless constructor.
 */
using VRage.Game.Definitions;
using VRage.Game.ObjectBuilders.Definitions;

namespace VRage.Game.Components.Session
{
    [MyDefinitionType(typeof(MyObjectBuilder_SessionComponentDefinition), null)]
    public class MySessionComponentDefinition : MyDefinitionBase
    {
        /// <summary>
        /// Both CreateInstance methods are explicit interface implementations, so they can be
        /// called only through an IActivator reference, not directly on the activator class.
        /// </summary>
        private class MySessionComponentDefinitionActivator : VRage.Network.IActivator, VRage.Network.IActivator<MySessionComponentDefinition>
        {
            object VRage.Network.IActivator.CreateInstance()
            {
                return new MySessionComponentDefinition();
            }

            MySessionComponentDefinition VRage.Network.IActivator<MySessionComponentDefinition>.CreateInstance()
            {
                return new MySessionComponentDefinition();
            }
        }
    }
}
