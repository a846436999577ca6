using System;

namespace VRage.Game.VisualScripting
{
    /// <summary>
    /// Marks a method a visual script may call. A sequence dependent method has sequence
    /// connectors (it runs in the flow); a reserved one is kept out of the editor's node lists.
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class VisualScriptingMember : Attribute
    {
        public readonly bool Sequential;
        public readonly bool Reserved;

        public VisualScriptingMember(bool isSequenceDependent = false, bool reserved = false)
        {
            Sequential = isSequenceDependent;
            Reserved = reserved;
        }
    }

    /// <summary>
    /// Marks a delegate type as an event a script can handle. IsKey tells, per parameter, whether
    /// the script filters the event by a value typed for that parameter.
    /// </summary>
    [AttributeUsage(AttributeTargets.Delegate)]
    public class VisualScriptingEvent : Attribute
    {
        public readonly bool[] IsKey;

        public VisualScriptingEvent(bool[] isKey = null)
        {
            IsKey = isKey ?? new bool[0];
        }
    }

    /// <summary>
    /// Where the editor lists a method, what it shows for it and the colour of its node (ARGB).
    /// </summary>
    [AttributeUsage(AttributeTargets.Method)]
    public class VisualScriptingMiscData : Attribute
    {
        public readonly string Group;
        public readonly string Comment;
        public readonly int BackgroundColor;

        public VisualScriptingMiscData(string group, string comment = null, int backgroundColor = -10510688)
        {
            Group = group;
            Comment = comment;
            BackgroundColor = backgroundColor;
        }
    }

    /// <summary>
    /// The script of a mission (level).
    /// </summary>
    public interface IMyLevelScript
    {
        [VisualScriptingMember(true)]
        void GameStarted();

        [VisualScriptingMember(true)]
        void GameFinished();

        [VisualScriptingMember(true)]
        void Update();
    }

    /// <summary>
    /// The script of a state machine state (an objective).
    /// </summary>
    public interface IMyStateMachineScript
    {
        [VisualScriptingMember(true)]
        void Init();

        [VisualScriptingMember(true)]
        void Update();

        [VisualScriptingMember(true)]
        void Dispose();

        /// <summary>Ends the state through the named transition; called by the script, not an entry.</summary>
        [VisualScriptingMember(true, true)]
        void Complete(string transitionName = "Completed");
    }
}
