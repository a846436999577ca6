// Stand-in for the game's logic provider (the functions and events visual scripts use in a running
// game), written from this project's callers: the visual-scripting editor lists, resolves and
// connects these members, and scripts built from its graphs call them.
using System.Collections.Generic;
using VRage.Game.VisualScripting;
using VRageMath;

namespace Sandbox.Game
{
    public static class MyVisualScriptLogicProvider
    {
        [VisualScriptingEvent(new[] { true, false })]
        public delegate void AreaTriggerEvent(string triggerName, long playerId);

        [VisualScriptingEvent]
        public delegate void PlayerEvent(long playerId);

        public static AreaTriggerEvent AreaTrigger_Entered;
        public static AreaTriggerEvent AreaTrigger_Left;
        public static PlayerEvent PlayerDied;

        private static readonly List<string> m_notifications = new List<string>();
        private static readonly Dictionary<string, Vector3D> m_gps = new Dictionary<string, Vector3D>();

        /// <summary>
        /// The messages shown so far, oldest first.
        /// </summary>
        public static IReadOnlyList<string> Notifications => m_notifications;

        public static void Init()
        {
            m_notifications.Clear();
            m_gps.Clear();
        }

        [VisualScriptingMiscData("Notifications", "Shows a message to the players for the given time.")]
        [VisualScriptingMember(true)]
        public static void ShowNotification(string message, int disappearTimeMs = 2000)
        {
            m_notifications.Add(message);
        }

        [VisualScriptingMiscData("GPS", "Adds or moves a named GPS marker.")]
        [VisualScriptingMember(true)]
        public static void AddGPS(string name, Vector3D position, Color color)
        {
            m_gps[name] = position;
        }

        [VisualScriptingMiscData("GPS", "Finds a GPS marker by name.")]
        [VisualScriptingMember]
        public static bool GetGPS(string name, out Vector3D position)
        {
            return m_gps.TryGetValue(name, out position);
        }

        [VisualScriptingMiscData("Math")]
        [VisualScriptingMember]
        public static double DistanceBetween(Vector3D from, Vector3D to)
        {
            return Vector3D.Distance(from, to);
        }
    }
}
