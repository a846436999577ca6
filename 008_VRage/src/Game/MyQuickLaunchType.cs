/*
 * Byte-sized quick launch choice: NEW_SANDBOX (0) or LAST_SANDBOX (1).
 */
namespace VRage.Game {
    public enum MyQuickLaunchType : byte {
        NEW_SANDBOX,
        LAST_SANDBOX
    }
}
