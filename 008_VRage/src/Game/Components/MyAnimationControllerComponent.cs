/*
 * Provides a factory for MyAnimationControllerComponent. A nested activator builds a new instance
 * through the parameterless constructor, under both the untyped and the typed activator interface.
 */
namespace VRage.Game.Components
{
	public class MyAnimationControllerComponent : MyEntityComponentBase
	{
		private class MyAnimationControllerComponentActivator : VRage.Network.IActivator, VRage.Network.IActivator<MyAnimationControllerComponent>
		{
			object VRage.Network.IActivator.CreateInstance()
			{
				return new MyAnimationControllerComponent();
			}

			MyAnimationControllerComponent VRage.Network.IActivator<MyAnimationControllerComponent>.CreateInstance()
			{
				return new MyAnimationControllerComponent();
			}
		}
	}
}
