/*
 * Each MyPlanetMapTypeSet bit equals 1 shifted left by the matching MyPlanetMapType value.
 */
using System;

namespace VRage.Game {

    public enum MyPlanetMapType {
        Material,
        Biome,
        Ore
    }

    [Flags]
    public enum MyPlanetMapTypeSet {
        Material = 1,
        Biome = 2,
        Ore = 4
    }
}
