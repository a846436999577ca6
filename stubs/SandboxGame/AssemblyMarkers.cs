// Stand-ins for the game's GUI screen base and audio engine, written from this project's callers:
// the visual-scripting plug-in names these types only to hand their assemblies to the script compiler.
namespace Sandbox.Graphics.GUI
{
    public abstract class MyGuiScreenBase
    {
    }
}

namespace VRage.Audio
{
    public class MyXAudio2
    {
    }
}
