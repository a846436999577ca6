/*
 * Adds a linear search over a model's dummies by exact name. It returns the first match, or false
 * with a null dummy when none matches.
 */
using VRage.Game.Models;
using VRageRender.Import;

namespace VRage.Models
{
    public static class MyModelExtensions
    {
        public static bool TryGetDummy(this IMyModel self, string name, out MyModelDummy dummy)
        {
            foreach (var d in self.Dummies)
            {
                if (d.Name == name)
                {
                    dummy = d;
                    return true;
                }
            }
            dummy = null;
            return false;
        }
    }
}
