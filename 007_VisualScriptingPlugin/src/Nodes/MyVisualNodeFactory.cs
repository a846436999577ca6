/*
 * Both CreateNode overloads share one table from builder type to node type. The loading overload
 * looks up the builder's type, raises the id counter past the builder's ID and constructs the node
 * from the builder. The new-node overload looks the table up the other way and makes an empty
 * builder. It gives that builder the next id, the position and whatever fields its arguments fill,
 * then hands it to the loading overload and adds visuals. CopyObjectBuilder clones a builder's
 * non-list public fields under a new id. The counter is static, so every caller shares it.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using Graph;
using VRage.Game;
using VRage.Game.ObjectBuilders.VisualScripting;
using VRage.Game.VisualScripting;

namespace VisualScriptingPlugin.Nodes
{
    /// <summary>
    /// Makes the editor nodes: from a loaded builder, or new from a node type and what the user
    /// picked for it. Node ids come from one counter kept above every id loaded so far.
    /// </summary>
    public static class MyVisualNodeFactory
    {
        /// <summary>
        /// Each builder type maps to the one node type that shows it, and each node type appears
        /// once. Activator calls the node type's constructor that takes the builder, so every
        /// listed node type needs one.
        /// </summary>
        private static readonly Dictionary<Type, Type> m_interactionsByBuilder = new Dictionary<Type, Type>
        {
            { typeof(MyObjectBuilder_ArithmeticScriptNode), typeof(MyScriptNodeArithmeticInteraction) },
            { typeof(MyObjectBuilder_BranchingScriptNode), typeof(MyScriptNodeBranchingInteraction) },
            { typeof(MyObjectBuilder_CastScriptNode), typeof(MyScriptNodeCastInteraction) },
            { typeof(MyObjectBuilder_CommentScriptNode), typeof(MyScriptNodeCommentInteraction) },
            { typeof(MyObjectBuilder_ConstantScriptNode), typeof(MyScriptNodeConstantInteraction) },
            { typeof(MyObjectBuilder_EventScriptNode), typeof(MyScriptNodeEventInteraction) },
            { typeof(MyObjectBuilder_ForLoopScriptNode), typeof(MyScriptNodeForLoopInteraction) },
            { typeof(MyObjectBuilder_FunctionScriptNode), typeof(MyScriptNodeFunctionInteraction) },
            { typeof(MyObjectBuilder_GetterScriptNode), typeof(MyScriptNodeGetterInteraction) },
            { typeof(MyObjectBuilder_InputScriptNode), typeof(MyScriptNodeInputInteraction) },
            { typeof(MyObjectBuilder_InterfaceMethodNode), typeof(MyScriptNodeInterfaceMethodInteraction) },
            { typeof(MyObjectBuilder_KeyEventScriptNode), typeof(MyScriptNodeKeyEventInteraction) },
            { typeof(MyObjectBuilder_LocalizationScriptNode), typeof(MyScriptNodeLocalizationInteraction) },
            { typeof(MyObjectBuilder_LogicGateScriptNode), typeof(MyScriptNodeLogicGateInteraction) },
            { typeof(MyObjectBuilder_NewListScriptNode), typeof(MyScriptNodeNewListInteraction) },
            { typeof(MyObjectBuilder_OutputScriptNode), typeof(MyScriptNodeOutputInteraction) },
            { typeof(MyObjectBuilder_ScriptScriptNode), typeof(MyScriptNodeScriptInteraction) },
            { typeof(MyObjectBuilder_SequenceScriptNode), typeof(MyScriptNodeSequenceInteraction) },
            { typeof(MyObjectBuilder_SwitchScriptNode), typeof(MyScriptNodeSwitchInteraction) },
            { typeof(MyObjectBuilder_TriggerScriptNode), typeof(MyScriptNodeTriggerInteraction) },
            { typeof(MyObjectBuilder_VariableSetterScriptNode), typeof(MyScriptNodeSetterInteraction) },
            { typeof(MyObjectBuilder_VariableScriptNode), typeof(MyScriptNodeVariableInteraction) },
        };

        /// <summary>
        /// The next id to hand out starts at 0 and only grows, through AllocateId and through
        /// loading builders with higher ids.
        /// </summary>
        private static int m_nextId;

        /// <summary>
        /// Returns the current value, then increments: with the counter at 5 the call returns 5 and
        /// leaves 6.
        /// </summary>
        public static int AllocateId()
        {
            return m_nextId++;
        }

        /// <summary>
        /// The node of a loaded builder, without visuals; null for a builder no node shows.
        /// </summary>
        public static MyScriptNodeInteraction CreateNode(MyObjectBuilder_ScriptNode ob)
        {
            Type interactionType;
            // The lookup uses the exact runtime type, so a subclass of a listed builder does not
            // match and also yields null.
            if (ob == null || !m_interactionsByBuilder.TryGetValue(ob.GetType(), out interactionType))
                return null;
            // Keeps new ids above loaded ones: loading ids 3 then 10 with the counter at 4 leaves
            // it at 4, then 11, so the next AllocateId gives 11.
            m_nextId = Math.Max(m_nextId, ob.ID + 1);
            return (MyScriptNodeInteraction)Activator.CreateInstance(interactionType, ob);
        }

        /// <summary>
        /// A new node of the type at the position, shown on the graph. The arguments say what it is
        /// for: the method of a function or interface method node, the event field, the list's
        /// element type, the logic operation, the called script's name, or the localization
        /// resource id and context.
        /// </summary>
        public static MyScriptNodeInteraction CreateNode(Type interactionType, PointF position, GraphControl graph, params object[] args)
        {
            // An unlisted node type finds no pair and gets the default one, whose null key ends
            // the call with null.
            var builderType = m_interactionsByBuilder.FirstOrDefault(pair => pair.Value == interactionType).Key;
            if (builderType == null)
                return null;
            var ob = (MyObjectBuilder_ScriptNode)Activator.CreateInstance(builderType);
            // The id is taken before the switch, so a function node that returns null below still
            // uses up one id.
            ob.ID = AllocateId();
            ob.Position = new VRage.SerializableVector2(position.X, position.Y);
            // Only the first argument is read, except by localization nodes, which also read the
            // second; with no arguments, arg is null.
            object arg = args.Length > 0 ? args[0] : null;
            var method = arg as MethodInfo;
            switch (ob)
            {
                case MyObjectBuilder_FunctionScriptNode function:
                    // A function node cannot be made without its method, and this is the only case
                    // that gives up.
                    if (method == null)
                        return null;
                    function.Version = 1;
                    function.Type = MyVisualScriptingProxy.Signature(method);
                    function.DeclaringType = MyVisualScriptingProxy.Signature(method.DeclaringType);
                    // For an extension method, the first parameter's type is the extended type,
                    // stored as ExtOfType.
                    if (method.IsDefined(typeof(ExtensionAttribute), false))
                        function.ExtOfType = MyVisualScriptingProxy.Signature(method.GetParameters()[0].ParameterType);
                    break;
                case MyObjectBuilder_InterfaceMethodNode interfaceMethod:
                    interfaceMethod.MethodName = method?.Name;
                    break;
                case MyObjectBuilder_EventScriptNode eventNode:
                    // Any argument other than a FieldInfo leaves the event name null.
                    eventNode.Name = (arg as FieldInfo)?.Name;
                    break;
                case MyObjectBuilder_NewListScriptNode newList:
                    newList.Type = MyVisualScriptingProxy.Signature((Type)arg);
                    break;
                case MyObjectBuilder_LogicGateScriptNode logicGate:
                    logicGate.Operation = (MyObjectBuilder_LogicGateScriptNode.LogicOperation)arg;
                    break;
                case MyObjectBuilder_ScriptScriptNode script:
                    script.Name = (string)arg;
                    break;
                case MyObjectBuilder_LocalizationScriptNode localization:
                    // A localization node needs two arguments: the resource id as a boxed ulong,
                    // then the context, stored as text.
                    localization.ResourceId = (ulong)arg;
                    localization.Context = args[1]?.ToString();
                    break;
                case MyObjectBuilder_SequenceScriptNode sequence:
                    sequence.SequenceOutputs.Add(-1);
                    break;
                case MyObjectBuilder_VariableScriptNode variable:
                    // The name follows from the id, so the node with id 7 gets Variable_7; its
                    // type starts as the first supported type.
                    variable.VariableName = "Variable_" + ob.ID;
                    variable.VariableType = MyVisualScriptingProxy.Signature(MyVisualScriptingProxy.SupportedTypes[0]);
                    break;
            }
            // The loading overload builds the node from the finished builder. Its Max on the
            // counter changes nothing here, because this id was just allocated.
            var interaction = CreateNode(ob);
            interaction.InitVisuals(graph);
            return interaction;
        }

        /// <summary>
        /// A builder of the same type with the same values under the new id. Its lists (the links)
        /// start empty; each node type copies those itself, mapping the linked ids.
        /// </summary>
        public static MyObjectBuilder_ScriptNode CopyObjectBuilder(MyObjectBuilder_ScriptNode ob, int copyId)
        {
            // The builder type needs a public parameterless constructor.
            var copy = (MyObjectBuilder_ScriptNode)Activator.CreateInstance(ob.GetType());
            // Values are copied as they are, so a reference-typed field that is not a list ends up
            // shared by the original and the copy.
            foreach (var field in ob.GetType().GetFields(BindingFlags.Public | BindingFlags.Instance))
                if (!typeof(IList).IsAssignableFrom(field.FieldType))
                    field.SetValue(copy, field.GetValue(ob));
            // The id is set after the field loop, so the old id never survives the copy.
            copy.ID = copyId;
            return copy;
        }
    }
}
