/*
 * Wraps an animation controller definition builder for editing: it reads and writes the builder's
 * display name and produces names for new state machines and layers. Names are generated by
 * counting up from 1 until no existing entry of that kind uses the candidate.
 */
using System.Linq;
using System.Text;
using VRage.Game.ObjectBuilders;

namespace AnimationControllerPlugin.DataInteraction
{
    public class MyAnimationControllerInteraction
    {
        public MyObjectBuilder_AnimationControllerDefinition LinkToObjBuilder;

        /// <summary>
        /// Reading gives "" when no builder is linked. Writing rejects null, empty or
        /// whitespace-only names with ArgumentException before the builder is checked, so a blank
        /// value fails even with nothing linked. A valid value is dropped when no builder is
        /// linked.
        /// </summary>
        public string DisplayName
        {
            get
            {
                return LinkToObjBuilder == null ? "" : LinkToObjBuilder.DisplayName;
            }
            set
            {                
                if (value == null || value.Trim().Length == 0)
                {
                    throw new System.ArgumentException("Name cannot be empty.");
                }

                if (LinkToObjBuilder != null)
                {
                    LinkToObjBuilder.DisplayName = value;
                }
            }
        }

        public MyAnimationControllerInteraction(MyObjectBuilder_AnimationControllerDefinition objBuilder)
        {
            this.LinkToObjBuilder = objBuilder;
        }

        public void CommitVisualValues()
        {
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(256);

            sb.Append("<Animation Controller> ");
            sb.Append(DisplayName);

            return sb.ToString();
        }

        /// <summary>
        /// Tries StateMachine1, StateMachine2 and so on, and returns the first name no state
        /// machine has. For example, with StateMachine1 and StateMachine3 present it returns
        /// StateMachine2. Null entries are skipped, and with no list at all StateMachine1 is
        /// returned.
        /// </summary>
        public string GenerateStateMachineName()
        {
            string generatedName;
            int index = 1;

            do
            {
                generatedName = "StateMachine" + index;
                index++;
            } while (LinkToObjBuilder.StateMachines != null && LinkToObjBuilder.StateMachines.Any(x => x != null && x.Name == generatedName));

            return generatedName;
        }

        /// <summary>
        /// Runs the same search as for state machines, over layer names with the Layer prefix, so
        /// with Layer1 and Layer2 taken it returns Layer3.
        /// </summary>
        public string GenerateLayerName()
        {
            string generatedName;
            int index = 1;

            do
            {
                generatedName = "Layer" + index;
                index++;
            } while (LinkToObjBuilder.Layers != null && LinkToObjBuilder.Layers.Any(x => x != null && x.Name == generatedName));

            return generatedName;
        }
    }
}
