/*
 * Bot stance toward others; Neutral is 0 and so is the default value.
 */
namespace VRage.Game
{
    public enum BotAlignment
    {
        Neutral,
        Friendly,
        Hostile
    }
}
