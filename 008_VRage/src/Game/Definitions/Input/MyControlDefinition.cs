/*
 * Defines input control definitions, each carrying a category and primary and secondary shortcuts
 * read from its builder, plus an empty category definition type that controls depend on. Once a
 * definition set loads, the Handler reloads game input data for the ids of all definition
 * contexts. Init replaces invalid shortcuts with MyShortcut.Empty, and GetObjectBuilder writes a
 * shortcut back only when it is valid.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VRage.Game.Definitions.Input;
using VRage.Game.ObjectBuilders.Definitions.Input;
using VRage.Input;
using VRage.Input.Definitions;
using VRage.Utils;
using Static = VRage.Input.MyGameInput;
using SInput = VRage.Game.ObjectBuilders.Definitions.Input;
using DerivedInput = VRage.Input.Definitions;
using VRage.Game.ObjectBuilders;
using System.Xml.Serialization;
using System.ComponentModel;
using VRage.Components;

namespace VRage.Game.Definitions.Input
{
    [MyDefinitionType(typeof(MyObjectBuilder_ControlDefinition), typeof(Handler))]
    [MyDependency(typeof(MyControlCategoryDefinition))]
    public class MyControlDefinition : MyVisualDefinitionBase
    {
        public MyStringHash CategoryId;

        public class Handler : MyDefinitionHandler
        {
            public override void AfterLoad(MyDefinitionSet set, List<MyDefinitionBase> definitions)
            {
				// The definitions list is not used here. Context ids are collected into a HashSet,
				// so a repeated id is passed only once.
				Static.LoadData(new HashSet<string>(MyDefinitionManager.Static.Contexts.Select(x => x.Id)));
            }
        }

		/// <summary>
		/// This is action id, it relates to action in control definition
		/// and then to bound actions
		/// </summary>
		public MyStringHash ActionId { get { return Id.SubtypeId; } }
        public VRage.Input.Input.MyShortcut Primary { get; set; }
		public VRage.Input.Input.MyShortcut Secondary { get; set; }

		protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var cb = builder as MyObjectBuilder_ControlDefinition;
            // A builder of another type ends Init after the base setup, leaving CategoryId at its
            // default and both shortcuts unset.
            if (cb == null)
                return;

            CategoryId = MyStringHash.GetOrCompute(cb.Category);
			Primary = cb.Primary;
			Secondary = cb.Secondary;

			if(!Primary.IsValid())
				Primary = VRage.Input.Input.MyShortcut.Empty;

			if(!Secondary.IsValid())
				Secondary = VRage.Input.Input.MyShortcut.Empty;
        }

        public override MyObjectBuilder_DefinitionBase GetObjectBuilder()
        {
            // An invalid shortcut is not written, so the builder keeps whatever value
            // base.GetObjectBuilder left in that field.
            var cb = (MyObjectBuilder_ControlDefinition)base.GetObjectBuilder();
            cb.Category = CategoryId.String;
            if (Primary.IsValid())
            {
                cb.Primary = Primary;
            }
            if (Secondary.IsValid())
            {
                cb.Secondary = Secondary;
            }
            return cb;
        }
    }

    [MyDefinitionType(typeof(MyObjectBuilder_ControlCategoryDefinition))]
    public class MyControlCategoryDefinition : MyVisualDefinitionBase
    {

    }
}
