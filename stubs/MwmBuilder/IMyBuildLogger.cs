// Stand-in for the model builder tool's logger interface, written from this project's callers
// (003 WindowLogger and LogWindow).
namespace MwmBuilder
{
    public enum MessageType
    {
        UpToDate,
        OK,
        Info,
        WARNING,
        ERROR,
    }

    public interface IMyBuildLogger
    {
        void LogMessage(MessageType messageType, string message, string filename);
        void Close();
    }
}
