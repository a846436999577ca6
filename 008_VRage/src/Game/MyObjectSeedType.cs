/*
 * Object seed kinds; Empty is 0, so it is the default.
 */
namespace VRage.Game {
    public enum MyObjectSeedType {
        Empty,
        Asteroid,
        AsteroidCluster,
        EncounterAlone,
        EncounterSingle,
        Planet,
        Moon
    }
}
