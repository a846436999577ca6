/*
 * Grid control styles, numbered implicitly from Default = 0.
 */
namespace VRage.Game
{
    public enum MyGuiControlGridStyleEnum
    {
        Default,
        Toolbar,
        ToolsBlocks,
        ToolsWeapons,
        Inventory
    }
}
