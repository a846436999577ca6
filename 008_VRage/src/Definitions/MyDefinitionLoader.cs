/*
 * Collects definition object builders, grouped by builder type and then by package, and turns them
 * into definitions. InitAndPostProcess walks the factory's handlers in order. For each handler it
 * merges same-id builders across packages, applies copy-from inheritance, initializes every
 * non-abstract builder into a definition in the set, and hands the results to AfterLoad.
 * m_currentObset and its index are scratch state reused per handler, while the inheritance index
 * lasts until DiscardBuilders. Messages logged while a builder is the logger's context carry that
 * builder's id, path and package.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using VRage.Collections.Concurrent;
using VRage.Components;
using VRage.Engine;
using VRage.FileSystem;
using VRage.Game;
using VRage.Game.Definitions;
using VRage.Logging;
using VRage.Library.Collections;
using VRage.Library.Utils;
using VRage.ObjectBuilders;
using VRage.ObjectBuilders.Definitions;

namespace VRage.Definitions
{
    public class MyDefinitionLoader
    {
        private readonly ContextualLogger m_logContext;
        private NamedLogger m_logger;
        /// <summary>
        /// Both loggers share one ContextualLogger over the parent's target, and m_logger is the
        /// one whose Context is set to the builder being processed.
        /// </summary>
        public MyDefinitionLoader(in NamedLogger parent)
        {
            m_logContext = new ContextualLogger(parent.Target);
            m_logger = new NamedLogger(in parent, "", m_logContext);
        }


        /// <summary>
        /// Object builders for known entries, built from multiple ModState.Builders. The key is the requested ObjectBuilder type. Builders are sorted in the way they should be merged to
        /// produce the correct state.
        /// </summary>
        private readonly MyConcurrentDictionary<Type, MyConcurrentSortedDictionary<IApplicationPackage, MyConcurrentList<MyObjectBuilder_DefinitionBase>>> m_modObjectBuilders = new MyConcurrentDictionary<Type, MyConcurrentSortedDictionary<IApplicationPackage, MyConcurrentList<MyObjectBuilder_DefinitionBase>>>();

        /// <summary>
        /// Current set of builders we are working on. To accomodate copying definitions, this is a stateful thing, an index for fast lookup.
        /// </summary>
        private readonly Dictionary<MyDefinitionId, int> m_currentObsetIdex = new Dictionary<MyDefinitionId, int>();
        /// <summary>
        /// Builders of the handler currently being processed, one entry per id once MergeBuilders
        /// has run; the caller clears it after each handler.
        /// </summary>
        private readonly List<MyObjectBuilder_DefinitionBase> m_currentObset = new List<MyObjectBuilder_DefinitionBase>();

        /// <summary>
        /// For each definition group, the newest builder per id seen by ResolveInheritance. It
        /// outlives a single handler, so a copy can name a source handled earlier in the same
        /// group.
        /// </summary>
        private readonly Dictionary<Type, Dictionary<MyDefinitionId, MyObjectBuilder_DefinitionBase>> m_processedBuilders = new Dictionary<Type, Dictionary<MyDefinitionId, MyObjectBuilder_DefinitionBase>>();

        /// <summary>
        /// Opens the file, passes it through UnwrapGZip and deserializes it as
        /// MyObjectBuilder_Definitions XML. Any step yielding null ends in an exception naming the
        /// path, and a file without a definitions list adds nothing.
        /// </summary>
        public void LoadFile(IApplicationPackage context, string path)
        {
            MyObjectBuilder_Definitions def = null;
            using(Stream stream = MyFileSystem.OpenRead(path))
            {
                if (stream != null)
                {
                    using (Stream unwrapped = stream.UnwrapGZip())
                    {
                        if (unwrapped != null)
                        {
                            MyObjectBuilderSerializer.DeserializeXML(unwrapped, out MyObjectBuilder_Base obj, typeof(MyObjectBuilder_Definitions));
                            def = obj as MyObjectBuilder_Definitions;
                        }
                    }
                }
            }
            if(def == null)
                throw new Exception($"Error while reading \"{path}\"");

            if(def.Definitions != null)
            {
                AddObjectBuilders(context, def.Definitions);
            }
        }

        /// <summary>
        /// A null package throws, a null sequence is ignored, and builders with a null id are
        /// logged and dropped. Per-package lists are ordered by MyModContext.LoadOrderComparer,
        /// which later decides merge order.
        /// </summary>
        public void AddObjectBuilders(IApplicationPackage context, IEnumerable<MyObjectBuilder_DefinitionBase> definitions)
        {
            if(context == null)
                throw new ArgumentNullException(nameof(context));

            if (definitions == null)
                return;

            foreach (var ob in definitions)
            {
                ob.Package = context;
                // With the builder as context, the ContextualLogger prefixes each message with its
                // id, path and package; the package is stamped first so it shows there too.
                m_logger.Context = ob;
                if (ob.Id.IsNull())
                {
                    m_logger.Error("Definition does not have a valid id.");
                    continue;
                }
                // The runtime type is the key, so a builder is only found later by a handler whose
                // ObjectBuilderType is exactly this type.
                var type = ob.GetType();
                if(!m_modObjectBuilders.TryGetValue(type, out MyConcurrentSortedDictionary<IApplicationPackage, MyConcurrentList<MyObjectBuilder_DefinitionBase>> mod))
                {
                    mod = new MyConcurrentSortedDictionary<IApplicationPackage, MyConcurrentList<MyObjectBuilder_DefinitionBase>>(MyModContext.LoadOrderComparer);
                    // If another thread inserted the key between TryGetValue and TryAdd, the
                    // stored collection is adopted, so builders never end up split across two
                    // lists.
                    if (!m_modObjectBuilders.TryAdd(type, mod))
                    {
                        mod = m_modObjectBuilders[type];
                    }
                }
                if(!mod.TryGetValue(context, out MyConcurrentList<MyObjectBuilder_DefinitionBase> obs))
                {
                    obs = new MyConcurrentList<MyObjectBuilder_DefinitionBase>();
                    if(!mod.TryAdd(context, obs))
                    {
                        obs = mod[context];
                    }
                }
                obs.Add(ob);
            }
            m_logger.Context = null;
        }

        /// <summary>
        /// Handlers run in the factory's list order, and each BeforeLoad runs before any of that
        /// handler's definitions are created. Builder storage is released at the end, so builders
        /// must be added again before another run.
        /// </summary>
        public void InitAndPostProcess(MyDefinitionSet set)
        {
            MyDefinitionFactory factory = MyDefinitionFactory.Get();
            // Routes definition logging through the same contextual filter.
            MyDefinitionBase.SetLog(m_logContext);

            List<MyDefinitionHandler> handlers = factory.DefinitionHandlers;
            List<MyDefinitionBase> afterLoadTemp = new List<MyDefinitionBase>();
            List<MyObjectBuilder_DefinitionBase> currentObset = m_currentObset;

            for (int i = 0; i < handlers.Count; i++)
            {
                var handler = handlers[i];
                var key = handler.Attribute.ObjectBuilderType;

                if (handler.HasBeforeLoad)
                {
                    handler.BeforeLoad(set);
                }

                /* Process files found in each mod. */
                if (m_modObjectBuilders.TryGetValue(key, out MyConcurrentSortedDictionary<IApplicationPackage, MyConcurrentList<MyObjectBuilder_DefinitionBase>> modBuilders))
                {
                    // After these two calls m_currentObset holds one builder per id, with
                    // overrides and copy-from merges applied.
                    MergeBuilders(handler, modBuilders, m_currentObset);
                    ResolveInheritance(handler, m_currentObset);

                    /* Process them. Skip abstract definitions. */
                    for (int j = 0; j < m_currentObset.Count; j++)
                    {
                        var builder = currentObset[j];
                        // Abstract builders stay available as copy sources but produce no
                        // definition.
                        if (builder.Abstract)
                            continue;
                        var def = factory.CreateInstance(builder.TypeId, false);

                        m_logger.Context = builder;
                        // An InitializationException is logged as an error and any other exception
                        // as critical. Either way the definition is skipped, so it is neither
                        // added to the set nor passed to AfterLoad.
                        try
                        {
                            def.Init(builder, builder.Package);
                        }
                        catch (InitializationException ex)
                        {
                            m_logger.Error(ex.Message);
                            continue;
                        }
                        catch (Exception ex)
                        {
                            m_logger.Critical(ex.Message);
                            continue;
                        }

                        if (handler.HasAfterLoad)
                        {
                            afterLoadTemp.Add(def);
                        }
                        set.AddOrReplaceDefinition(def);
                    }

                    /* Notify the definition type of whatever they are now holding. */
                    if (handler.HasAfterLoad)
                    {
                        // AfterLoad receives only this handler's successfully initialized
                        // definitions; the list is reused, so it is cleared right after.
                        handler.AfterLoad(set, afterLoadTemp);
                        afterLoadTemp.Clear();
                    }

                    // Clearing here keeps the next handler from seeing these builders.
                    m_currentObset.Clear();
                }
            }

            /* Discard builder memory structures, they are no longer needed. */
            DiscardBuilders();

            m_logger.Context = null;
        }
        /// <summary>
        /// Discard all builders here. Builders can hold a lot of memory, if they are kept alive. e.g. see blueprints.
        /// </summary>
        public void DiscardBuilders()
        {
            foreach(var sorted in m_modObjectBuilders.Values)
            {
                foreach(var buildreList in sorted.Values)
                {
                    buildreList.Clear();
                }
                sorted.Clear();
            }
            m_modObjectBuilders.Clear();

            // m_processedBuilders is reset only here, so copy sources stay visible across handlers
            // of one run.
            foreach(var index in m_processedBuilders.Values)
            {
                index.Clear();
            }
            m_processedBuilders.Clear();
        }

        /// <summary>
        /// Packages are visited in their load order, and builders within a package in insertion
        /// order. A new id is appended, and a repeated id from another package is replaced in place
        /// by HandleOverride(existing, newer). For example, if packages A and then B define X, X
        /// from A goes to index 0, then HandleOverride(X_A, X_B) takes index 0.
        /// </summary>
        private void MergeBuilders(MyDefinitionHandler handler, MyConcurrentSortedDictionary<IApplicationPackage, MyConcurrentList<MyObjectBuilder_DefinitionBase>> modBuilders, List<MyObjectBuilder_DefinitionBase> merged)
        {
            var currentIndex = m_currentObsetIdex;
            foreach (var buildersInMod in modBuilders.Values)
            {
                for (int k = 0; k < buildersInMod.Count; k++)
                {
                    var newBuilder = buildersInMod[k];
                    if (currentIndex.TryGetValue(newBuilder.Id, out int ind))
                    {
                        /* There is already a definition with this name. Start merging. */
                        var original = merged[ind];
                        // A repeated id from the same package keeps the first builder and logs the
                        // later one.
                        if (original.Package == newBuilder.Package)
                        {
                            /* Same package should not have duplicate entries, but they can be skipped rather than work on. */
                            m_logger.Context = newBuilder;
                            m_logger.Error($"Duplicate entries for definition {newBuilder.Id} in {original.Package}.");
                            continue;
                        }

                        // The newer builder's DefinitionPath is reapplied to the override result,
                        // so logs name the file that last changed the definition.
                        string path = newBuilder.DefinitionPath;
                        newBuilder = handler.HandleOverride(merged[ind], newBuilder);
                        merged[ind] = newBuilder;
                        newBuilder.DefinitionPath = path;
                    }
                    else
                    {
                        /* New ID, just register the index. */
                        currentIndex[newBuilder.Id] = merged.Count;
                        merged.Add(newBuilder);
                    }

                }
            }

            // The id index lives for one call only; merged itself is cleared by the caller.
            currentIndex.Clear();
            m_logger.Context = null;
        }

        /// <summary>
        /// Indexes the current builders, sorts them topologically on their copy-from links, and
        /// drops missing links and cycles. Each builder that still copies is then replaced by a
        /// clone merged with its source.
        /// </summary>
        private void ResolveInheritance(MyDefinitionHandler handler, List<MyObjectBuilder_DefinitionBase> currentObset)
        {
            // Handlers whose produced types share a definition group share one index.
            Type rootType = MyDefinitionFactory.Get().GetDefinitionGroup(handler.Attribute.ProducedType);
            if (!m_processedBuilders.TryGetValue(rootType, out Dictionary<MyDefinitionId, MyObjectBuilder_DefinitionBase> builderIndex))
            {
                builderIndex = m_processedBuilders[rootType] = new Dictionary<MyDefinitionId, MyObjectBuilder_DefinitionBase>(MyDefinitionId.Comparer);
            }
            bool hasRequests = false;
            foreach (var builder in currentObset)
            {
                if (builder.CopyFrom.HasValue)
                {
                    hasRequests = true;
                }
                builderIndex[builder.Id] = builder;
            }
            if (!hasRequests) return;

            // The dependency function returns the single source a builder copies from, or null
            // when it has none or the link is rejected.
            SortUtil.TopologicalSort(currentObset, ob =>
            {
                // copyforge, get the copy
                if (!ob.CopyFrom.HasValue)
                {
                    return null;
                }
                SerializableDefinitionId copyFrom = ob.CopyFrom.Value;

                /* This could be a dependency. Else it is lost. */
                m_logger.Context = ob;
                // Only builders already indexed, from this handler or an earlier one in the group,
                // can be found. An unknown source clears CopyFrom, so the merge loop skips the
                // builder.
                if (!builderIndex.TryGetValue((MyDefinitionId)copyFrom, out MyObjectBuilder_DefinitionBase source))
                {
                    m_logger.Error($"Definition {ob.Id} wants to inherit from def {copyFrom}, but the later is not loaded yet or does not exist.");
                    ob.CopyFrom = default(SerializableDefinitionId?);
                    return null;
                }

                // The source's runtime type must be the copy's type or a base of it, or the link
                // is logged and not used as a dependency.
                if(!source.GetType().IsInstanceOfType(ob))
                {
                    m_logger.Error($"Definition {ob} wants to inherit from {source} which is not of the same or a parent type.");
                    return null;
                }

                // We only have one relation, so return a list with just one entry.
                return new MyObjectBuilder_DefinitionBase[1] { source };
            }, cycle =>
            {
                // cycle detection, delete CopyForge from everyone and clear the cycle
                var cycleList = cycle.ToList();
                // Every member of the cycle loses CopyFrom, so none of them is merged below, and
                // the whole chain is reported in one error logged against the last member.
                m_logger.Context = cycleList.Last();
                string items = string.Join("\n", cycleList.Select(x => x.Id));
                m_logger.Error($"Found cycle while processing a definition copy chain. All copies in the chain will be ignored. Objects involved in the chain:\n{items}");
                cycleList.ForEach(x => x.CopyFrom = default(SerializableDefinitionId?));
                return true;
            });

            // Actually merge now.
            for (int i = 0; i < currentObset.Count; i++)
            {
                var current = currentObset[i];
                MyObjectBuilder_DefinitionBase source;
                if(current.CopyFrom.HasValue && builderIndex.TryGetValue(current.CopyFrom.Value, out source))
                {
                    // The clone, not the registered builder, receives the merged values, and the
                    // source's own handler does the merge in the builder's CopyMode.
                    MyObjectBuilder_DefinitionBase ob = (MyObjectBuilder_DefinitionBase)current.Clone();
                    var handlerForType = MyDefinitionFactory.Get().GetHandler(source.TypeId);
                    object temp = ob;
                    handlerForType.Merger.Merge(source, ref temp, current.CopyMode);
                    currentObset[i] = ob;
                    // A later copy of this builder then reads the merged version.
                    builderIndex[ob.Id] = ob;
                }
            }
        }

        /// <summary>
        /// Lets every handler unload from the set, then clears the builder storage and the scratch
        /// list and index.
        /// </summary>
        public void Unload(MyDefinitionSet definitions)
        {
            foreach(var handler in MyDefinitionFactory.Get().DefinitionHandlers)
            {
                handler.Unload(definitions);
            }

            m_modObjectBuilders.Clear();
            m_currentObset.Clear();
            m_currentObsetIdex.Clear();
        }

        /// <summary>
        /// Logger with a message context. The context is an error or warning message prepended with info.
        /// </summary>
        private class ContextualLogger : FilterLogger
        {
            public ContextualLogger(ILogger mainLog) : base(mainLog)
            { }

            /// <summary>
            /// Wraps the message in a LogMessage only when the context is a definition builder;
            /// returning true lets every message through, wrapped or not.
            /// </summary>
            protected override bool Filter(in NamedLogger source, ref LogSeverity severity, ref object message)
            {
                switch(source.Context)
                {
                    case MyObjectBuilder_DefinitionBase def:
                        message = new LogMessage(def.Id, def.DefinitionPath, def.Package, message);
                        break;
                }
                return true;
            }
        }

        /// <summary>
        /// The <see cref="ToString()"/> of this message will concatenate the message and some contextual info, that is the Def attributed.
        /// </summary>
        [Serializable]
        public class LogMessage : IFormattable
        {
            public SerializableDefinitionId Id;
            public string DefinitionPath;
            public IApplicationPackage Package;
            public object UserMessage;
            public LogMessage()
            {}
            public LogMessage(SerializableDefinitionId id, string definitionPath, IApplicationPackage package, object userMessage)
            {
                Id = id;
                DefinitionPath = definitionPath;
                Package = package;
                UserMessage = userMessage;
            }

            public override string ToString()
            {
                return ToString(null, CultureInfo.InvariantCulture);
            }

            public string ToString(string format, IFormatProvider formatProvider)
            {
                // The user message goes on its own line after the id, path and package name, and a
                // null package prints as an empty name.
                return string.Format(formatProvider, "While processing definition {0}, last modified in {1} by {2}: \n{3}", Id, DefinitionPath, Package?.Name, UserMessage);
            }
        }
    }
}
