/*
 * Moves selected state machine nodes between machines through the system clipboard as XML text.
 * Copy builds a new state machine holding the selected nodes' builders and the transitions that
 * run between selected nodes, serialises it without compression and sets it as clipboard text.
 * Paste parses that text back and renames pasted nodes whose names the target already uses. It
 * then appends the pasted nodes and transitions to the target's arrays. Both directions convert
 * between text and bytes with Encoding.Default, so text copied here parses back the same way.
 */
using System.Collections.Generic;
using System.IO;
using System.Text;
using AnimationControllerPlugin.DataInteraction;
using VRage.Game.ObjectBuilders;
using VRage.ObjectBuilders;

namespace AnimationControllerPlugin.Utils
{
    class MyAnimationStateMachineClipboard
    {
        /// <summary>
        /// Does nothing for a null or empty selection. A transition is kept only when both its ends
        /// are selected, so the copied block has no links leading out. For example, selecting A and
        /// B with transitions A→B and B→C keeps only A→B. With no transition array, Transitions is
        /// left unset.
        /// </summary>
        public static void Copy(MyStateMachineInteraction stateMachineInteraction, MyStateNodeInteraction[] selectedSmNodes, MyStateTransitionInteraction[] allStateMachineTransitions)
		{
            if (selectedSmNodes == null || selectedSmNodes.Length == 0)
                return;

            // Turns the selection into a set, so each transition's two ends are looked up quickly.
            HashSet<MyStateNodeInteraction> selectedNodesHashSet = new HashSet<MyStateNodeInteraction>(selectedSmNodes);

            MyObjectBuilder_AnimationSM builder = new MyObjectBuilder_AnimationSM();

            builder.Name = stateMachineInteraction.Name;

            List<MyObjectBuilder_AnimationSMNode> nodes = new List<MyObjectBuilder_AnimationSMNode>();
            foreach (var node in selectedSmNodes)
            {
                nodes.Add(node.LinkToObjBuilder);
            }
            builder.Nodes = nodes.ToArray();

            if (allStateMachineTransitions != null)
            {
                List<MyObjectBuilder_AnimationSMTransition> transitions = new List<MyObjectBuilder_AnimationSMTransition>();
                foreach (var transition in allStateMachineTransitions)
                {
                    if (selectedNodesHashSet.Contains(transition.NodeInteractionFrom) && selectedNodesHashSet.Contains(transition.NodeInteractionTo))
                        transitions.Add(transition.LinkToObjBuilder);
                }
                builder.Transitions = transitions.ToArray();
            }

            string xmlString;
            using (MemoryStream stream = new MemoryStream())
            {
                MyObjectBuilderSerializer.SerializeXML(stream, builder, MyObjectBuilderSerializer.XmlCompression.None);

                // Decodes the serialised bytes with the same encoding that Paste uses to encode
                // the clipboard text.
                xmlString = Encoding.Default.GetString(stream.ToArray());
            }

            System.Windows.Forms.Clipboard.SetText(xmlString);
		}

		/// <summary>
		/// Leaves the target untouched when the clipboard text does not deserialise into a state
		/// machine or yields null.
		/// </summary>
		public static void Paste(MyObjectBuilder_AnimationSM targetStateMachine, MyObjectBuilder_AnimationControllerDefinition animationControllerDefinition)
		{
            //parse of text from clipboard
			string text = System.Windows.Forms.Clipboard.GetText();

            MyObjectBuilder_AnimationSM pasteStateMachine = null;
            byte[] bytes = Encoding.Default.GetBytes(text);
            using (MemoryStream stream = new MemoryStream(bytes))
            {
                if (!MyObjectBuilderSerializer.DeserializeXML(stream, out pasteStateMachine))
                {
                    return;
                }

                if (pasteStateMachine == null)
                    return;
            }

            //temporary AnimationController
            MyObjectBuilder_AnimationControllerDefinition tempAcDefinition = new MyObjectBuilder_AnimationControllerDefinition();
            tempAcDefinition.Id = animationControllerDefinition.Id;
            // The pasted machine alone: it carries the source machine's name, so a rename must not
            // reach the source or any other machine.
            tempAcDefinition.StateMachines = new MyObjectBuilder_AnimationSM[] { pasteStateMachine };

            // The interaction wraps pasteStateMachine itself. Renames made through its node
            // interactions therefore act on the machine that is merged below.
            MyStateMachineInteraction tempAcInteraction = new MyStateMachineInteraction(new MyAnimationControllerInteraction(tempAcDefinition), pasteStateMachine, null);


            //check name duplicates
            var dict = new Dictionary<string, MyStateNodeInteraction>();
            // allNamesOld holds names the target already uses, plus names chosen during renaming.
            // allNamesNew holds every name in either machine, so a generated name clashes with
            // neither.
            HashSet<string> allNamesOld = new HashSet<string>();
            HashSet<string> allNamesNew = new HashSet<string>();
            if (targetStateMachine.Nodes != null)
            {
                foreach (var node in targetStateMachine.Nodes)
                {
                    allNamesNew.Add(node.Name);
                    allNamesOld.Add(node.Name);
                }
            }
            if (pasteStateMachine.Nodes != null)
            {
                foreach (var node in pasteStateMachine.Nodes)
                {
                    allNamesNew.Add(node.Name);
                    // Nodes that name a state machine get the submachine interaction type; all
                    // other nodes get the plain node type.
                    if (node.StateMachineName != null)
                    {
                        MyStateNodeSubmachineInteraction subNode = new MyStateNodeSubmachineInteraction(tempAcInteraction, node);
                        // Dictionary.Add throws ArgumentException if the pasted machine holds two
                        // nodes with the same name, and the target is then left unchanged.
                        dict.Add(node.Name, subNode);
                    }
                    else
                    {
                        MyStateNodeInteraction subNode = new MyStateNodeInteraction(tempAcInteraction, node);
                        dict.Add(node.Name, subNode);
                    }
                }
            }
            foreach (var pair in dict)
            {
                // Only pasted nodes whose name the target already uses are renamed. The rename
                // appends _1, _2 and so on: pasting Idle into a machine with Idle and Idle_1 gives
                // Idle_2. The chosen name goes into both sets so no later pasted node can take it.
                if (allNamesOld.Contains(pair.Key))
                {
                    //rename
                    int index = 1;
                    string newName;
                    do
                    {
                        newName = pair.Key + "_" + index;
                        index++;
                    } while (allNamesNew.Contains(newName));
                    allNamesNew.Add(newName);
                    allNamesOld.Add(newName);

                    pair.Value.Name = newName;
                }
            }            

            //merge it all togheter
            //nodes
            List<MyObjectBuilder_AnimationSMNode> nodes = new List<MyObjectBuilder_AnimationSMNode>();
            // The target's nodes come first in their order, followed by the pasted nodes;
            // transitions are merged the same way.
            if (targetStateMachine.Nodes != null)
                nodes.AddRange(targetStateMachine.Nodes);
            if (tempAcInteraction.LinkToObjBuilder.Nodes != null)
            {
                foreach (var node in tempAcInteraction.LinkToObjBuilder.Nodes)
                {
                    nodes.Add(node);
                }
            } 

            //transitions
            List<MyObjectBuilder_AnimationSMTransition> transitions = new List<MyObjectBuilder_AnimationSMTransition>();
            if (targetStateMachine.Transitions != null)
                transitions.AddRange(targetStateMachine.Transitions);
            if (tempAcInteraction.LinkToObjBuilder.Transitions != null)
            {
                foreach (var transition in tempAcInteraction.LinkToObjBuilder.Transitions)
                {
                    transitions.Add(transition);
                }
            } 

            // After the merge the target's Nodes and Transitions are both arrays, empty if neither
            // side had any.
            targetStateMachine.Nodes = nodes.ToArray();
            targetStateMachine.Transitions = transitions.ToArray();
        }
	}
}
