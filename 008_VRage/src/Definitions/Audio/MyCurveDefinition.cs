/*
 * Builds a VRageMath Curve from the builder's points, adding one key per point with its time and
 * value.
 */
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders.Definitions;
using VRageMath;

namespace VRage.Definitions.Audio
{
    /// <summary>
    /// Contains definition for curves.
    /// </summary>
    [MyDefinitionType(typeof(MyObjectBuilder_CurveDefinition), null)]
    public class MyCurveDefinition : MyDefinitionBase
    {
        /// <summary>
        /// Curve stored by this definition
        /// </summary>
        public Curve Curve;

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var curve = builder as MyObjectBuilder_CurveDefinition;
            Curve = new Curve();
            foreach (var p in curve.Points)
            {
                // Keys are added in the builder's order; an empty point list gives a curve with no
                // keys.
                Curve.Keys.Add(new CurveKey(p.Time, p.Value));
            }
        }
    }
}
