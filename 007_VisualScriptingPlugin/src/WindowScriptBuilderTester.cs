/*
 * Builds the active script once, when the window is constructed, and shows either the generated
 * code or the builder's error in a read-only text box.
 */
using System.Windows.Forms;
using Telerik.WinControls.UI;
using VisualScriptingPlugin.Nodes;
using VRage.Game.VisualScripting.ScriptBuilder;

namespace VisualScriptingPlugin
{
    /// <summary>
    /// Shows the code built from the active script's file, or the builder's error.
    /// </summary>
    public class WindowScriptBuilderTester : RadForm
    {
        public WindowScriptBuilderTester()
        {
            Text = "Builder Tester";
            // A null active script name is passed on as an empty string.
            var builder = new MyVisualScriptBuilder { ScriptFilePath = MyInteractionHandler.Instance.GetScriptFilePath(MyInteractionHandler.Instance.ActiveScriptName ?? string.Empty) };
            // The short-circuit order matters: with no file path nothing is loaded, and Build runs
            // only after a successful Load.
            bool built = builder.ScriptFilePath != null && builder.Load() && builder.Build();
            Controls.Add(new RadTextBox { Dock = DockStyle.Fill, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, Text = built ? builder.Syntax : builder.ErrorMessage });
        }
    }
}
