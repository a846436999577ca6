using Graph.Items;
using ObjectBuilders;
using Sandbox.Definitions;
using Sandbox.Game.EntityComponents;
using Sandbox.Game.SessionComponents;
using Sandbox.Graphics;
using VRage;
using VRage.Collections;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Game.Definitions.Animation;
using VRage.Game.ModAPI;
using VRage.Game.VisualScripting;
using VRage.Game.VisualScripting.Utils;
using VRage.Input;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRageEditor;
using VRageEditor.ContentManager.ScriptHelpers;
using VRageEditor.Entities;
using VRageEditor.Managers;
using VRageMath;
using VisualScriptingPlugin.Utils;
using MyHudEntityParams = Sandbox.Game.EntityComponents.TextPanelHudEntityParams;

namespace VisualScriptingPlugin
{
}
