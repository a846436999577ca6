/*
 * Describes a use action for display: a localized text id, format arguments, two flags and an
 * icon.
 */
namespace VRage.Game.Entity.UseObject
{
    using VRage.Utils;

    public struct MyActionDescription
    {
        public MyStringId Text;
        public object[] FormatParams;
        public bool IsTextControlHint;
        public bool IsPrimary;
        public string Icon;
    }
}
