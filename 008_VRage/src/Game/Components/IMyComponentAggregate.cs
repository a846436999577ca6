/*
 * Component that holds child components in ChildList, with hooks called after a component is added
 * and before one is removed.
 */
namespace VRage.Game.Components {
    public interface IMyComponentAggregate {
        void AfterComponentAdd(MyEntityComponent component);
        void BeforeComponentRemove(MyEntityComponent component);
        MyAggregateComponentList ChildList { get; }
        MyEntityComponentContainer Container { get; }
    }
}
