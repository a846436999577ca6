/*
 * Routes queued shortcut actions through a stack of input contexts, from the top down. The lowest
 * slots of the stack are reserved, one per layer in InitLayers order; each holds at most one
 * context and may be null. Contexts without a layer are appended above those slots. QueueInput
 * collects triggered shortcuts, and Update then delivers each action to the contexts that bind it.
 * Delivery of an action stops once a handler captures it, and delivery of all actions stops at a
 * context that consumes all input.
 */
using System;
using System.Collections.Generic;
using System.Text;
using VRage.Collections;
using VRage.Definitions.Input;
using VRage.Game.Input;
using VRage.Session;
using VRage.Logging;
using VRage.Utils;
using VRage.Input.Input;
using VRageRender;
using VRageMath;

namespace VRage.Input
{
    public class MyFocusManager
    {
        /// <summary>
        /// Number of reserved layer slots at the bottom of m_inputStack, set by InitLayers.
        /// </summary>
        private int m_layerCount;
        private readonly List<MyInputContext> m_inputStack = new List<MyInputContext>();
        /// <summary>
        /// Maps each action to the index in m_fired of the shortcut that triggered it. If two
        /// queued shortcuts share an action, the later one overwrites the entry.
        /// </summary>
        private readonly Dictionary<MyStringHash, int> m_unconsumedInput = new Dictionary<MyStringHash, int>(MyStringHash.Comparer);
        private readonly List<FiredShortcut> m_fired = new List<FiredShortcut>();
        /// <summary>
        /// Maps a layer name to its slot index in m_inputStack, taken from the order of the
        /// definitions passed to InitLayers.
        /// </summary>
        private readonly Dictionary<MyStringHash, int> m_layers = new Dictionary<MyStringHash, int>(MyStringHash.Comparer);
        public event Action<MyInputContext> ContextPushed;
        public event Action<MyInputContext> ContextPopped;
        /// <summary>
        /// Starts false and is set false during delivery, so QueueInput discards input until an
        /// Update with a non-empty stack completes.
        /// </summary>
        private bool m_acceptInput;

        public static bool EnableDebugDraw = false;
        private StringBuilder m_debugBuilder = new StringBuilder();
  
        /// <summary>
        /// One triggered shortcut, shared by all its actions. Once Consumed is set, none of those
        /// actions reach lower contexts.
        /// </summary>
        struct FiredShortcut
        {
            public readonly MyInputStateFlags Flags;
            public readonly float AnalogState;
            public bool Consumed;

            public FiredShortcut(MyInputStateFlags flags, float analogState)
            {
                Flags = flags;
                AnalogState = analogState;
                Consumed = false;
            }
        }

        /// <summary>
        /// Throws when the stack is empty, and may return null when the top entry is an empty layer
        /// slot.
        /// </summary>
        public MyInputContext Top
        {
            get
            {
                if (m_inputStack.Count > 0)
                    return m_inputStack[m_inputStack.Count - 1];
                throw new InvalidOperationException();
            }
        }

        public ListReader<MyInputContext> Stack
        {
            get { return m_inputStack; }
        }

        public MyFocusManager()
        {
            m_acceptInput = false;
        }

        /// <summary>
        /// Everything is popped first so no context is left in a slot laid out for the old layer
        /// count. Dictionary.Add throws if two definitions share a subtype id.
        /// </summary>
        internal void InitLayers(List<MyInputLayerDefinition> layers)
        {
            PopAll();
            m_layers.Clear();
            for (int i = 0; i < layers.Count; i++)
            {
                var layer = layers[i];
                m_layers.Add(layer.Id.SubtypeId, i);
            }
            m_layerCount = layers.Count;
        }

        public void QueueInput(CollectionReader<MyStringHash> actions, MyInputStateFlags state, float analagState)
        {
            if (!m_acceptInput)
                return;
            var index = m_fired.Count;
            m_fired.Add(new FiredShortcut(state, analagState));
            foreach (var action in actions)
                m_unconsumedInput[action] = index;
        }

        public void Update()
        {
            if (m_inputStack.Count == 0)
            {
                m_unconsumedInput.Clear();
                m_fired.Clear();
                return;
            }
            m_acceptInput = false;
            // Walks from the top, so higher contexts get the first chance to capture an action.
            for (int z = m_inputStack.Count - 1; z >= 0; z--)
            {
                var context = m_inputStack[z];
                if (context == null)
                    continue;
                if (context.IgnoreWhilePaused && MySession.Static.IsPaused)
                    continue;
                foreach (var item in m_unconsumedInput)
                {
                    // FiredShortcut is a struct, so this is a copy. The Consumed flag only takes
                    // effect once it is written back to the list.
                    var fire = m_fired[item.Value];
                    if (fire.Consumed || !context.TryGetAction(item.Key, out MyInputContext.ActionBinding action))
                        continue;
                    if ((action.ValidStates & fire.Flags) == 0)
                        continue;
                    var ev = new MyInputContext.ActionEvent(item.Key, fire.Flags, fire.AnalogState);
                    action.Action(ref ev);

                    if (ev.Captured)
                    {
                        fire.Consumed = true;
                        m_fired[item.Value] = fire;
                    }
                }
                // This ends delivery for every remaining action, whether captured or not.
                if (context.ConsumesAllInput)
                    break;
            }
            if (EnableDebugDraw)
            {
                DebugDraw();
            }
            // Uncaptured input is thrown away rather than carried over to the next frame.
            m_unconsumedInput.Clear();
            m_fired.Clear();
            m_acceptInput = true;
        }

        public void PushContext(MyInputContext context)
        {
            if (context == null)
                return;
            if (context.InStack)
                return; // Already there, just ignore it.
            // A layered context replaces whatever holds its layer slot, while an unlayered one is
            // stacked on top.
            if (context.Layer != MyStringHash.NullOrEmpty)
                Push(context.Layer, context);
            else Push(context);
        }

        private void Push(MyInputContext context)
        {
            // Pads the layer slots with nulls so an unlayered context always sits above them. For
            // example, with four layers and an empty stack, the context lands at index 4.
            while (m_inputStack.Count < m_layerCount)
                m_inputStack.Add(null);
            m_inputStack.Add(context);
            context.InStack = true;
            ContextPushed?.Invoke(context);
        }

        public MyInputContext Peek(MyStringHash layer)
        {
            // Returns null for an unknown layer, for a slot past the end of the stack, or for an
            // empty slot.
            if (!m_layers.TryGetValue(layer, out var z))
                return null;
            if (m_inputStack.Count <= z)
                return null;
            return m_inputStack[z];
        }

        private void Push(MyStringHash layer, MyInputContext context)
        {
            if (context == null)
                return;
            if (m_layers.TryGetValue(layer, out int z))
            {
                if (m_inputStack.Count > z && ReferenceEquals(context, m_inputStack[z]))
                    MyLog.Default.Warning("Attempt to push context {0} to layer {1}, the context already occupies that position.", context, layer);
                else
                {
                    // Fills any missing lower slots with nulls so the context lands exactly at
                    // index z.
                    while (m_inputStack.Count < z)
                        m_inputStack.Add(null);
                    if (m_inputStack.Count > z)
                    {
                        // Loops because the pop handlers run after the slot is cleared and may
                        // fill it again. Every occupant is popped before the new context is
                        // placed.
                        while (m_inputStack[z] != null)
                        {
                            var prev = m_inputStack[z];
                            m_inputStack[z] = null;
                            HandlePop(prev);
                        }
                        m_inputStack[z] = context;
                        context.InStack = true;
                    }
                    else
                    {
                        m_inputStack.Add(context);
                        context.InStack = true;
                    }
                    ContextPushed?.Invoke(context);
                }
            }
            else MyLog.Default.Error("Attempt to push context {0} to layer {1}, the layer does not exist.", context, layer);
        }

        private void HandlePop(MyInputContext prev)
        {
            // InStack is cleared before the callbacks run, so handlers see the context as outside
            // the stack and PushContext would accept it again.
            prev.InStack = false;
            prev.OnPopped();
            ContextPopped?.Invoke(prev);
        }

        internal void Pop(MyInputContext context)
        {
            // IndexOf finds only the first occurrence.
            var z = m_inputStack.IndexOf(context);
            if (z >= 0)
            { 
                // Inside the layer range, the slot is nulled in place so every other entry keeps
                // its index. Above that range, the entry is removed and later contexts shift down
                // by one.
                if (z < m_layerCount)
                {
                    var prev = m_inputStack[z];
                    m_inputStack[z] = null;
                    if (prev != null)
                        HandlePop(prev);
                }
                else
                {
                    var prev = m_inputStack[z];
                    m_inputStack.RemoveAt(z);
                    if (prev != null)
                        HandlePop(prev);
                }
            }
        }

        private void Pop()
        {
            // Null layer slots are also removed, without any callbacks.
            var context = Top;
            m_inputStack.RemoveAt(m_inputStack.Count - 1);
            if (context != null)
                HandlePop(context);
        }

        public void PopAll()
        {
            while (m_inputStack.Count > 0)
                Pop();
        }

        private void DebugDraw()
        {

            // Lists the stack from the top, showing each entry's index, its layer if it has one,
            // its name and its ConsumesAllInput flag.
            for (int i = Stack.Count - 1; i >= 0; i--)
            {
                var context = Stack[i];
                if(context == null)
                {
                    m_debugBuilder.AppendFormat("[{0}]:null\n", i);
                    continue;
                }
                if (context.Layer != MyStringHash.NullOrEmpty)
                    m_debugBuilder.AppendFormat("[{2}]:{0}:{1} ({3})\n", context.Layer, context.Name, i, context.ConsumesAllInput);
                else m_debugBuilder.AppendFormat("[{1}]:{0} ({2})\n", context.Name, i, context.ConsumesAllInput);
            }
            MyRenderProxy.DebugDrawText2D(Vector2.Zero,m_debugBuilder.ToString(), Color.White, 0.8f, MyGuiDrawAlignEnum.HORISONTAL_LEFT_AND_VERTICAL_TOP);
            // Cleared after each draw so the text does not pile up across frames.
            m_debugBuilder.Clear();
        }
    }
}
