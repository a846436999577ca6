/*
 * Single-method source of a Vector3 offset, computed when ComputeOffset is called.
 */
using VRageMath;

namespace VRage.Entity.EntityComponents
{
    public interface IMyAnimationDynamicOffset
    {
        Vector3 ComputeOffset();
    }
}
