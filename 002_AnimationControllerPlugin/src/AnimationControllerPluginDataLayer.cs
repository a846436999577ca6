/*
 * Holds the animation controller definition being edited and moves it to and from XML definition
 * files through the VRage object builder serializer. New creates an empty controller. LoadFromFile
 * replaces it with the single controller found in a file. SaveToFile writes it back inside a
 * definitions container. Each method reports failure by returning false and putting the reason in
 * LastError instead of throwing.
 */
using System;
using VRage.Game.ObjectBuilders;
using VRage.Game;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;

namespace AnimationControllerPlugin
{
    public class AnimationControllerPluginDataLayer
    {
        public MyObjectBuilder_AnimationControllerDefinition Controller;
        public string LastError;

        /// <summary>
        /// Replaces any current controller with a blank one whose id uses the component object
        /// builder type and the subtype "Unknown"; this method always succeeds.
        /// </summary>
        public bool New()
        {
            Controller = new MyObjectBuilder_AnimationControllerDefinition();
            Controller.Id = new SerializableDefinitionId(typeof(MyObjectBuilder_AnimationControllerComponent), "Unknown");
            LastError = null;
            return true;
        }

        /// <summary>
        /// Any exception is caught here, whether it comes from reading the XML or from the checks
        /// below, and Controller then keeps its previous value. Definitions of other types in the
        /// file are skipped, but a second controller definition causes a failure.
        /// </summary>
        public bool LoadFromFile(string filename)
        {
            try
            {
                // Collected in a local so the duplicate check below only counts definitions from this
                // file.
                MyObjectBuilder_AnimationControllerDefinition found = null;
                MyObjectBuilder_Definitions definitions;
                MyObjectBuilderSerializer.DeserializeXML(filename, out definitions);
                foreach (var batedef in definitions.Definitions)
                {
                    var def = batedef as MyObjectBuilder_AnimationControllerDefinition;
                    if (def != null)
                    {
                        if (found != null)
                            throw new Exception("Animation controller currently does not support more than one controller in file.");
                        found = def;
                    }
                }
                if (found == null)
                    throw new Exception("File does not contain any animation controller definitions.");
                Controller = found;
            }
            catch (Exception e)
            {
                LastError = e.Message;
                return false;
            }
            return true;
        }

        public bool SaveToFile(string filename)
        {
            // Write to XML
            if (Controller == null)
            {
                LastError = "Editor of animation controller contains no data.";
                return false;
            }

            // The output holds just this one definition, so other definitions that LoadFromFile
            // skipped are not written back.
            var definitions = new MyObjectBuilder_Definitions
            {
                Definitions = { Controller }
            };
            try
            {
                MyObjectBuilderSerializer.SerializeXML(filename, false, definitions);
            }
            catch (Exception e)
            {
                LastError = e.Message;
                return false;
            }
            return true;
        }
    }
}
