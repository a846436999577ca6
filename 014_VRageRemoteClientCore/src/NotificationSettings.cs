/*
 * Plain settings record for one notification rule: a name, a key, a threshold value and whether
 * the rule applies above or below it.
 */
namespace VRage.RemoteClient.Core
{
    public class NotificationSettings
    {
        public string Name { get; set; }
        public string Key { get; set; }
        public double Value { get; set; }
        public Conditions Condition { get; set; }

        /// <summary>
        /// Public parameterless constructor, which XmlSerializer uses to rebuild entries of
        /// RemoteClientConfiguration.Notifications.
        /// </summary>
        public NotificationSettings()
        {

        }   // end constructor

        public enum Conditions
        {
            Above,
            Below,
        }   // end Conditions
    }   // end NotificationSettings
}   // end namespace VRage.RemoteClient.Core
