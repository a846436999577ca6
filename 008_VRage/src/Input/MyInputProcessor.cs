/*
 * Turns raw input into triggered actions each frame. ReloadValidShortcuts groups the valid
 * shortcuts by input value and reruns whenever the storage raises ShortcutsChanged. Update polls
 * each grouped input and picks at most one shortcut for it by modifier count. It then queues that
 * shortcut's actions, with their state and analog value, to the focus manager, and records a
 * per-action state that the IsAction queries read until the next Update.
 */
using System.Collections.Generic;
using VRage.Collections;
using VRage.Game.Input;
using VRage.Game.ObjectBuilders.Gui;
using VRage.Input.Input;
using VRage.Library.Utils;
using VRage.Utils;
using VRageMath;

namespace VRage.Input
{
    public class MyInputProcessor
    {
        private readonly MyShortcutStorage m_shortcuts;
        private readonly MyFocusManager m_focusManager;
        /// <summary>
        /// Maps each input value to the valid shortcuts bound to it. Only these inputs are polled.
        /// </summary>
        private Dictionary<MyInputValue, HashSet<MyShortcut>> m_validInputs = new Dictionary<MyInputValue, HashSet<MyShortcut>>();
        private Dictionary<MyShortcut, MyInputStateFlags> m_triggeredShortcuts = new Dictionary<MyShortcut, MyInputStateFlags>(MyShortcut.Comparer);
        private Dictionary<MyStringHash, MyInputStateFlags> m_triggeredActions =
            new Dictionary<MyStringHash, MyInputStateFlags>(MyStringHash.Comparer);

        public MyInputProcessor(MyShortcutStorage shortcuts, MyFocusManager focusManager)
        {
            m_shortcuts = shortcuts;
            m_focusManager = focusManager;
            // Close removes this subscription.
            m_shortcuts.ShortcutsChanged += OnShortcutsChanged;
        }

        public void Close()
        {
            m_shortcuts.ShortcutsChanged -= OnShortcutsChanged;
        }

        public void ReloadValidShortcuts()
        {
            m_validInputs.Clear();
            foreach (var shortcut in m_shortcuts.GetAllShortcuts())
            {
                if (!shortcut.IsValid())
                    continue;
                if (!m_validInputs.TryGetValue(shortcut.Input, out var shortcuts))
                    shortcuts = m_validInputs[shortcut.Input] = new HashSet<MyShortcut>(MyShortcut.Comparer);
                shortcuts.Add(shortcut);
            }
        }

        public void Update()
        {
            m_triggeredShortcuts.Clear();
            m_triggeredActions.Clear();
            foreach (var kv in m_validInputs)
            {
                var input = kv.Key;
                var state = MyInputStateFlags.None;
                // A new press also carries IsPressed, so IsActionDown is already true on the first
                // frame.
                if (MyInput.Static.IsInputPressed(input))
                    state = MyInputStateFlags.Pressed | MyInputStateFlags.IsPressed;
                else if (MyInput.Static.IsInputDown(input))
                    state = MyInputStateFlags.IsPressed;
                else if (MyInput.Static.IsInputReleased(input)) // Released will mean they aren't pressed anymore, so we don't need to bother with the extra flag.
                    state = MyInputStateFlags.Released;
                // None means the input is idle this frame.
                if (state == MyInputStateFlags.None || state == MyInputStateFlags.IsNewPressed)
                    continue;
                // The satisfied shortcut with the most modifiers wins. A tie at the highest count
                // selects nothing unless a satisfied shortcut with more modifiers follows. For
                // example, if A, Shift+A and Ctrl+A all report their modifiers satisfied, the
                // counts 0, 1 and 1 end in a tie at 1, and nothing fires for that input.
                int maxCount = -1;
                MyShortcut? chosen = null;
                foreach (var shortcut in kv.Value)
                {
                    if (!MyInput.Static.AreModifiersSatisfied(shortcut))
                        continue;
                    var count = shortcut.GetModifierCount();
                    if (count > maxCount)
                    {
                        chosen = shortcut;
                        maxCount = count;
                    }
                    else if (count == maxCount)
                        chosen = null;
                }
                if (chosen.HasValue)
                    m_triggeredShortcuts[chosen.Value] = state;
            }
            // The action states were already cleared, so until the next Update every query except
            // IsActionUp returns false.
            if (m_triggeredShortcuts.Count == 0)
                return;
            foreach (var kv in m_triggeredShortcuts)
            {
                var actions = m_shortcuts.GetActions(kv.Key);
                m_focusManager.QueueInput(actions, kv.Value, MyInput.Static.GetInputAnalogValue(kv.Key.Input));
                // If two triggered shortcuts share an action, the one iterated last sets the
                // state.
                foreach (var action in actions)
                    m_triggeredActions[action] = kv.Value;
            }
        }

        public bool IsActionDown(MyStringHash action)
        {
            if(!m_triggeredActions.TryGetValue(action, out var state))
                return false;
            return state.HasFlag(MyInputStateFlags.IsPressed);
        }

        public bool IsActionPressed(MyStringHash action)
        {
            if(!m_triggeredActions.TryGetValue(action, out var state))
                return false;
            return state.HasFlag(MyInputStateFlags.Pressed);
        }

        public bool IsActionReleased(MyStringHash action)
        {
            if(!m_triggeredActions.TryGetValue(action, out var state))
                return false;
            return state.HasFlag(MyInputStateFlags.Released);
        }

        /// <summary>
        /// True whenever the action was not triggered in the last Update. On the release frame the
        /// action is recorded as Released, so this returns false.
        /// </summary>
        public bool IsActionUp(MyStringHash action)
        {
            return !m_triggeredActions.ContainsKey(action);
        }

        private void OnShortcutsChanged()
        {
            ReloadValidShortcuts();
        }
    }
}
