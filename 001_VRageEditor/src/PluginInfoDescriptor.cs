/*
 * Pairs a plugin's descriptor metadata with its instance in two public fields.
 */
namespace VRageEditor
{
    public class PluginInfoDescriptor
    {
        public IVRageEditorPluginDescriptor Descriptor;
        public IVRageEditorPlugin Instance;
    }
}
