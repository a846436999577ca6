/*
 * Holds a description and a list of test names and stores them as XML: Save serializes the whole
 * object to a file, and FromFile reads a new instance back from one.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;
using TestingTool.Properties;

namespace TestingTool
{
    public class BatchTest
    {
        public string Description;
        public List<string> Tests;

        /// <summary>
        /// XmlSerializer needs this parameterless constructor, which also leaves Tests as an empty
        /// list rather than null.
        /// </summary>
        public BatchTest()
        {
            Tests = new List<string>();
        }

        public void Save(string filename)
        {
            XmlSerializer serializer = new XmlSerializer(typeof(BatchTest));
            using (TextWriter stream = new StreamWriter(filename))
            {
                serializer.Serialize(stream, this);
            }
        }

        public static BatchTest FromFile(string filename)
        {
            using (StreamReader stream = new StreamReader(filename))
            {
                XmlSerializer deserializer = new XmlSerializer(typeof(BatchTest));
                return (BatchTest)deserializer.Deserialize(stream);
            }
        }
    }
}
