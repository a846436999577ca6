/*
 * Groups a list of file names, a string-to-list map and a path; every field starts null.
 */
using System.Collections.Generic;

namespace ModelBuilderPlugin.Diagnostics
{
    class WorkArguments
    {
        public List<string> XmlDefinitionFiles;
        public Dictionary<string, List<string>> ContentHashSet;
        public string ContentPath;

        public WorkArguments()
        {
        }
    }
}
