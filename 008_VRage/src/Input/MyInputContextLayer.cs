/*
 * Hashed names of four input layers, computed once when the type initializes, for use as
 * MyStringHash layer keys.
 */
using VRage.Utils;

namespace VRage.Input
{
    public class MyInputContextLayer
    {
        public static readonly MyStringHash LayerBase = MyStringHash.GetOrCompute("LayerBase");
        public static readonly MyStringHash LayerHud = MyStringHash.GetOrCompute("LayerHud");
        public static readonly MyStringHash LayerController = MyStringHash.GetOrCompute("LayerController");
        public static readonly MyStringHash LayerTools = MyStringHash.GetOrCompute("LayerTools");
    }
}
