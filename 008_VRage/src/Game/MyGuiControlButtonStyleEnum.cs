/*
 * Button styles numbered implicitly from Default = 0, so adding a member mid-list shifts every
 * later value.
 */
namespace VRage.Game
{
    public enum MyGuiControlButtonStyleEnum
    {
        Default,
        Red,
        Close,
        InventoryTrash,
        Debug,
        ClickableText,
        Increase,
        Decrease,
        Rectangular,
        Tiny,
        ArrowLeft,
        ArrowRight,
        Square,
        UrlText,
        Error
    }
}
