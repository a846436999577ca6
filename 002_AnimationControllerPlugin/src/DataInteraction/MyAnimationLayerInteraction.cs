/*
 * Exposes one layer of an animation controller to a property grid, and each setter writes straight
 * into the layer's builder. The name and initial node map "" to a stored null and read a stored
 * null back as "". The state machine property is a small struct that carries its owning layer.
 * Through that layer, the nested type converter reaches the controller and offers its state
 * machines as a closed drop-down. The bone mask is stored as one space-separated string and shown
 * as an array of names with a custom editor.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using VRage.Game.ObjectBuilders;
using System.Drawing.Design;
using AnimationControllerPlugin.Utils;

namespace AnimationControllerPlugin.DataInteraction
{
	public class MyAnimationLayerInteraction
    {
        /// <summary>
        /// The controller that holds this layer; the state machine drop-down reads the controller's
        /// state machine list through it. Only the three-argument constructor sets it.
        /// </summary>
        public readonly MyAnimationControllerInteraction OwnerAC;
        public readonly MyObjectBuilder_AnimationLayer LinkToObjBuilder;
        public int LayerIndex; // initial layer set to -1

        /// <summary>
        /// An empty name is stored as null and a null name reads back as "", so the grid never
        /// receives null.
        /// </summary>
        [Description("Name of animation layer.")]
        public string Name { get { return LinkToObjBuilder.Name ?? ""; } set { LinkToObjBuilder.Name = value != "" ? value : null; } }
        /// <summary>
        /// Each read builds a fresh struct whose OwnerLayer is this layer, which is what lets the
        /// converter find the controller. A write rejects a blank SMName with ArgumentException and
        /// stores only the name. The value's OwnerLayer is not used, and values made by ConvertFrom
        /// have it null.
        /// </summary>
        [Description("Name of used state machine.")]        
        [TypeConverter(typeof(MyStateMachineFieldTypeConverter))]
        public MyStateMachineField StateMachine { get { return new MyStateMachineField{ SMName = (LinkToObjBuilder.StateMachine ?? ""), OwnerLayer = this }; } set {
                if (value.SMName == null || value.SMName.Trim().Length == 0)
                {
                    throw new System.ArgumentException("Name cannot be empty.");
                }

                if (LinkToObjBuilder != null)
                {
                    LinkToObjBuilder.StateMachine = value.SMName;
                }
            }
        }

        /// <summary>
        /// Reads the enum's default value when no builder is linked; writes without a builder are
        /// ignored.
        /// </summary>
        [Description("Layer blending mode.")]        
        [DisplayName("Blending mode")]
        public MyObjectBuilder_AnimationLayer.MyLayerMode Mode { get { return LinkToObjBuilder == null ? default(MyObjectBuilder_AnimationLayer.MyLayerMode) : LinkToObjBuilder.Mode; } set { if (LinkToObjBuilder != null) LinkToObjBuilder.Mode = value; } }

        /// <summary>
        /// Reads "" when there is no builder or no initial node. Writing "" stores null.
        /// </summary>
        [DisplayName("Initial node")]
        [Description("Name of initial state (SM node).")]
        public string InitialNode { get { return (LinkToObjBuilder == null || LinkToObjBuilder.InitialSMNode == null) ? "" : LinkToObjBuilder.InitialSMNode; } set { if (LinkToObjBuilder != null) LinkToObjBuilder.InitialSMNode = value != "" ? value : null; } }
        
        /// <summary>
        /// Reading splits on spaces and drops empty entries, so "Head  Neck" becomes ["Head",
        /// "Neck"]. Writing joins with single spaces, so repeated spaces do not survive a round
        /// trip. Null Bones map to a null string and back. An empty array is written as "" and read
        /// back as an empty array.
        /// </summary>
        [DisplayName("Bone mask")]
        [Description("Bone mask.")]        
        [Editor(typeof(UITypeEditorBoneMask), typeof(UITypeEditor))]
        public MyBoneMaskNames BoneMask { 
            get {
                if (LinkToObjBuilder.BoneMask == null)
                    return new MyBoneMaskNames() { Bones = null };

                return new MyBoneMaskNames() { Bones = LinkToObjBuilder.BoneMask.Split(new char[] { ' ' }, System.StringSplitOptions.RemoveEmptyEntries) };
            }
            set {
                if (value.Bones == null)
                    LinkToObjBuilder.BoneMask = null;
                else
                    LinkToObjBuilder.BoneMask = string.Join(" ", value.Bones);
            }                
        }

        /// <summary>
        /// The value the state machine property shows: the machine's name and the layer it was read
        /// from.
        /// </summary>
        public struct MyStateMachineField
        {
            public string SMName;
            public MyAnimationLayerInteraction OwnerLayer;

            /// <summary>
            /// Returns the name, so the grid and the drop-down show plain state machine names.
            /// </summary>
            public override string ToString()
            {
                return SMName;
            }
        }

        /// <summary>
        /// Turns the state machine property into a closed list of the controller's state machines.
        /// Typed text is converted into a field by name.
        /// </summary>
        public class MyStateMachineFieldTypeConverter : TypeConverter
        {
            public override bool GetStandardValuesSupported(ITypeDescriptorContext context)
            {
                return true;
            }

            /// <summary>
            /// Exclusive standard values make the grid offer only the listed names and no free
            /// text.
            /// </summary>
            public override bool GetStandardValuesExclusive(ITypeDescriptorContext context)
            {
                return true;
            }

            /// <summary>
            /// Reads the property's current value to get the owning layer, then builds one entry
            /// per state machine of that layer's controller. It returns null when there is no
            /// property descriptor or when the value is not a MyStateMachineField. A controller
            /// with no state machine list gives an empty collection.
            /// </summary>
            public override StandardValuesCollection GetStandardValues(ITypeDescriptorContext context)
            {
                if (context.PropertyDescriptor == null)
                {
                    return null;
                }

                var rawValue = context.PropertyDescriptor.GetValue(context.Instance);
                if (rawValue is MyStateMachineField)
                {
                    var mvValue = (MyStateMachineField)rawValue;

                    List<MyStateMachineField> list = new List<MyStateMachineField>();

                    if (mvValue.OwnerLayer.OwnerAC.LinkToObjBuilder.StateMachines != null)
                    {
                        foreach (var item in mvValue.OwnerLayer.OwnerAC.LinkToObjBuilder.StateMachines)
                        {
                            var newItem = new MyStateMachineField()
                            {
                                SMName = item.Name,
                                OwnerLayer = mvValue.OwnerLayer
                            };

                            list.Add(newItem);
                        }
                    }

                    return new StandardValuesCollection(list);
                }

                return null;
            }

            public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
            {
                // We can convert from string.
                if (sourceType == typeof(string))
                {
                    return true;
                }

                // Let the base converter handle other types.
                return base.CanConvertFrom(context, sourceType);
            }

            /// <summary>
            /// A string becomes a field with that name and no owning layer. This is enough because
            /// the property setter uses only SMName.
            /// </summary>
            public override object ConvertFrom(ITypeDescriptorContext context, System.Globalization.CultureInfo culture, object value)
            {
                if (value is string)
                {
                    var newItem = new MyStateMachineField()
                            {
                                SMName = (string)value,
                                OwnerLayer = null
                            };

                    return newItem;
                }

                // Let base type try and handle any other types
                return base.ConvertFrom(context, culture, value);
            }
        }

        /// <summary>
        /// Leaves OwnerAC and LinkToObjBuilder null, so Mode and InitialNode fall back to their
        /// defaults.
        /// </summary>
        public MyAnimationLayerInteraction()
		{
            LayerIndex = -1;
		}

        public MyAnimationLayerInteraction(MyAnimationControllerInteraction owner, MyObjectBuilder_AnimationLayer linkToObjBuilder, int layerIndex)
        {
            OwnerAC = owner;
            LinkToObjBuilder = linkToObjBuilder;
            LayerIndex = layerIndex;
		}

		public void CommitVisualValues()
		{
		}

		public override string ToString()
        {
            return "<Layer> " + Name;
        }
    }

    /// <summary>
    /// ToString reports the bone count: one bone gives "&lt;Affects 1 bone&gt;", three give
    /// "&lt;Affects 3 bones&gt;", and null Bones give "&lt;No mask&gt;".
    /// </summary>
    public struct MyBoneMaskNames
    {
        public string[] Bones;

        public override string ToString()
        {
            if (Bones != null)
                return "<Affects " + Bones.Length + (Bones.Length == 1 ? " bone>" : " bones>");
            return "<No mask>";
        }
    }
}
