/*
 * Chat entries with sender Steam ID, name, text and a numeric timestamp, listed in ChatMessages
 * and wrapped with metadata in ChatMessagesResponse.
 */
using System.Collections.Generic;

namespace VRage.RemoteClient.Core
{
    public class ChatMessage
    {
        public long SteamID { get; set; }
        public string DisplayName { get; set; }
        public string Content { get; set; }
        public long Timestamp { get; set; }
    }

    public class ChatMessages
    {
        public List<ChatMessage> Messages { get; set; }
    }

    public class ChatMessagesResponse : RemoteResponseBase<ChatMessages>
    {
    }

}
