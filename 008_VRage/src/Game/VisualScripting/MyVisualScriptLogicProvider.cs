namespace VRage.Game.VisualScripting
{
    /// <summary>
    /// The library's own logic provider. It offers no functions or events yet; the plug-ins register
    /// it with MyVisualScriptingProxy next to the game's provider.
    /// </summary>
    public static class MyVisualScriptLogicProvider
    {
    }
}
