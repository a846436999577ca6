/*
 * Flight tuning values (maximum speed, acceleration, slowdown factor and rotation speed factor)
 * copied unchanged from the builder.
 */
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Components;

namespace VRage.Definitions.Components.Entity
{
    [MyDefinitionType(typeof(MyObjectBuilder_FlightComponentDefinition))]
    public class MyFlightComponentDefinition : MyEntityComponentDefinition
    {
        /// <summary>
        /// These initializers only apply to instances that were never initialized. Init overwrites
        /// all four fields with the builder's values and does no clamping.
        /// </summary>
        public float MaximumSpeed = 100f;
        public float Acceleration = 1f;
        public float SlowdownFactor;
        public float RotationSpeedFactor=0.05f;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            MyObjectBuilder_FlightComponentDefinition definition = (MyObjectBuilder_FlightComponentDefinition)builder;

            this.MaximumSpeed = definition.MaximumSpeed;
            this.Acceleration = definition.Acceleration;
            this.SlowdownFactor = definition.SlowdownFactor;
            this.RotationSpeedFactor = definition.RotationSpeedFactor;
        }
    }
}
