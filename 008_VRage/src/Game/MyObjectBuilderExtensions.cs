/*
 * Builds a MyDefinitionId from any object builder's TypeId and SubtypeId.
 */
using VRage.ObjectBuilders;

namespace VRage.Game
{
    public static class MyObjectBuilderExtensions
    {
        public static MyDefinitionId GetId(this MyObjectBuilder_Base self) => new MyDefinitionId(self.TypeId, self.SubtypeId);

    }
}
