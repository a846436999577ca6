/*
 * Visibility state relative to the previous frame; AlwaysVisible is 0.
 */
namespace VRage.Game
{
    public enum LastFrameVisibilityEnum
    {
        AlwaysVisible,
        NotVisibleLastFrame,
        VisibleLastFrame
    }
}
