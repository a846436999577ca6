namespace VRageEditor.Managers.Logger
{
    public enum LogSeverity
    {
        Information,
        Warning,
        Error
    }

    public interface ILogManager
    {
        /// <summary>
        /// The severity sets how the entry is classed, as information, warning or error.
        /// </summary>
        void AddLog(string message, LogSeverity logSeverity);
        void AddLog(string[] messages, LogSeverity logSeverity);
    }
}
