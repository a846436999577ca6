/*
 * Loads a session's mods: each workshop item becomes a mod context whose content folder is added
 * to the file system, then each Mod item's C# scripts are compiled, in list order, into one
 * assembly per mod. Compiled assemblies are indexed by context, full name and published id, so
 * later mods can reference earlier ones and AssemblyResolve can find them. UnloadData drops the
 * resolve hook, metadata context and content paths again.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Xml.Serialization;
using VRage.Compiler;
using VRage.Collections;
using VRage.DevConsole;
using VRage.Engine;
using VRage.FileSystem;
using VRage.Game;
using VRage.GameServices;
using VRage.Logging;
using VRage.Meta;
using VRage.Scripting;
using VRage.Profiler;

namespace VRage.Session
{
    public class MyModManager
    {
        /// <summary>
        /// Mods in the order given to Init; this is both the compile order and each context's
        /// index.
        /// </summary>
        private readonly List<MyModContext> m_mods = new List<MyModContext>();
        private readonly Dictionary<string, MyModContext> m_modsByName = new Dictionary<string, MyModContext>();

        /// <summary>
        /// Only mods with a nonzero workshop id land here, and this is how a non-local mod finds
        /// its dependencies' assemblies.
        /// </summary>
        private readonly Dictionary<ulong, Assembly> m_assembliesByModId =
            new Dictionary<ulong, Assembly>();

        /// <summary>
        /// Keyed by Assembly.FullName; it serves AssemblyResolve and is the reference set for local
        /// mods.
        /// </summary>
        private readonly Dictionary<string, Assembly> m_assembliesByName = new Dictionary<string, Assembly>();
        private readonly Dictionary<MyModContext, Assembly> m_assemblyByMod = new Dictionary<MyModContext, Assembly>();
        private readonly List<MyScriptCompiler.Message> m_messages = new List<MyScriptCompiler.Message>();
        /// <summary>
        /// Paths of the temp copies made for the zipped mod now compiling.
        /// </summary>
        private readonly List<string> m_cachedFiles = new List<string>();
        private readonly HashSet<Assembly> m_modAssemblies = new HashSet<Assembly>();

        private NamedLogger m_log;

        /// <summary>
        /// Mods must be registered first, since LoadMods fills the list and content paths that
        /// LoadScripts walks.
        /// </summary>
        public void Init(List<MyWorkshopItem> mods)
        {
            m_log = MyLog.DefaultLogger.WithName("ModManager");
            LoadMods(mods);
            LoadScripts();
        }

        private void LoadScripts()
        {
            ProfilerShort.Begin("MyModManager.LoadData");
            AppDomain.CurrentDomain.AssemblyResolve += CurrentDomainOnAssemblyResolve;
            // The metadata context pushed here is popped in UnloadData; each mod's metadata is
            // loaded in RegisterAssembly, and the batch is finished once all mods are done.
            MyMetadataSystem.PushMetadataContext().RegisterIndexers = false;
            using (var block = m_log.OpenBlock("Loading mods"))
            {
                foreach (var context in m_mods)
                {
                    try
                    {
                        m_log.Info($"Loading mod '{context.Name}'");
                        // A failure in one mod is logged, and loading goes on with the next mod.
                        LoadScripts(context);
                    }
                    catch (Exception e)
                    {
                        m_log.Error($"Loading mod: {context.Name}, exception occurred: {e}\n");
                    }
                }
                MyMetadataSystem.FinishBatch();
                block.SetMessage("Done.");
            }

            ProfilerShort.End();
        }

        public void UnloadData()
        {
            m_assemblyByMod.Clear();
            m_mods.Clear();
            m_modAssemblies.Clear();
            m_modsByName.Clear();
            m_assembliesByName.Clear();
            MyMetadataSystem.PopContext();
            AppDomain.CurrentDomain.AssemblyResolve -= CurrentDomainOnAssemblyResolve;
            MyFileSystem.SetAdditionalContentPaths(null);
        }

        private Assembly CurrentDomainOnAssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly result;
            // Returns null for any name not compiled here, leaving resolution to the runtime's
            // other handlers or failure.
            return m_assembliesByName.TryGetValue(args.Name, out result) ? result : null;
        }

        private void LoadMods(List<MyWorkshopItem> mods)
        {
            if (mods == null || mods.Count == 0)
                return;

            for (int i = 0; i < mods.Count; i++)
            {
                var item = new MyModContext(mods[i], i);
                m_mods.Add(item);
                // Keyed by context Id; a duplicate Id replaces the earlier entry here, while both
                // contexts stay in m_mods.
                m_modsByName[item.Id] = item;
            }
            MyFileSystem.SetAdditionalContentPaths(m_mods.Select(x => x.ContentPath).Where(x => x != null));
        }

        public ListReader<MyModContext> Mods => m_mods;
        public DictionaryReader<MyModContext, Assembly> Assemblies => m_assemblyByMod;

        public List<SerializableModReference> SerializeMods()
        {
            var result = new List<SerializableModReference>(m_mods.Count);
            for (int i = 0; i < m_mods.Count; i++)
            {
                result.Add(m_mods[i]);
            }

            return result;
        }

        public bool TryGetMod(string id, out MyModContext context)
        {
            return m_modsByName.TryGetValue(id, out context);
        }

        public bool TryGetAssembly(MyModContext context, out Assembly modAssembly)
        {
            return m_assemblyByMod.TryGetValue(context, out modAssembly);
        }

        /// <summary>
        /// Null when the mod has no assembly (not a Mod item, no scripts, or a failed compile) or
        /// when the assembly has no type of that name.
        /// </summary>
        public Type GetModType(MyModContext context, string qualifiedTypeName)
        {
            Assembly ass;
            if (!m_assemblyByMod.TryGetValue(context, out ass))
            {
                return null;
            }

            return ass.GetType(qualifiedTypeName);
        }

        public bool IsModAssembly(Assembly assembly)
        {
            return m_modAssemblies.Contains(assembly);
        }

        private void LoadScripts(MyModContext modContext)
        {
            // Only Mod items are compiled; other workshop item types get no assembly.
            if (modContext.WorkshopItem.ItemType != MyWorkshopItemType.Mod)
                return;

            var scriptFolder = Path.Combine(modContext.ContentPath, "Data", "Scripts");
            var scriptFolderAlt = Path.Combine(modContext.ContentPath, "Scripts");
            var isZipped = MyZipFileProvider.IsZipFile(modContext.ContentPath);

            // Both Data/Scripts and Scripts under the content path are searched recursively and
            // merged; with no .cs files in either, nothing is compiled.
            var scriptFilesData = MyFileSystem.GetFiles(scriptFolder, "*.cs", MySearchOption.AllDirectories);
            var scriptFilesAlt = MyFileSystem.GetFiles(scriptFolderAlt, "*.cs", MySearchOption.AllDirectories);
            var scriptFiles = scriptFilesData.Concat(scriptFilesAlt).ToList();

            if (scriptFiles.Count > 0)
            {
                Compile(scriptFiles, isZipped, modContext);
            }
        }

        private void Compile(IEnumerable<string> scriptFiles, bool zipped, MyModContext context)
        {
            IEnumerable<Assembly> assemblies;
            // Local mods reference every mod assembly compiled so far. Others reference only those
            // dependencies that already compiled under a workshop id; missing ones are dropped, so
            // a dependency later in the list is not referenced.
            if (context.WorkshopItem is MyLocalWorkshopItem) //local mod - auto reference all available assemblies
                assemblies = m_assembliesByName.Values;
            else
                assemblies = context.WorkshopItem.Dependencies.Select(x => m_assembliesByModId.GetValueOrDefault(x)).Where(x => x != null);

            // The random GUID makes each compile's name unique; RegisterAssembly adds by full name
            // with Dictionary.Add, which throws on a repeat.
            var assemblyName = $"{context.Name}_{context.Id}_{Guid.NewGuid()}";

            IEnumerable<Script> scripts;

            if (zipped)
            {
                // Zipped content is copied out to a temp folder named after the entry assembly and
                // mod id, and that folder is wiped first.
                var tmp = Path.Combine(Path.GetTempPath(), Assembly.GetEntryAssembly().GetName().Name, context.Id);
                if (Directory.Exists(tmp))
                {
                    Directory.Delete(tmp, true);
                }

                // Each file gets its own numbered subfolder, so files with the same name in
                // different subfolders stay apart.
                foreach (var file in scriptFiles)
                {
                    try
                    {
                        string copyFile = Path.Combine(tmp, m_cachedFiles.Count.ToString(), Path.GetFileName(file));

                        using (var reader = new StreamReader(MyFileSystem.OpenRead(file)))
                            using (var writer = new StreamWriter(MyFileSystem.OpenWrite(copyFile, FileMode.Create)))
                            {
                                writer.Write(reader.ReadToEnd());
                            }

                        m_cachedFiles.Add(copyFile);
                    }
                    catch (Exception e)
                    {
                        // A file that fails to copy is logged and left out, and the remaining
                        // files still compile.
                        MyLog.Default.WriteLine(e);
                        m_log.Error($"Cannot load {Path.GetFileName(file)}: {e}");
                    }
                }

                // This sequence reads m_cachedFiles lazily, so the list must stay filled until the
                // compile below; it is cleared only at the end.
                scripts = m_cachedFiles.Select(file => new Script(file, IlCompiler.UpdateCompatibility(file)));
            }
            else
            {
                scripts = scriptFiles.Select(file => new Script(file, IlCompiler.UpdateCompatibility(file)));
            }

            var result = VRageCore.Instance.GetSystem<MyScriptCompilerSystem>()
                .Compiler
                .Compile(assemblyName,
                    scripts,
                    m_messages,
                    false,
                    assemblies)
                .Result;
            if (result != null)
            {
                RegisterAssembly(context, result);
            }
            else
            {
                m_log.Error($"Compilation of {assemblyName} failed.");
                using (m_log.OpenBlock("Reasons:"))
                {
                    foreach (var message in m_messages)
                    {
                        m_log.Log(LogSeverity.Info, $"{message.Severity}: {message.Text}");
                        // Each message also becomes an application error tied to this mod, with
                        // its severity mapped by Convert.
                        MyApplicationErrors.Add(context, message.Text, Convert(message.Severity));
                    }
                }
            }

            // Runs after success or failure alike, so the next zipped mod numbers its copy
            // subfolders from 0 again.
            m_cachedFiles.Clear();
        }

        /// <summary>
        /// Hidden maps to Trace and Info to Debug, while Warning and Error keep their level; any
        /// other value throws.
        /// </summary>
        private LogSeverity Convert(ErrorSeverity severity)
        {
            switch (severity)
            {
                case ErrorSeverity.Hidden:
                    return LogSeverity.Trace;
                case ErrorSeverity.Info:
                    return LogSeverity.Debug;
                case ErrorSeverity.Warning:
                    return LogSeverity.Warning;
                case ErrorSeverity.Error:
                    return LogSeverity.Error;
                default:
                    throw new ArgumentOutOfRangeException(nameof(severity), severity, null);
            }
        }

        private void RegisterAssembly(MyModContext context, Assembly assembly)
        {
            // These Adds throw if the context or full name is already registered.
            m_assemblyByMod.Add(context, assembly);
            m_assembliesByName.Add(assembly.FullName, assembly);
            m_modAssemblies.Add(assembly);
            context.SetAssemblies(assembly);

            // Local items have Id 0 and are not indexed here, so no mod's dependency list can
            // resolve to them.
            if (context.WorkshopItem != null && context.WorkshopItem.Id != 0)
            {
                m_assembliesByModId[context.WorkshopItem.Id] = assembly;
            }
            foreach (var type in assembly.GetTypes())
            {
                MyConsole.AddCommand(new MyCommandScript(type));
            }
            MyMetadataSystem.LoadAssemblies(context);
            m_log.Info($"Mod Script Assembly loaded: {assembly.FullName}");
        }
    }
}
