using System.Collections.Generic;
using VRage.Game.ObjectBuilders.Campaign;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.VisualScripting
{
    /// <summary>
    /// A visual-scripting file (.vs, .vsc, .scf): one script, level script, state machine or
    /// campaign.
    /// </summary>
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_VSFiles : MyObjectBuilder_Base
    {
        public MyObjectBuilder_VisualScript VisualScript;
        public MyObjectBuilder_VisualLevelScript LevelScript;
        public MyObjectBuilder_ScriptSM StateMachine;
        public MyObjectBuilder_Campaign Campaign;
    }

    /// <summary>
    /// A script: the interface it implements (full type name, or none for a common script), the
    /// scripts it calls and its nodes.
    /// </summary>
    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_VisualScript : MyObjectBuilder_Base
    {
        public string Interface;
        public List<string> DependencyFilePaths = new List<string>();
        public List<MyObjectBuilder_ScriptNode> Nodes = new List<MyObjectBuilder_ScriptNode>();
        public string Name;
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_VisualLevelScript : MyObjectBuilder_VisualScript
    {
    }
}
