/*
 * Groups a list of DefinitionFileInfo records with a string-to-list map; both fields start null.
 */
using System.Collections.Generic;

namespace ModelBuilderPlugin.Diagnostics
{
    class WorkResult
    {
        public List<DefinitionFileInfo> DefinitionInfos;
        public Dictionary<string, List<string>> LeftContentFiles;

        public WorkResult()
        {
        }
    }
}
