/*
 * Handler that takes an action event by ref, so it can modify the event.
 */
namespace VRage.Game.Input
{
    public delegate void InputEventHandler(ref MyInputContext.ActionEvent action);
}
