/*
 * Presents one state-machine transition in a property grid and in the graph control, forwarding
 * each property to the transition object builder. The constructor reuses an existing GUI
 * connection between the two state nodes or creates one. The connection's label is rebuilt from
 * priority, name and time whenever those change. Conditions are edited through a
 * MyConditionsEditing wrapper and a custom modal editor.
 */
using System;
using System.Linq;
using System.Text;
using Graph;
using VRage.Game.ObjectBuilders;
using VRageMath;
using VRage.Utils;
using VRageRender.Animations;
using System.ComponentModel;
using System.Drawing.Design;

namespace AnimationControllerPlugin.DataInteraction
{
    public class MyStateTransitionInteraction
    {
        public readonly MyStateMachineInteraction OwnerSM;
        
        /// <summary>
        /// Connection drawn in the graph control; its Name holds the text built by
        /// RecreateTransitionLabel.
        /// </summary>
        public Graph.NodeConnection TransitionInGui;

        public MyObjectBuilder_AnimationSMTransition LinkToObjBuilder;
        
        public MyStateNodeInteraction NodeInteractionFrom;
        public MyStateNodeInteraction NodeInteractionTo;

        [Description("Named transitions can be triggered manually as actions.")]
        [Category("Basic")]
        
        public String Name
        {
            // A missing builder or name reads as empty text, so the label code can test
            // Name.Length directly.
            get
            {
                if (LinkToObjBuilder == null || LinkToObjBuilder.Name == null)
                    return "";
                return LinkToObjBuilder.Name;
            }
            set
            {
                if (LinkToObjBuilder != null)
                    LinkToObjBuilder.Name = value;
                // The Name, Time and Priority setters rebuild the label; Sync and Curve do not
                // affect it.
                RecreateTransitionLabel();
            }
        }

        [Description("Transition time in seconds.")]
        [Category("Basic")]
        public double Time
        {
            get
            {
                if (LinkToObjBuilder == null)
                    return 0;
                return LinkToObjBuilder.TimeInSec;
            }
            set
            {
                if (LinkToObjBuilder != null)
                    LinkToObjBuilder.TimeInSec = value;
                RecreateTransitionLabel();
            }
        }
        
        [Description("Synchronization settings.")]
        [Category("Basic")]
        public MyAnimationTransitionSyncType Sync
        {
            get
            {
                if (LinkToObjBuilder == null)
                    return default(MyAnimationTransitionSyncType);
                return LinkToObjBuilder.Sync;
            }
            set
            {
                if (LinkToObjBuilder != null)
                    LinkToObjBuilder.Sync = value;
            }
        }

        [Description("Curve type.")]
        [Category("Basic")]
        public MyAnimationTransitionCurve Curve
        {
            get
            {
                if (LinkToObjBuilder == null)
                    return default(MyAnimationTransitionCurve);
                return LinkToObjBuilder.Curve;
            }
            set
            {
                if (LinkToObjBuilder != null)
                    LinkToObjBuilder.Curve = value;
            }
        }

        [Description("Priority: order of evaluation, lower is checked sooner.")]
        [Category("Basic")]
        public int? Priority
        {
            get
            {
                return LinkToObjBuilder.Priority;
            }
            set
            {
                LinkToObjBuilder.Priority = value;
                RecreateTransitionLabel();
            }
        }

        [Description("Edit transition condition arrays.")]
        [Category("Conditions")]
        [Editor(typeof(UITypeEditorConditionsEditing), typeof(UITypeEditor))]
        public MyConditionsEditing Conditions
        {
            get
            {
                // Returns a fresh wrapper each time that holds the builder's own array reference,
                // so editing elements in place changes the transition directly.
                return new MyConditionsEditing() { 
                    Conditions = this.LinkToObjBuilder.Conditions, 
                    Transition = this, 
                }; 
                
            }
            set
            {
                // An empty array is stored as null, matching how ToString and ToLongString treat
                // both the same.
                if (value.Conditions != null && value.Conditions.Length > 0)
                    LinkToObjBuilder.Conditions = value.Conditions;
                else
                    LinkToObjBuilder.Conditions = null;
            }
        }


        public MyStateTransitionInteraction(MyStateMachineInteraction ownerStateMachine, MyObjectBuilder_AnimationSMTransition linkToObjBuilder, MyStateNodeInteraction encapsulatingNodeFrom, MyStateNodeInteraction encapsulatingNodeTo)
        {
            OwnerSM = ownerStateMachine;
            LinkToObjBuilder = linkToObjBuilder;
            NodeInteractionFrom = encapsulatingNodeFrom;
            NodeInteractionTo = encapsulatingNodeTo;

            GraphControl graphControl = OwnerSM.GuiGraphControl;
            this.TransitionInGui = null;
            // Looks for an existing connection from the source node to the target node; if several
            // match, the last one found is used.
            foreach (NodeConnection conn in encapsulatingNodeFrom.NodeInGui.Connections )
            {
                if (conn.To.Node == encapsulatingNodeTo.NodeInGui)
                {
                    this.TransitionInGui = conn;
                }
            }
            if (this.TransitionInGui == null)
            {
                // Otherwise, a new connection joins the first item of the source node to the first
                // item of the target node.
                this.TransitionInGui = graphControl.Connect(encapsulatingNodeFrom.NodeInGui.Items.First(), encapsulatingNodeTo.NodeInGui.Items.First());
            }
            RecreateTransitionLabel();
        }

        public void CommitVisualValues()
        {
            if (LinkToObjBuilder != null )
            {
                // nothing changed visually
            }
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(256);
            sb.Append("<Transition> ");
            // Shows "??" for an end whose state node interaction is missing; otherwise it shows
            // the name stored in the builder.
            sb.Append( NodeInteractionFrom != null ? LinkToObjBuilder.From : "??" );
            sb.Append(" -> ");
            sb.Append( NodeInteractionTo != null ? LinkToObjBuilder.To : "??" );
            return sb.ToString();
        }

        /// <summary>
        /// Builds the label from up to three lines. Example: priority 2, name Run and time 0.5 give
        /// "priority 2\nRun\n0.5s"; with no name the result is "priority 2\n0.5s"; with no priority
        /// and time 0 it is just "Run".
        /// </summary>
        public void RecreateTransitionLabel()
        {
            if (this.TransitionInGui == null)
                return;
            if ( Priority != null )
            {
                TransitionInGui.Name = "priority " + Priority.Value + "\n" + (Name.Length > 0 ? Name : "");
            }
            else
                TransitionInGui.Name = (Name.Length > 0 ? Name : "");
            if (Time > 0)
            {
                // The separator before the time is added only after a name, since the priority
                // line already ends with a newline.
                if (Name.Length > 0)
                {
                    TransitionInGui.Name += "\n";
                }
                TransitionInGui.Name += Time + "s";
            }
            
        }

    }
}
