/*
 * Bit flags for the phases of a day, with one bit per phase plus named combinations of those bits.
 */
using System;
using VRage.Utils;

namespace VRage.Components.Session
{
    [Flags]
    public enum TimesOfDay
    {
        AstronomicalDawn = 1,
        NauticalDawn = 2,
        CivilDawn = 4,
        Day = 8,
        CivilDusk = 0x10,
        NauticalDusk = 0x20,
        AstronomicalDusk = 0x40,
        Night = 0x80,
        Dawn = 7,
        Dusk = 0x70,
        NotNight = 0x7F,
        /// <summary>
        /// 0xF7 is all eight phase bits except Day's 0x08.
        /// </summary>
        NotDay = 0xF7
    }
}
