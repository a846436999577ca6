/*
 * Response metadata with the API version and query time, both kept as text.
 */
namespace VRage.RemoteClient.Core
{
    public struct MetaData
    {
        public string ApiVersion;
        public string QueryTime;
    }
}
