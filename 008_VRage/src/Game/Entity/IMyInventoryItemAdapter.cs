namespace VRage.Game.Entity {

    using VRage.Core;
    using VRage.Definitions.Inventory;
    using VRage.Game.Entity;
    using VRageMath;

    /// <summary>
    /// Enables creation of entities or inventory items from objects.
    /// </summary>
    public interface IMyInventoryItemAdapter {
        /// <summary>
        /// One overload starts from a live object, the other from a definition id alone.
        /// </summary>
        MyInventoryItem TryAdapt(IMyObject entity);
        MyInventoryItem TryAdapt(MyDefinitionId definitionId);

        /// <summary>
        /// Placement uses a double-precision world matrix.
        /// </summary>
        MyEntity TryMakeEntity(MyInventoryItem item, MatrixD worldMatrix);

        MyInventoryItemDefinition TryGetDefinition(MyDefinitionId definition);
    }
}
