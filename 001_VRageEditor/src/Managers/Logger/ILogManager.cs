/*
 * Defines log severity levels and the logging contract; Warn, INFO and ERROR are aliases with the
 * same values as Warning, Info and Error.
 */
namespace VRageEditor.Managers.Logger
{
    public enum LogSeverity
    {
        Info,
        Warning,
        Error,
        Debug,
        Critical,
        Warn = Warning,
        INFO = Info,
        ERROR = Error
    }

    public interface ILogManager
    {
        void AddLog(string message, LogSeverity logSeverity = LogSeverity.Info);
        void AddLog(string[] messages, LogSeverity logSeverity);
    }
}
