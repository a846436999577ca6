/*
 * Generic envelope pairing a typed Data payload with response MetaData.
 */
namespace VRage.RemoteClient.Core
{
    public class RemoteResponseBase<T>
    {
        public T Data { get; set; }

        public MetaData Meta { get; set; }
    }
}
