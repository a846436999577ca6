/*
 * Single entry point that creates the focus manager, shortcut storage and input processor. It
 * connects the processor to the other two and runs the processor and focus manager each frame.
 */
using System.Collections.Generic;
using VRage.Game;
using VRage.Game.Input;
using VRage.Library.Utils;
using VRage.ObjectBuilders;
using VRageMath;

namespace VRage.Input
{
    public class MyGameInput
    {
        public MyFocusManager FocusManager { get; private set; }
        public MyInputProcessor Processor { get; private set; }
        public MyShortcutStorage Shortcuts { get; private set; }

        public static MyGameInput Static { get; private set; }

        private bool m_isDedicated;

        public static void Init(bool isDedicated)
        {
            Static = new MyGameInput();
            Static.m_isDedicated = isDedicated;
            // Init must run before LoadData, because LoadData reads Static.
            LoadData(null);
        }

        public static void LoadData(HashSet<string> modContexts)
        {
            // Dedicated instances skip shortcut loading entirely.
            if(Static.m_isDedicated)
                return;

            // Default controls load first, then Load runs with the mod contexts, and finally the
            // processor rebuilds its map from inputs to shortcuts.
            Static.Shortcuts.LoadDefaultControls();
            Static.Shortcuts.Load(modContexts);
            Static.Processor.ReloadValidShortcuts();
        }

        private MyGameInput()
        {
            FocusManager = new MyFocusManager();
            Shortcuts = new MyShortcutStorage();
            Processor = new MyInputProcessor(Shortcuts, FocusManager);
        }

        public void Update(MyTimeSpan gameTime)
        {
            // The processor runs first so the actions it queues are delivered by the focus manager
            // in the same frame.
            Processor.Update();
            FocusManager.Update();
        }
    }
}
