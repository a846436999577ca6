/*
 * Contract for identified, definition-backed objects that save to and load from object builders,
 * with serialization routed through MyObjectSerializer by the Serializer attribute.
 */
namespace VRage.Core {
    using VRage.Game;
    using VRage.ObjectBuilders;
    using VRage.Scene;
    using VRage.Serialization;

    [Serializer(typeof(MyObjectSerializer<>))]
    public interface IMyObject {
        IMyObjectIdentifier Id { get; }
        MyDefinitionId DefinitionId { get; }
        bool NeedsSerialize { get; }

        void Deserialize(MyObjectBuilder_Base builder);
        MyObjectBuilder_Base Serialize();
    }
}
