/*
 * Names five kinds of file as an enum: Script, LevelScript, StateMachineScript, StateMachine and
 * Scenario. By default they take the values 0 to 4 in that order, so inserting a member in the
 * middle shifts the numbers of those after it.
 */
using System.Windows;
using Sandbox.Graphics;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Docking;
using VRage;
using VRage.Audio;
using VRage.Collections;
using VRage.FileSystem;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.Entity;
using VRage.Game.ModAPI;
using VRage.Game.VisualScripting;
using VRage.Input;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRageEditor;
using VRageEditor.Managers;
using VRageEditor.Managers.Logger;
using VRageMath;
using VisualScriptingPlugin;
using VisualScriptingPlugin.Utils;

namespace VisualScriptingPlugin
{
    public enum ScenarioFileType { Script, LevelScript, StateMachineScript, StateMachine, Scenario }
}
