/*
 * Session online mode; OFFLINE is 0 and so is the default value.
 */
namespace VRage.Game
{
    public enum MyOnlineModeEnum
    {
        OFFLINE,
        PUBLIC,
        FRIENDS,
        PRIVATE
    }
}
