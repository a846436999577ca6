/*
 * Exposes the GraphControl that an implementing object owns and edits.
 */
using Graph;

namespace VisualScriptingPlugin
{
    public interface IGraphOwner
    {
        GraphControl GraphControl { get; }
    }
}
