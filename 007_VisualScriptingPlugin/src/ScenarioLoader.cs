using System.Windows.Forms;
using Graph;
using ObjectBuilders;
using PluginBase;
using Sandbox.Definitions;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.Players;
using Sandbox.Game.SessionComponents;
using Sandbox.Game.SessionComponents.Clipboard;
using Sandbox.Game.World;
using Sandbox.Graphics;
using Telerik.WinControls.UI.Docking;
using VRage;
using VRage.Collections;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.ModAPI;
using VRage.Game.VisualScripting;
using VRage.Game.VisualScripting.Utils;
using VRage.ObjectBuilders;
using VRageEditor.Managers;
using VRageMath;
using VisualScriptingPlugin;
using VisualScriptingPlugin.Managers;
using VisualScriptingPlugin.Nodes.Events;
using VisualScriptingPlugin.Nodes.EventsHandlers.Data;
using VisualScriptingPlugin.Nodes.EventsHandlers.OperationHandlers;
using VisualScriptingPlugin.Nodes.Sequences;
using VisualScriptingPlugin.Utils;
using VisualScriptingPlugin.Windows;

namespace VisualScriptingPlugin
{
}
