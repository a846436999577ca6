using VRage.Scene;

namespace VRage.Components.Entity.Render
{
    public interface IMyProxyRenderer
    {
        /// <summary>
        /// Gets render object ID appropriate for given child. If id is not found, return REND_ID_NULL
        /// </summary>
        uint GetChildRenderObjectId(EntityId child);
    }
}
