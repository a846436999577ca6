/*
 * Collects, for one definition file, a set of property names, each mapped to a list of string
 * values. AddProp must register a name before AddValue can append to it. ToString prints only the
 * properties that have at least one value, under the file name.
 */
using System;
using System.Collections.Generic;
using System.Text;

namespace ModelBuilderPlugin.Diagnostics
{
    class DefinitionFileInfo
    {
        public string FileName { get; private set; }
        Dictionary<string, List<string>> m_propToValues = new Dictionary<string, List<string>>();

        internal DefinitionFileInfo(string fileName)
        {
            FileName = fileName;
        }

        public void AddProp(string propName)
        {
            // Adding a name that is already registered does nothing, so values collected for it
            // are kept.
            if(m_propToValues.ContainsKey(propName))
                return;

            m_propToValues.Add(propName, new List<string>());
        }

        public bool AddValue(string propName, string path)
        {
            // AddValue never creates a list: an unregistered name throws. Every call that does not
            // throw returns true.
            if (!m_propToValues.ContainsKey(propName))
                throw new KeyNotFoundException();

            m_propToValues[propName].Add(path);

            return true;
        }

        public bool ContainsProp(string propName)
        {
            return m_propToValues.ContainsKey(propName);
        }

        /// <summary>
        /// The number of unique properties containing file paths
        /// </summary>
        public int PropCount()
        {
            return m_propToValues.Count;
        }

        public override string ToString()
        {
            StringBuilder output = new StringBuilder();
            foreach (var kvp in m_propToValues)
            {
                // Properties with no values are left out, so if no property has values the result
                // is an empty string.
                if(kvp.Value.Count <= 0)
                    continue;

                // The file name is written again before each property, so two filled properties
                // give two FileName headers.
                output.AppendLine(FileName);
                output.AppendLine("  " + kvp.Key);

                foreach (var value in kvp.Value)
                {
                    output.AppendLine("    " + value);
                }

                output.AppendLine();
            }

            return output.ToString();
        }
    }
}
