/*
 * Nodes are states that each name a script by file path and class name. The spread, barrier and
 * final nodes add no fields and differ only in builder type. Transitions and cursors point at
 * nodes by Name, so renaming a node means updating them too.
 */
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.VisualScripting
{
    // A state machine (.vsc): named states running a script each, named transitions between them
    // and the cursors (current states) it starts with.

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ScriptSM : MyObjectBuilder_Base
    {
        public string Name;
        public MyObjectBuilder_ScriptSMNode[] Nodes;
        public MyObjectBuilder_ScriptSMTransition[] Transitions;
        public MyObjectBuilder_ScriptSMCursor[] Cursors;
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ScriptSMNode : MyObjectBuilder_Base
    {
        public string Name;
        public SerializableVector2 Position;
        public string ScriptFilePath;
        public string ScriptClassName;
    }

    /// <summary>
    /// Has no fields of its own. The subclass type alone marks the node kind when it is saved.
    /// </summary>
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ScriptSMSpreadNode : MyObjectBuilder_ScriptSMNode
    {
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ScriptSMBarrierNode : MyObjectBuilder_ScriptSMNode
    {
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ScriptSMFinalNode : MyObjectBuilder_ScriptSMNode
    {
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ScriptSMTransition : MyObjectBuilder_Base
    {
        public string From;
        public string To;
        public string Name;
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_ScriptSMCursor : MyObjectBuilder_Base
    {
        /// <summary>
        /// Holds a node's Name.
        /// </summary>
        public string NodeName;
    }
}
