/*
 * Wraps a transition's condition-conjunction array together with its transition, so the property
 * grid can hand both to a custom editor and show a short or long text form.
 */
using Graph;
using System;
using System.Linq;
using System.Text;
using VRage.Game.ObjectBuilders;
using VRageMath;
using VRageRender.Animations;
using VRage.Utils;
using AnimationControllerPlugin.DataInteraction;
using System.Drawing.Design;
using System.ComponentModel.Design;
using System.Windows.Forms.Design;
using System.Windows.Forms;

namespace AnimationControllerPlugin.DataInteraction
{
    public struct MyConditionsEditing
    {
        public MyObjectBuilder_AnimationSMConditionsConjunction[] Conditions;

        public MyStateTransitionInteraction Transition;

        
        public override string ToString()
        {
            // The grid shows only a placeholder here; the full text comes from ToLongString.
            if (this.Conditions == null || this.Conditions.Length == 0)
                return "<No conditions>";
            return "<Condition list>";
        }

        /// <summary>
        /// Joins the conjunctions with a newline and "or": for two conjunctions A and B the result
        /// is "A\n or B". Returns null rather than empty text when there are none.
        /// </summary>
        public String ToLongString()
        {
            if (this.Conditions == null || this.Conditions.Length == 0)
                return null;
            StringBuilder sb = new StringBuilder(1024);
            bool isFirst = true;
            foreach (MyObjectBuilder_AnimationSMConditionsConjunction cajunction in this.Conditions)
            {
                if (!isFirst)
                    sb.Append("\n or ");
                sb.Append(cajunction.ToString());
                isFirst = false;
            }
            return sb.ToString();
        }
    }
}
