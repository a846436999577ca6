/*
 * Defines an input control in XML by its category and two shortcuts, primary and secondary. Each
 * shortcut stores one optional binding for each device kind, plus Control, Shift and Alt
 * modifiers. Keyboard key, mouse button, mouse axis, gamepad button and joystick axis are the
 * device kinds. Each shortcut converts implicitly to and from the runtime MyShortcut. Converting
 * to MyShortcut applies every binding that is not None. Converting back fills only the binding
 * that matches the shortcut's input source.
 */
using ProtoBuf;
using System;
using System.ComponentModel;
using System.Xml.Serialization;
using VRage.Game.ObjectBuilders.Definitions;
using VRage.Input;
using VRage.Input.Devices.Joystick;
using VRage.Input.Devices.Keyboard;
using VRage.Input.Devices.Mouse;
using VRage.Input.Input;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.Definitions.Input
{
    /// <summary>
    /// This is definition for control. Definition for category is MyObjectBuilder_ControlCategoryDefinition
    /// </summary>
    [MyObjectBuilderDefinition]
    [XmlSerializerAssembly("VRage.Game.XmlSerializers")]
    public class MyObjectBuilder_ControlDefinition : MyObjectBuilder_VisualDefinitionBase
    {
        [XmlElement]
        public string Category;

        [Serializable]
        public struct ShortcutDefinition
        {
            [XmlAttribute]
            public MyKeys Key;
            [XmlAttribute]
            public MyMouseButtons MouseButton;
            [XmlAttribute]
            public MyMouseAxes MouseAxis;
            [XmlAttribute]
            public MyJoystickButtons GamepadButton;
            [XmlAttribute]
            public MyJoystickAxes JoystickAxis;
            /// <summary>
            /// With DefaultValue(false), the XML serializer leaves these modifier attributes out
            /// when they are false.
            /// </summary>
            [XmlAttribute]
            [DefaultValue(false)]
            public bool Control;
            [XmlAttribute]
            [DefaultValue(false)]
            public bool Shift;
            [XmlAttribute]
            [DefaultValue(false)]
            public bool Alt;

            public static implicit operator MyShortcut(ShortcutDefinition self)
            {
                // The modifiers are copied first. The device bindings are then added to the new
                // shortcut's Input.
                var result = new MyShortcut
                {
                    Control = self.Control,
                    Shift = self.Shift,
                    Alt = self.Alt
                };

                // The bindings are applied in a fixed order: key, mouse button, mouse axis,
                // gamepad button, joystick axis. If more than one is set, each later Set call runs
                // on the same Input after the earlier ones. If all five are None, the Input stays
                // as constructed and only the modifiers carry over.
                if (self.Key != MyKeys.None) result.Input.SetKeys(self.Key);
                if (self.MouseButton != MyMouseButtons.None) result.Input.SetMouseButtons(self.MouseButton);
                if (self.MouseAxis != MyMouseAxes.None) result.Input.SetMouseAxes(self.MouseAxis);
                if (self.GamepadButton != MyJoystickButtons.None) result.Input.SetJoystickButtons(self.GamepadButton);
                if (self.JoystickAxis != MyJoystickAxes.None) result.Input.SetJoystickAxes(self.JoystickAxis);

                return result;
            }

            public static implicit operator ShortcutDefinition(MyShortcut shortcut)
            {
                var result = new ShortcutDefinition
                {
                    Control = shortcut.Control,
                    Shift = shortcut.Shift,
                    Alt = shortcut.Alt
                };

                // Only the field that matches Input.Source receives KeyCode, cast to that device's
                // enum. For example, a mouse button source with KeyCode 1 sets MouseButton to
                // (MyMouseButtons)1 and leaves the other four fields at their default values. A
                // source not listed here fills no binding. So a round trip through MyShortcut
                // keeps at most one binding, plus the modifiers.
                switch (shortcut.Input.Source)
                {
                    case MyInputSource.KeyboardSource:
                        result.Key = (MyKeys)shortcut.Input.KeyCode;
                        break;
                    case MyInputSource.MouseButtonSource:
                        result.MouseButton = (MyMouseButtons)shortcut.Input.KeyCode;
                        break;
                    case MyInputSource.MouseAxisSource:
                        result.MouseAxis = (MyMouseAxes)shortcut.Input.KeyCode;
                        break;
                    case MyInputSource.GamepadButtonSource:
                        result.GamepadButton = (MyJoystickButtons)shortcut.Input.KeyCode;
                        break;
                    case MyInputSource.GamepadAxisSource:
                        result.JoystickAxis = (MyJoystickAxes)shortcut.Input.KeyCode;
                        break;
                }

                return result;
            }
        }

        /// <summary>
        /// Primary and Secondary are structs, so a missing element leaves every binding at its
        /// default and every modifier false.
        /// </summary>
        [XmlElement]
        public ShortcutDefinition Primary;
        [XmlElement]
        public ShortcutDefinition Secondary;
    }
}
