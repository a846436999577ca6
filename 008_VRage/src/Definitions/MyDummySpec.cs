/*
 * Splits a dummy reference of the form "subpart:name" into its two parts, and ToString joins them
 * back the same way.
 */
namespace VRage.Definitions
{
    using VRage.Logging;

    public struct MyDummySpec
    {
        public string Name;
        public string SubpartName;

        public MyDummySpec(string name)
        {
            string[] strArray = name.Split(new char[] { ':' });
            // More than one colon logs an error and keeps the whole text as Name with no subpart.
            if (strArray.Length > 2)
            {
                MyLogExtensions.Error(MyLog.Default, "Invalid dummy specification.");
                this.Name = name;
                this.SubpartName = null;
            }
            else if (strArray.Length == 2)
            {
                // For "a:b", SubpartName is "a" and Name is "b", so ToString gives back "a:b".
                this.Name = strArray[1];
                this.SubpartName = strArray[0];
            }
            else
            {
                this.Name = strArray[0];
                this.SubpartName = null;
            }
        }

        public override string ToString()
        {
            if (this.SubpartName == null)
            {
                return this.Name;
            }
            return string.Format("{0}:{1}", this.SubpartName, this.Name);
        }
    }
}
