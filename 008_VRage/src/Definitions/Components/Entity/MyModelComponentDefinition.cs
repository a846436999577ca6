/*
 * Describes an entity's model: size, mass, volume, model path, colour shift, icons, physical
 * material, display name and description. A name or description that starts with "DisplayName_" or
 * "Description_" is stored as a string id and resolved through MyTexts when read; any other value
 * is kept as literal text. GetObjectBuilder writes back size, mass, model, volume and physical
 * material, and reverses the volume scaling that Init applies.
 */
using System;
using System.Linq;
using ObjectBuilders.Definitions;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions.Components;
using VRage.Utils;
using VRageMath;

namespace VRage.Definitions.Components.Entity
{
    [MyDefinitionType(typeof(MyObjectBuilder_ModelComponentDefinition))]
    public class MyModelComponentDefinition : MyEntityComponentDefinition
    {
        public Vector3 Size;
        public float Mass;
        public float Volume;
        public string Model;

        public Vector3? Colorshift { get; private set; }
        public MyStringId? DisplayNameEnum;
        public MyStringId? DescriptionEnum;
        public string DisplayNameString;
        public string DescriptionString;
        public string[] Icons;

        /// <summary>
        /// Returns the localized text when a string id was stored; otherwise returns the literal
        /// DisplayNameString, which may be null.
        /// </summary>
        public virtual string DisplayNameText
        {
            get
            {
                if (DisplayNameEnum.HasValue)
                    return MyTexts.GetString(DisplayNameEnum.Value);

                return DisplayNameString;
            }
        }

        /// <summary>
        /// Same rule as DisplayNameText: the localized text for a stored id, otherwise the literal
        /// string, which may be null.
        /// </summary>
        public virtual string DescriptionText
        {
            get
            {
                if (DescriptionEnum.HasValue)
                    return MyTexts.GetString(DescriptionEnum.Value);

                return DescriptionString;
            }
        }

        public MyStringHash? PhysicalMaterial { get; private set; }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);
            
            var modelBuilder = builder as MyObjectBuilder_ModelComponentDefinition;

            // Icons are copied into a new string array; null stays null.
            Icons = modelBuilder.Icons == null ? null : modelBuilder.Icons.Select(x => (string)x).ToArray();
            // Only the exact prefix "DisplayName_" marks a localization key. For example,
            // "DisplayName_Item" becomes a string id, while "Item" stays literal text. A null name
            // goes to the literal branch.
            if (modelBuilder.DisplayName != null && modelBuilder.DisplayName.StartsWith("DisplayName_"))
                DisplayNameEnum = MyStringId.GetOrCompute(modelBuilder.DisplayName);
            else
                DisplayNameString = modelBuilder.DisplayName;

            if (modelBuilder.Description != null && modelBuilder.Description.StartsWith("Description_"))
                DescriptionEnum = MyStringId.GetOrCompute(modelBuilder.Description);
            else
                DescriptionString = modelBuilder.Description;
            // An explicit Volume is divided by 1000, so 500 becomes 0.5. Without one, the volume
            // of Size is used, so a Size of (1,2,3) gives 6.
            Size = modelBuilder.Size;
            Mass = modelBuilder.Mass;
            Model = modelBuilder.Model;
            Volume = (modelBuilder.Volume.HasValue ? modelBuilder.Volume.Value / 1000 : modelBuilder.Size.Volume);
            Colorshift = modelBuilder.ColorshiftHSV;
            // A null, empty or whitespace material leaves PhysicalMaterial unset (null).
            if (!String.IsNullOrWhiteSpace(modelBuilder.PhysicalMaterial))
            {
                this.PhysicalMaterial = MyStringHash.GetOrCompute(modelBuilder.PhysicalMaterial);
            }
        }

        public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            var panelBuilder = (MyObjectBuilder_ModelComponentDefinition)base.GetObjectBuilder();

            panelBuilder.Size = Size;
            panelBuilder.Mass = Mass;
            panelBuilder.Model = Model;
            // Multiplying by 1000 reverses the division in Init, so a stored 0.5 is written out as
            // 500.
            panelBuilder.Volume = Volume * 1000;
            if (PhysicalMaterial.HasValue)
            {
                panelBuilder.PhysicalMaterial = PhysicalMaterial.Value.String;
            }
            return panelBuilder;
        }
    }
}
