/*
 * Gravity source queried at a world point for its gravity vector, a range check and a multiplier,
 * plus whether it is working.
 */
using VRageMath;

namespace VRage.Entities.Gravity
{
    public interface IMyGravityProvider
    {
        bool IsWorking { get; }
        Vector3 GetWorldGravity(Vector3D worldPoint);
        bool IsPositionInRange(Vector3D worldPoint);
        float GetGravityMultiplier(Vector3D worldPoint);
    }
}
