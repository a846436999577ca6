// Stand-in for the game's visual script builder (C# code from a script's nodes), written from this
// project's callers. It loads the script file; generating code is not written yet, so Build reports
// that as its error.
using VRage.Game.ObjectBuilders.VisualScripting;
using VRage.ObjectBuilders;

namespace VRage.Game.VisualScripting.ScriptBuilder
{
    public class MyVisualScriptBuilder
    {
        private MyObjectBuilder_VisualScript m_script;

        public string ScriptFilePath { get; set; }
        public string Syntax { get; private set; }
        public string ErrorMessage { get; private set; }

        public bool Load()
        {
            MyObjectBuilder_VSFiles files;
            m_script = MyObjectBuilderSerializer.DeserializeXML(ScriptFilePath, out files) ? files.LevelScript ?? files.VisualScript : null;
            ErrorMessage = m_script == null ? "Unable to load the script file: " + ScriptFilePath : null;
            return m_script != null;
        }

        public bool Build()
        {
            Syntax = null;
            ErrorMessage = "Script " + m_script.Name + ": generating code is not available.";
            return false;
        }
    }
}
