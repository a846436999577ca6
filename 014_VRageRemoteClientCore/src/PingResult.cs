/*
 * Ping response whose payload is a single result string.
 */
namespace VRage.RemoteClient.Core
{
    public class PingResult : RemoteResponseBase<PingResultData>
    {
    }

    public class PingResultData
    {
        public string Result { get; set; }
    }
}
