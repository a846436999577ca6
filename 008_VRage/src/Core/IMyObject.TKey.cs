/*
 * Narrows IMyObject's Id to a specific identifier type, so implementers must provide both Id
 * properties.
 */
namespace VRage.Core {
    using VRage.Scene;

    public interface IMyObject<TKey> : IMyObject where TKey : IMyObjectIdentifier {
        new TKey Id { get; }
    }
}
