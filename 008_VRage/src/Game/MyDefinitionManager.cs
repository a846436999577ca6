/*
 * Exposes the definition store through the static Static instance and a shared static Loader.
 * Callers hand object builders to the Loader. InitDefinitions has the Loader build and
 * post-process them into DefinitionSet, and UnloadData reverses that and empties the set. The
 * static Get, TryGet, Contains and GetOfType helpers all read Static.DefinitionSet, so Static must
 * be assigned before any of them run. A concrete subclass supplies GetLoadingSet.
 */
using VRage.FileSystem;
using VRage;
using System.Collections.Generic;
using VRage.Game.Definitions;
using VRage.Serialization;
using System.Xml.Serialization;
using System.Collections;
using VRage.ObjectBuilders;
using VRage.Scripting;
using VRage.Utils;
using VRage.Factory;
using VRage.Collections;
using VRage.Definitions;
using VRage.Engine;
using VRage.Logging;
using Path = System.IO.Path;

namespace VRage.Game
{
    [PreloadRequired]
    [MyFactorable(typeof(MyDefinitionFactory))]
    public abstract class MyDefinitionManager
    {
        public static MyDefinitionManager Static;

        public MyDefinitionSet DefinitionSet = new MyDefinitionSet();
        protected readonly List<MyModContext> ModContexts = new List<MyModContext>();
        public ListReader<MyModContext> Contexts => ModContexts;

        /// <summary>
        /// A new NamedLogger is built on every read.
        /// </summary>
        public static NamedLogger Log => new NamedLogger("Definitions", MyLog.Default);

        static MyDefinitionManager()
        {
            // Loader is created once, when the type is first used, and every manager instance
            // shares it.
            var log = Log;
            Loader = new MyDefinitionLoader(in log);
        }

        public static readonly MyDefinitionLoader Loader;

        public void AddObjectBuilders(IApplicationPackage context, MyObjectBuilder_DefinitionBase[] defs)
        {
            // A null array is ignored here. The enumerable overload passes its argument on without
            // a check.
            if (defs != null)
            {
                Loader.AddObjectBuilders(context, defs);
            }
        }

        public void AddObjectBuilders(IApplicationPackage context, IEnumerable<MyObjectBuilder_DefinitionBase> defs)
        {
            Loader.AddObjectBuilders(context, defs);
        }

        public void InitDefinitions() => Loader.InitAndPostProcess(DefinitionSet);
        public abstract MyDefinitionSet GetLoadingSet();

        public virtual void UnloadData()
        {
            // The loader unloads the set before the set is cleared.
            Loader.Unload(DefinitionSet);
            DefinitionSet.Clear();
        }

        public static T Get<T>(string subtypeId, bool checkSubtypes = false) where T : MyDefinitionBase
        {
            // The string is hashed with MyStringHash.GetOrCompute. checkSubtypes is passed through
            // to DefinitionSet.
            return Static.DefinitionSet.GetDefinition<T>(MyStringHash.GetOrCompute(subtypeId), checkSubtypes);
        }

        public static T Get<T>(MyStringHash subtypeId, bool checkSubtypes = false) where T : MyDefinitionBase
        {
            return Static.DefinitionSet.GetDefinition<T>(subtypeId, checkSubtypes);
        }
        public static T Get<T>(MyDefinitionId definitionId) where T : MyDefinitionBase
        {
            return Static.DefinitionSet.GetDefinition<T>(definitionId);
        }
        public static bool TryGet<T>(MyDefinitionId definitionId, out T def) where T : MyDefinitionBase
        {
            // Returns true exactly when a definition was found; otherwise def is null.
            return (def = Static.DefinitionSet.GetDefinition<T>(definitionId)) != null;
        }
        public static bool TryGet<T>(MyStringHash subtypeId, out T def) where T : MyDefinitionBase
        {
            return (def = Static.DefinitionSet.GetDefinition<T>(subtypeId)) != null;
        }
        public static bool Contains<T>(MyDefinitionId definitionId) where T : MyDefinitionBase
        {
            return Static.DefinitionSet.ContainsDefinition<T>(definitionId);
        }
        public static bool Contains<T>(MyStringHash subtypeId) where T : MyDefinitionBase
        {
            return Static.DefinitionSet.ContainsDefinition<T>(subtypeId);
        }

        public static IEnumerable<T> GetOfType<T>() where T : MyDefinitionBase => Static.DefinitionSet.GetDefinitions<T>();
    }
}
