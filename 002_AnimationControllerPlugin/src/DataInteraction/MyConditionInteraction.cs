/*
 * Wraps an animation state-machine condition builder for property-grid editing. The three
 * properties read and write the wrapped builder directly, so edits land in it at once. Their
 * attributes supply descriptions and a custom editor for both operands. The parameterless
 * constructor creates a new, empty builder.
 */
using Graph;
using System.ComponentModel;
using System.Drawing.Design;
using VRage.Game.ObjectBuilders;

namespace AnimationControllerPlugin.DataInteraction
{
    public class MyConditionInteraction
    {
        /// <summary>
        /// Readonly only fixes which builder is wrapped. Its fields still change through the
        /// properties.
        /// </summary>
        public readonly MyObjectBuilder_AnimationSMCondition ObjBuilderCondition;

        public MyConditionInteraction()
        {
            ObjBuilderCondition = new MyObjectBuilder_AnimationSMCondition();
        }

        public MyConditionInteraction(MyObjectBuilder_AnimationSMCondition objBuilderCondition)
        {
            ObjBuilderCondition = objBuilderCondition;
        }

        [Description("Left side of the condition.")]
        [Editor(typeof(UITypeEditorConditionOperatorEditing), typeof(UITypeEditor))]
        public string ValueLeft
        {
            get { return ObjBuilderCondition.ValueLeft; }
            set { ObjBuilderCondition.ValueLeft = value; }
        }

        [Description("Condition operation.")]
        public MyObjectBuilder_AnimationSMCondition.MyOperationType Operation
        {
            get { return ObjBuilderCondition.Operation; }
            set { ObjBuilderCondition.Operation = value; }
        }

        [Description("Right side of the condition.")]
        [Editor(typeof(UITypeEditorConditionOperatorEditing), typeof(UITypeEditor))]
        public string ValueRight
        {
            get { return ObjBuilderCondition.ValueRight; }
            set { ObjBuilderCondition.ValueRight = value; }
        }

        public override string ToString()
        {
            // Delegates to the builder, so lists and grids show the builder's own text for the
            // condition.
            return ObjBuilderCondition.ToString();
        }
    }
}
