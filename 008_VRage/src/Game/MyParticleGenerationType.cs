/*
 * Where particles are generated: CPU (0) or GPU (1).
 */
namespace VRage.Game
{
    public enum MyParticleGenerationType
    {
        CPU,
        GPU
    }
}
