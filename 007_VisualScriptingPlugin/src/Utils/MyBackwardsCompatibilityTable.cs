using System;
using System.Collections.Generic;
using VRage.Utils;

namespace VisualScriptingPlugin.Utils
{
    /// <summary>
    /// Maps an outdated provider method signature to the next signature it was changed to. Entries
    /// form chains, and GetUpToDateSignature walks a chain to its end. The table is filled in the
    /// constructor and can be extended later through RegisterChange.
    /// </summary>
    public class MyBackwardsCompatibilityTable
    {
        /// <summary>
        /// Each key maps to exactly one newer signature. Several keys can point to the same value,
        /// but one key can never branch to two values.
        /// </summary>
        private readonly Dictionary<String,String> m_changeTable = new Dictionary<string, string>();

        /// <summary>
        /// Each entry records a single step, old to next, and not old to latest. When a method
        /// changes again, add a new entry from the previous latest signature. The existing entries
        /// stay as they are, so scripts saved at every older stage still resolve. For example,
        /// SetHighlight moves through five entries: a Color is added, then playerId, then thickness
        /// changes from Single to Int32, then subPartNames is added. The entry strings must match
        /// the exact signature text that scripts store. This includes parameter names, so
        /// SetHighlightForProjection's "Boolean flag" is a different key from one using "Boolean
        /// enabled". Generic parameters must be written out in full assembly-qualified form,
        /// including Version and PublicKeyToken.
        /// </summary>
        public MyBackwardsCompatibilityTable()
        {
            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.SetHighlight(String entityName, Boolean enabled, Single thickness, Int32 pulseTimeInFrames)",
                "Sandbox.Game.MyVisualScriptLogicProvider.SetHighlight(String entityName, Boolean enabled, Single thickness, Int32 pulseTimeInFrames, Color color)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.ShowNotification(String message, Int32 disappearTimeMs)",
                "Sandbox.Game.MyVisualScriptLogicProvider.ShowNotification(String message, Int32 disappearTimeMs, MyFontEnum font)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.AddNotification(String message)",
                "Sandbox.Game.MyVisualScriptLogicProvider.AddNotification(String message, MyFontEnum font)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.AddNotification(String message, MyFontEnum font)",
                "Sandbox.Game.MyVisualScriptLogicProvider.AddNotification(String message, MyFontEnum font, Int64 playerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.ShowNotification(String message, Int32 disappearTimeMs, MyFontEnum font)",
                "Sandbox.Game.MyVisualScriptLogicProvider.ShowNotification(String message, Int32 disappearTimeMs, MyFontEnum font, Int64 playerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.RemoveNotification(Int32 messageId)",
                "Sandbox.Game.MyVisualScriptLogicProvider.RemoveNotification(Int32 messageId, Int64 playerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.ClearNotifications()",
                "Sandbox.Game.MyVisualScriptLogicProvider.ClearNotifications(Int64 playerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.SetHighlight(String entityName, Boolean enabled, Single thickness, Int32 pulseTimeInFrames, Color color)",
                "Sandbox.Game.MyVisualScriptLogicProvider.SetHighlight(String entityName, Boolean enabled, Single thickness, Int32 pulseTimeInFrames, Color color, Int64 playerId)");
             
            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.StartMission(String missionName)",
                "Sandbox.Game.MyVisualScriptLogicProvider.StartMission(String missionName, Int64 ownerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.SetHighlight(String entityName, Boolean enabled, Single thickness, Int32 pulseTimeInFrames, Color color, Int64 playerId)",
                "Sandbox.Game.MyVisualScriptLogicProvider.SetHighlight(String entityName, Boolean enabled, Int32 thickness, Int32 pulseTimeInFrames, Color color, Int64 playerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.SetHighlightForProjection(String projectorName, Boolean flag, Single thickness, Int32 pulseTimeInFrames, Color color)",
                "Sandbox.Game.MyVisualScriptLogicProvider.SetHighlightForProjection(String projectorName, Boolean enabled, Int32 thickness, Int32 pulseTimeInFrames, Color color, Int64 playerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.SetToolbarPage(Int32 page)",
                "Sandbox.Game.MyVisualScriptLogicProvider.SetToolbarPage(Int32 page, Int64 playerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.AddQuestlogDetail(String questDetailRow)",
                "Sandbox.Game.MyVisualScriptLogicProvider.AddQuestlogDetail(String questDetailRow, Boolean completePrevious)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.CreateParticleEffectAtPosition(String effectName, Vector3 position)",
                "Sandbox.Game.MyVisualScriptLogicProvider.CreateParticleEffectAtPosition(String effectName, Vector3D position)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.ReplaceQuestlogDetail(Int32 id, String newDetail)",
                "Sandbox.Game.MyVisualScriptLogicProvider.ReplaceQuestlogDetail(Int32 id, String newDetail, Boolean useTyping)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.AddQuestlogDetail(String questDetailRow, Boolean completePrevious)",
                "Sandbox.Game.MyVisualScriptLogicProvider.AddQuestlogDetail(String questDetailRow, Boolean completePrevious, Boolean useTyping)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.AddGPSToEntity(String entityName, String GPSName, String GPSDescription, Int64 playerId)",
                "Sandbox.Game.MyVisualScriptLogicProvider.AddGPSToEntity(String entityName, String GPSName, String GPSDescription, Color GPSColor, Int64 playerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.AddGPS(String name, String description, Vector3D position, Int32 disappearsInS)",
                "Sandbox.Game.MyVisualScriptLogicProvider.AddGPS(String name, String description, Vector3D position, Color GPSColor, Int32 disappearsInS)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.SetGPSHighlight(String entityName, String GPSName, String GPSDescription, Boolean enabled, Int32 thickness, Int32 pulseTimeInFrames, Color color, Int64 playerId)",
                "Sandbox.Game.MyVisualScriptLogicProvider.SetGPSHighlight(String entityName, String GPSName, String GPSDescription, Color GPSColor, Boolean enabled, Int32 thickness, Int32 pulseTimeInFrames, Color color, Int64 playerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.ShowNotification(String message, Int32 disappearTimeMs, MyFontEnum font, Int64 playerId)",
                "Sandbox.Game.MyVisualScriptLogicProvider.ShowNotification(String message, Int32 disappearTimeMs, String font, Int64 playerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.SendChatMessage(String message, String author, Int64 playerId, MyFontEnum font)",
                "Sandbox.Game.MyVisualScriptLogicProvider.SendChatMessage(String message, String author, Int64 playerId, String font)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.GetEntityDirection(String entityName)",
                "Sandbox.Game.MyVisualScriptLogicProvider.GetEntityDirection(String entityName, Direction direction)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.SetDroneBehaviourAdvanced(String entityName, String presetName, Boolean activate, Boolean assignToPirates, System.Collections.Generic.List`1[[VRage.Game.Entity.MyEntity, VRage.Game, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]] waypoints, System.Collections.Generic.List`1[[VRage.Game.Entity.MyEntity, VRage.Game, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]] targets)",
                "Sandbox.Game.MyVisualScriptLogicProvider.SetDroneBehaviourAdvanced(String entityName, String presetName, Boolean activate, Boolean assignToPirates, System.Collections.Generic.List`1[[VRage.Game.Entity.MyEntity, VRage.Game, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]] waypoints, Boolean cycleWaypoints, System.Collections.Generic.List`1[[VRage.Game.Entity.MyEntity, VRage.Game, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]] targets)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.SetDroneBehaviourFull(String entityName, String presetName, Boolean activate, Boolean assignToPirates, System.Collections.Generic.List`1[[VRage.Game.Entity.MyEntity, VRage.Game, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]] waypoints, System.Collections.Generic.List`1[[VRage.Game.Entity.MyEntity, VRage.Game, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]] targets, Int32 playerPriority, Single maxPlayerDistance, TargetPrioritization prioritizationStyle)",
                "Sandbox.Game.MyVisualScriptLogicProvider.SetDroneBehaviourFull(String entityName, String presetName, Boolean activate, Boolean assignToPirates, System.Collections.Generic.List`1[[VRage.Game.Entity.MyEntity, VRage.Game, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]] waypoints, Boolean cycleWaypoints, System.Collections.Generic.List`1[[VRage.Game.Entity.MyEntity, VRage.Game, Version=1.0.0.0, Culture=neutral, PublicKeyToken=null]] targets, Int32 playerPriority, Single maxPlayerDistance, TargetPrioritization prioritizationStyle)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.SetHighlight(String entityName, Boolean enabled, Int32 thickness, Int32 pulseTimeInFrames, Color color, Int64 playerId)",
                "Sandbox.Game.MyVisualScriptLogicProvider.SetHighlight(String entityName, Boolean enabled, Int32 thickness, Int32 pulseTimeInFrames, Color color, Int64 playerId, String subPartNames)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.SetGPSHighlight(String entityName, String GPSName, String GPSDescription, Color GPSColor, Boolean enabled, Int32 thickness, Int32 pulseTimeInFrames, Color color, Int64 playerId)",
                "Sandbox.Game.MyVisualScriptLogicProvider.SetGPSHighlight(String entityName, String GPSName, String GPSDescription, Color GPSColor, Boolean enabled, Int32 thickness, Int32 pulseTimeInFrames, Color color, Int64 playerId, String subPartNames)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.IsPlayerInCockpit(String gridName, String cockpitName)",
                "Sandbox.Game.MyVisualScriptLogicProvider.IsPlayerInCockpit(Int64 playerId, String gridName, String cockpitName)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.IsPlayerInRemote(String gridName, String remoteName)",
                "Sandbox.Game.MyVisualScriptLogicProvider.IsPlayerInRemote(Int64 playerId, String gridName, String remoteName)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.HighlightGuiControl(MyGuiControlBase control)",
                "Sandbox.Game.MyVisualScriptLogicProvider.HighlightGuiControl(MyGuiControlBase control, System.Collections.Generic.List`1[[System.Int32, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] indicies)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.SessionReloadLastCheckpoint(Int32 fadeTimeMs)",
                "Sandbox.Game.MyVisualScriptLogicProvider.SessionReloadLastCheckpoint(Int32 fadeTimeMs, String message, Single textScale, String font)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.HighlightGuiControl(MyGuiControlBase control, System.Collections.Generic.List`1[[System.Int32, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] indicies)",
                "Sandbox.Game.MyVisualScriptLogicProvider.HighlightGuiControl(MyGuiControlBase control, System.Collections.Generic.List`1[[System.Int32, mscorlib, Version=4.0.0.0, Culture=neutral, PublicKeyToken=b77a5c561934e089]] indicies, String customToolTipMessage)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.AddGPS(String name, String description, Vector3D position, Color GPSColor, Int32 disappearsInS)",
                "Sandbox.Game.MyVisualScriptLogicProvider.AddGPS(String name, String description, Vector3D position, Color GPSColor, Int32 disappearsInS, Int64 playerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.RemoveGPS(String name)",
                "Sandbox.Game.MyVisualScriptLogicProvider.RemoveGPS(String name, Int64 playerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.SetGPSHighlightForAll(String entityName, String GPSName, String GPSDescription, Color GPSColor, Boolean enabled, Int32 thickness, Int32 pulseTimeInFrames, Color color, Int64 playerId, String subPartNames)",
                "Sandbox.Game.MyVisualScriptLogicProvider.SetGPSHighlightForAll(String entityName, String GPSName, String GPSDescription, Color GPSColor, Boolean enabled, Int32 thickness, Int32 pulseTimeInFrames, Color color, String subPartNames)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.SetQuestlog(Boolean visible, String questName)",
                "Sandbox.Game.MyVisualScriptLogicProvider.SetQuestlog(Boolean visible, String questName, Int64 playerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.SetQuestlogTitle(String questName)",
                "Sandbox.Game.MyVisualScriptLogicProvider.SetQuestlogTitle(String questName, Int64 playerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.AddQuestlogDetail(String questDetailRow, Boolean completePrevious, Boolean useTyping)",
                "Sandbox.Game.MyVisualScriptLogicProvider.AddQuestlogDetail(String questDetailRow, Boolean completePrevious, Boolean useTyping, Int64 playerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.SetQuestlogDetailCompleted(Int32 lineId, Boolean completed)",
                "Sandbox.Game.MyVisualScriptLogicProvider.SetQuestlogDetailCompleted(Int32 lineId, Boolean completed, Int64 playerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.SetAllQuestlogDetailsCompleted(Boolean completed)",
                "Sandbox.Game.MyVisualScriptLogicProvider.SetAllQuestlogDetailsCompleted(Boolean completed, Int64 playerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.ReplaceQuestlogDetail(Int32 id, String newDetail, Boolean useTyping)",
                "Sandbox.Game.MyVisualScriptLogicProvider.ReplaceQuestlogDetail(Int32 id, String newDetail, Boolean useTyping, Int64 playerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.RemoveQuestlogDetails()",
                "Sandbox.Game.MyVisualScriptLogicProvider.RemoveQuestlogDetails(Int64 playerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.SetQuestlogPage(Int32 value)",
                "Sandbox.Game.MyVisualScriptLogicProvider.SetQuestlogPage(Int32 value, Int64 playerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.SetQuestlogVisible(Boolean value)",
                "Sandbox.Game.MyVisualScriptLogicProvider.SetQuestlogVisible(Boolean value, Int64 playerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.EnableHighlight(Boolean enable)",
                "Sandbox.Game.MyVisualScriptLogicProvider.EnableHighlight(Boolean enable, Int64 playerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.StartCutscene(String cutsceneName)",
                "Sandbox.Game.MyVisualScriptLogicProvider.StartCutscene(String cutsceneName, Boolean registerEvents, Int64 playerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.NextCutsceneNode()",
                "Sandbox.Game.MyVisualScriptLogicProvider.NextCutsceneNode(Int64 playerId)");

            // Change the signature of a method in the provider
            RegisterChange("Sandbox.Game.MyVisualScriptLogicProvider.EndCutscene()",
                "Sandbox.Game.MyVisualScriptLogicProvider.EndCutscene(Int64 playerId)");


        }

        /// <summary>
        /// Registers a signature change that occured since the function was written
        /// </summary>
        /// <param name="previousSignature"></param>
        /// <param name="currentSignature"></param>
        public void RegisterChange(string previousSignature, string currentSignature)
        {
            // A repeated key keeps only the newest target, so the chain from that key leads
            // wherever the last registration points. An earlier target that is not also a key
            // elsewhere becomes unreachable from that key.
            if (m_changeTable.ContainsKey(previousSignature))
            {
                // The message does not include the key, so the log does not show which signature
                // was overwritten.
                MyLog.Default.WriteLine("This change key is already present in the table and will be overriden.");
                // The indexer is used here because Dictionary.Add would throw ArgumentException on
                // a duplicate key.
                m_changeTable[previousSignature] = currentSignature;
                return;
            }

            // Keys are compared with the dictionary's default ordinal, case-sensitive string
            // comparison. A signature must match exactly, including spaces, parameter names, type
            // spelling and assembly-qualified generic arguments. A null key makes ContainsKey
            // throw ArgumentNullException.
            m_changeTable.Add(previousSignature, currentSignature);
        }

        /// <summary>
        /// Given an old signature this request the referenced function up-to date signature
        /// </summary>
        /// <param name="oldSignature"></param>
        /// <returns></returns>
        public string GetUpToDateSignature(string oldSignature)
        {
            // Starts as null so that a signature with no registered change gives null rather than
            // the input. Callers must treat null as "no change known", not as "the signature is
            // already current".
            string currentSignature = null;

            // This is an old signature, get the latest signature available
            if (!m_changeTable.ContainsKey(oldSignature)) 
                return null;

            // The walk starts from the input, so the result is always a value from the table and
            // never the input itself.
            currentSignature = oldSignature;

            // Follows the chain one hop at a time until a signature has no newer entry. Example:
            // "AddNotification(String message)" maps to "(String message, MyFontEnum font)", which
            // maps to "(String message, MyFontEnum font, Int64 playerId)"; that one is not a key,
            // so it is returned. Registration order does not matter, because each hop is looked up
            // when the method is called. A cycle in the table, such as a signature that maps back
            // to itself or to an earlier link, makes this loop never end.
            while ( m_changeTable.TryGetValue(currentSignature, out var value) )
            {
                currentSignature = value;
            }

            return currentSignature;
        }
    }
}
