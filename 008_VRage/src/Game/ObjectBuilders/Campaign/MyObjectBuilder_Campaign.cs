/*
 * Plain data for a scenario file. Each state machine node points to a save file, and transitions
 * link nodes through their From and To names.
 */
using System.Collections.Generic;
using VRage.ObjectBuilders;

namespace VRage.Game.ObjectBuilders.Campaign
{
    // A scenario (.scf): its missions as a state machine over worlds, and its description.

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_Campaign : MyObjectBuilder_Base
    {
        public MyObjectBuilder_CampaignSM StateMachine;
        public string Name;
        public string Description;
        public string ImagePath;
        public bool IsMultiplayer;
        public string Difficulty;
        public string DescriptionLocalizationFile;
        public List<string> LocalizationPaths = new List<string>();
        public List<string> LocalizationLanguages = new List<string>();
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_CampaignSM : MyObjectBuilder_Base
    {
        public MyObjectBuilder_CampaignSMNode[] Nodes;
        public MyObjectBuilder_CampaignSMTransition[] Transitions;
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_CampaignSMNode : MyObjectBuilder_Base
    {
        public string Name;
        public string SaveFilePath;
        public SerializableVector2 Location;
    }

    [MyObjectBuilderDefinition]
    public class MyObjectBuilder_CampaignSMTransition : MyObjectBuilder_Base
    {
        /// <summary>
        /// From and To hold node Name values, so renaming a node means updating every transition
        /// that names it.
        /// </summary>
        public string From;
        public string To;
        public string Name;
    }
}
