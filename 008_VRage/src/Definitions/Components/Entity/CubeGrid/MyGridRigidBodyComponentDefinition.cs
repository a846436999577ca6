/*
 * Grid rigid body physics definition that adds one flag, AllowDynamic, on top of the shared
 * physics definition base.
 */
using ObjectBuilders.Definitions;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Components;
using VRage.ObjectBuilders.Definitions.Components.Entity.CubeGrid;
using VRage.Utils;
using VRageMath;

namespace VRage.Definitions.Components.Entity.CubeGrid
{
    [MyDefinitionType(typeof(MyObjectBuilder_GridRigidBodyComponentDefinition))]
    public class MyGridRigidBodyComponentDefinition : MyPhysicsComponentDefinitionBase
    {
        /// <summary>
        /// The true default lasts only until Init, which overwrites it with the builder's value.
        /// </summary>
        public bool AllowDynamic { get; private set; } = true;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            // This cast runs after base.Init, so a builder of the wrong type throws only after the
            // base fields are already set.
            MyObjectBuilder_GridRigidBodyComponentDefinition gridRBBuilder = (MyObjectBuilder_GridRigidBodyComponentDefinition)builder;

            this.AllowDynamic = gridRBBuilder.AllowDynamic;
        }
    }
}
