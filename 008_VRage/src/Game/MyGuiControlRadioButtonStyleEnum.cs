/*
 * Radio button styles; ScenarioButton is 0, so it is the default.
 */
namespace VRage.Game
{
    public enum MyGuiControlRadioButtonStyleEnum
    {
        ScenarioButton,
        Rectangular,
        Custom
    }
}
