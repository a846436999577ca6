/*
 * Reports crosshair icon states and hint text strings as enumerable sequences.
 */
using System.Collections.Generic;

namespace VRage.GUI.Crosshair {
    public interface IMyCrosshairStateInfo {
        IEnumerable<MyCrosshairIconInfo> GetIconsStates();
        IEnumerable<string> GetHintTexts();
    }
}
