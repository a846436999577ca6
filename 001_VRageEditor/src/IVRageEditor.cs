/*
 * Defines the contract a host editor offers its plugins: user, profile, bin and plugin folder
 * paths, launch arguments, a log manager, the loaded plugin list, the main form, a tick event,
 * keyboard events, and a shared game debug client.
 */
using System;
using System.Windows.Forms;
using VRage.Game.Common;

namespace VRageEditor
{
    public interface IVRageEditor
    {
        string UserPath { get; }
        string ProfilePath { get; }
        string BinPath { get; }
        string PluginsPath { get; }

        string[] Args { get; }

        VRageEditor.Managers.Logger.ILogManager LogManager { get; }

        PluginInfoDescriptor[] Plugins { get; }

        Form GetMainForm();

        event Action Tick;

        bool PreventRepeatedKeyStrokes { get; set; }

        event KeyEventHandler KeyDown;
        event KeyPressEventHandler KeyPress;
        event KeyEventHandler KeyUp;

        /// <summary>
        /// Reference to the GameDebugClient in case multiple plugins need to use it.
        /// </summary>
        MyExtDebugClient GameDebugClient { get; }
    }
}
