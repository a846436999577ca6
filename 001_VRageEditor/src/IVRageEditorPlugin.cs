using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Reflection;
using Telerik.WinControls.UI;
using Telerik.WinControls.UI.Docking;

namespace VRageEditor
{
    /// <summary>
    /// The editor calls Init only after every plugin has loaded, so a plugin may look at the others
    /// through IVRageEditor.Plugins.
    /// </summary>
    public interface IVRageEditorPlugin : IDisposable
    {
        /// <summary>
        /// Called for every plugin after all have been loaded.
        /// </summary>
        bool Init(IVRageEditor editor);

        /// <summary>
        /// Called for every plugin to create their windows and settings.
        /// </summary>
        void CreateWindows(RadDock dock, RadRibbonBar ribbon, out List<DockWindow> outWindows, out List<RibbonTab> outRibbonTabs);

        /// <summary>
        /// Called before editor exits.
        /// </summary>
        bool Closing();

        /// <summary>
        /// Called every frame after everything else.
        /// </summary>
        void Update();

        void AcquireControl();

        void ReleaseControl();

        void ShowWindow(DockWindow window);

        void HideWindow(DockWindow window);

        object Settings { get; }

        Assembly OnAssemblyResolve(object sender, ResolveEventArgs args);

        string EditorCaptionPostfix { get; }
    }

    public interface IVRageEditorPluginDescriptor
    {
        string Author { get; }

        string Name { get; }

        string Description { get; }

        string Copyright { get; }

        /// <summary>
        /// A single integer, not a dotted version string.
        /// </summary>
        int Version { get; }

        Image GetIcon(string pluginPath, int size);

        /// <summary>
        /// Names of plugins that must be present for this one to work.
        /// </summary>
        string[] RequiredPlugins { get; }

    }

    public interface IVRageEditorPluginSettings
    {

        void PropertyValueChanged(object sender, PropertyGridItemValueChangedEventArgs e);
    }
}
