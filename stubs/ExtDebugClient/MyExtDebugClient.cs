// Stand-in for the engine's external debug client, the editor's connection to a running game, written from
// this project's callers (012, 001, 002). No game runs here, so it never connects: ConnectedToGame stays false,
// ReceivedMsg is never raised, and messages sent while unconnected are dropped.
using System;

namespace VRage.Game.Common
{
    public static class MyExternalDebugStructures
    {
        public struct CommonMsgHeader
        {
            public int MsgType;
            public int MsgSize;

            public bool IsValid
            {
                get { return MsgSize > 0; }
            }
        }

        public struct ACConnectToEditorMsg
        {
            public string ACName;
        }

        public struct ACSendStateToEditorMsg
        {
            public string CurrentNodeAddress;
            public int[] VisitedTreeNodesPath;
        }

        public struct ACReloadInGameMsg
        {
            public string ACName;
            public string ACAddress;
            public string ACContentAddress;
        }

        /// <summary>
        /// Reads a message of type T from the data that came with the header; false when the header names another type.
        /// </summary>
        public static bool ReadMessageFromPtr<T>(ref CommonMsgHeader header, IntPtr data, out T message) where T : struct
        {
            message = default(T);
            return false;
        }
    }

    public class MyExtDebugClient : IDisposable
    {
        public delegate void ReceivedMsgHandler(MyExternalDebugStructures.CommonMsgHeader messageHeader, IntPtr messageData);

        public event ReceivedMsgHandler ReceivedMsg;

        public bool ConnectedToGame
        {
            get { return false; }
        }

        public bool SendMessageToGame<T>(T message) where T : struct
        {
            return ConnectedToGame;
        }

        public void Dispose()
        {
            ReceivedMsg = null;
        }
    }
}
