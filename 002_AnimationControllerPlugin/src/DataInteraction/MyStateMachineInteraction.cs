/*
 * Wraps one state machine object builder for editing, exposing its name to a property grid and
 * holding the graph control and the owning animation controller. Renaming also rewrites the
 * state-machine reference in every node of every state machine of the owning controller.
 * GenerateNodeName picks a fresh default state name.
 */
using System;
using System.Linq;
using Graph;
using VRage.Game.ObjectBuilders;
using VRageMath;
using VRage.Utils;
using System.Windows.Forms;
using System.Drawing.Design;
using System.ComponentModel;

namespace AnimationControllerPlugin.DataInteraction
{
    public class MyStateMachineInteraction
    {


        [Description("Name of state machine.")]
        public String Name
        {
            get
            {
                if (LinkToObjBuilder == null || LinkToObjBuilder.Name == null)
                    return "";
                return LinkToObjBuilder.Name;
            }
            set
            {
                // Whitespace-only names are rejected, as well as null and empty ones.
                if ( value == null || value.Trim().Length == 0 )
                {
                    throw new ArgumentException("Name cannot be empty.");
                }
               
                // update state machine name in all referring state machine nodes
                if (OwnerAC.LinkToObjBuilder.StateMachines != null)
                {
                    foreach (MyObjectBuilder_AnimationSM sm in OwnerAC.LinkToObjBuilder.StateMachines)
                    {
                        if (sm.Nodes != null)
                        {
                            foreach (MyObjectBuilder_AnimationSMNode node in sm.Nodes)
                            {
                                // Matching runs against the old name, so this loop must finish
                                // before the name is overwritten below; when there is no old name,
                                // nothing is rewritten.
                                if (node.StateMachineName == LinkToObjBuilder.Name && LinkToObjBuilder.Name != null)
                                    node.StateMachineName = value;
                            }
                        }
                    }
                }

                LinkToObjBuilder.Name = value;
            }
        }

        public readonly MyAnimationControllerInteraction OwnerAC;
        
        /// <summary>
        /// Not readonly, so it can be reassigned after construction.
        /// </summary>
        public Graph.GraphControl GuiGraphControl;

        public readonly MyObjectBuilder_AnimationSM LinkToObjBuilder;

        public MyStateMachineInteraction(MyAnimationControllerInteraction owner, MyObjectBuilder_AnimationSM linkToObjBuilder, GraphControl guiGraphControl)
        {
            LinkToObjBuilder = linkToObjBuilder;
            OwnerAC = owner;
            GuiGraphControl = guiGraphControl;
        }

        public void CommitVisualValues()
        {
            if ( LinkToObjBuilder != null )
            {
            }
        }

        public override string ToString()
        {
            return "<SM> " + this.Name;
        }

        /// <summary>
        /// Tries State1, State2 and so on, and returns the first name no node uses, so gaps are
        /// filled. With only State2 present the result is State1; with State1 and State2 it is
        /// State3. Null nodes and a null node array are ignored.
        /// </summary>
        public string GenerateNodeName()
        {
            String generatedName;
            int counter = 1;
            do
            {
                generatedName = "State" + counter;
                counter++;
            }
            while (LinkToObjBuilder.Nodes != null && LinkToObjBuilder.Nodes.Any(x => x != null && x.Name == generatedName));
            return generatedName;
        }
    }
}
