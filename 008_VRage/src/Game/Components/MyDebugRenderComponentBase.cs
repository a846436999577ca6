/*
 * Base for debug renderers: two required draw calls and an optional preparation hook that does
 * nothing.
 */
namespace VRage.Game.Components
{
    public abstract class MyDebugRenderComponentBase
    {
        public abstract void DebugDraw();
        public abstract void DebugDrawInvalidTriangles();
        public virtual void PrepareForDraw(){}
    }
}
