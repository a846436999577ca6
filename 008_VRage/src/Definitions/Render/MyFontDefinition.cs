/*
 * Loads font definitions and registers their fonts with the renderer. The handler adds a built-in
 * Debug font before the definitions load. Afterwards it chooses a default font if none was marked
 * and registers each font whose file exists under the content path. Debug and DefaultDefinition
 * are static, so both outlive a single load and are shared by all fonts. A headless renderer skips
 * font creation entirely.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using VRageRender;
using VRage.Game.ModAPI;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Components;
using VRage.Game.ObjectBuilders.Definitions.GUI;

namespace VRage.Definitions.Render
{
    [MyDefinitionType(typeof(MyObjectBuilder_FontDefinition), typeof(Handler))]
    public class MyFontDefinition : MyDefinitionBase
    {
        public string Path { get; private set; }
        public MyFont Font { get; private set; }
        /// <summary>
        /// Set from the builder, or forced to true by the handler when no font was marked default.
        /// </summary>
        public bool Default;

        public static MyFontDefinition Debug { get; private set; }
        /// <summary>
        /// The most recently initialized definition marked Default wins. Once set, AfterLoad leaves
        /// it as it is.
        /// </summary>
        public static MyFontDefinition DefaultDefinition { get; private set; }


        public MyFontDefinition()
        { }

        protected override void Init(MyObjectBuilder_DefinitionBase builder)
        {
            base.Init(builder);

            var fontBuilder = (MyObjectBuilder_FontDefinition) builder;
            Path = fontBuilder.Font;

            try
            {
                Font = new MyFont(Path, 1);
            }
            catch (Exception ex)
            {
                // Without a renderer a bad font file is tolerated: Init returns early with Font
                // null and Default left unchanged.
                if (!MyRenderProxy.Headless)
                    throw new InitializationException(ex);

                return;
            }

            Default = fontBuilder.Default;

            if (Default)
                DefaultDefinition = this;
        }

        private class Handler : MyDefinitionHandler
        {
            public override void BeforeLoad(MyDefinitionSet set)
            {
                // The Debug font is neither created nor added in headless mode.
                if (MyRenderProxy.Headless) //in dedicated server, we don't need to create any fonts
                    return;

                CreateDebugFontDefinition();

                // Registration only happens when the file exists, but Init above has already built
                // the MyFont from the same path.
                if (CheckPath(Debug.Path))
                    MyRenderProxy.CreateFont(Debug.Id.SubtypeId, Debug.Path, true, false);

                // Added to the set even when its file was missing and the renderer never received
                // it.
                set.AddDefinition(Debug);
            }

            public override void AfterLoad(MyDefinitionSet set, List<MyDefinitionBase> definitions)
            {
                //If no default definition exists yet, add one from the loaded definitions
                if(DefaultDefinition == null)
                {
                    //If some fonts are loaded, set the first one as default
                    if(definitions.Count > 0)
                    {
                        MyFontDefinition font = (MyFontDefinition)definitions[0];
                        font.Default = true;
                        DefaultDefinition = font;
                    }
                    else
                    {
                        DefaultDefinition = Debug;
                    }
                    
                }

                // Every entry is cast to MyFontDefinition, so the handler expects only font
                // definitions in this list.
                foreach (MyFontDefinition fontDef in definitions)
                {
                    if (CheckPath(fontDef.Path))
                        MyRenderProxy.CreateFont(fontDef.Id.SubtypeId, fontDef.Path, false, fontDef.Default);
                }
            }

            void CreateDebugFontDefinition()
            {
                // Package is set on the instance before Init so the Debug font belongs to the base
                // game.
                var tmpdef = new MyFontDefinition() { Package = MyModContext.BaseGame };
                tmpdef.Init(new MyObjectBuilder_FontDefinition()
                {
                    Enabled = true,
                    Default = false,
                    Package = MyModContext.BaseGame,
                    Id = new VRage.ObjectBuilders.SerializableDefinitionId(typeof(MyObjectBuilder_FontDefinition), "Debug"),
                    SubtypeName = "Debug",
                    Font = @"Fonts\Debug\Debug.fnt"
                });
                Debug = tmpdef;
            }

            bool CheckPath(string fontPath)
            {
                // Paths are relative to the content folder, e.g. the Debug font is looked up at
                // its Fonts subpath under ContentPath.
                return System.IO.File.Exists(System.IO.Path.Combine(VRage.FileSystem.MyFileSystem.ContentPath, fontPath));
            }
        }
    }

}
