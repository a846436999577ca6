/*
 * Game identifier; Shared is 0 and so is the default value.
 */
namespace VRage.Game
{
    public enum Game
    {
        Shared,
        SpaceEngineers,
        MedievalEngineers
    }
}
