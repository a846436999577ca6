// Stand-in for the model builder tool's entry point, written from this project's callers (003
// StartBuild). Switches: /c:<content folder> /o:<output folder> /l:<log file, relative to /o>
// /a (all scene files under /c) /s:<file;file;...> (only these, paths absolute or relative to /c)
// /f (rebuild up-to-date models too) /e (write each model's configuration to its .xml)
// /t:<threads> /d:<six LOD distances> (for _LOD1.._LOD6 files the .xml gives no distance for)
// /do:<six LOD distances> (for all of them). /p and /checkOpenBoundaries are accepted: there is no
// console to pause and no geometry to check in-process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using MwmBuilder.Configuration;
using VRageRender.Import;

namespace MwmBuilder
{
    public class ProgramContext
    {
        static readonly XmlSerializer m_configurationSerializer = new XmlSerializer(typeof(MyModelConfiguration));

        IMyBuildLogger m_logger;
        StreamWriter m_log;
        string m_contentPath;
        string m_outputPath;
        float[] m_lodDistances = new float[0];
        bool m_overrideLods;
        bool m_exportXml;

        /// <summary>
        /// Builds the scene files and returns the number that failed. The logger may be null.
        /// </summary>
        public int Work(string[] args, IMyBuildLogger logger)
        {
            m_logger = logger;
            string logPath = null;
            bool all = false, force = false;
            int threads = 1;
            var selected = new List<string>();
            foreach (var arg in args)
            {
                int colon = arg.IndexOf(':');
                string name = (colon < 0 ? arg : arg.Substring(0, colon)).TrimStart('/').ToLowerInvariant();
                string value = colon < 0 ? "" : arg.Substring(colon + 1).Trim();
                switch (name)
                {
                    case "c": m_contentPath = value; break;
                    case "o": m_outputPath = value; break;
                    case "l": logPath = value; break;
                    case "a": all = true; break;
                    case "s": selected.AddRange(value.Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)); break;
                    case "f": force = true; break;
                    case "e": m_exportXml = true; break;
                    case "t": threads = int.Parse(value); break;
                    case "d": case "do":
                        m_lodDistances = value.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).Select(float.Parse).ToArray();
                        m_overrideLods = name == "do";
                        break;
                    case "p": case "checkopenboundaries": break;
                    default: Log(MessageType.WARNING, "Unknown switch " + arg, ""); break;
                }
            }

            if (string.IsNullOrEmpty(m_outputPath) || string.IsNullOrEmpty(m_contentPath) || !Directory.Exists(m_contentPath))
            {
                Log(MessageType.ERROR, "Content folder (/c) not found or output folder (/o) not given", m_contentPath ?? "");
                return 1;
            }
            m_contentPath = Path.GetFullPath(m_contentPath).TrimEnd(Path.DirectorySeparatorChar);
            Directory.CreateDirectory(m_outputPath);
            int failed = 0, built = 0, upToDate = 0;
            using (m_log = logPath == null ? null : new StreamWriter(Path.Combine(m_outputPath, logPath)))
            {
                IEnumerable<string> files = selected.Select(x => Path.GetFullPath(Path.Combine(m_contentPath, x)));
                if (selected.Count == 0)
                    files = all ? Directory.EnumerateFiles(m_contentPath, "*", SearchOption.AllDirectories).Where(IsScene).OrderBy(x => x) : new string[0];
                Parallel.ForEach(files, new ParallelOptions { MaxDegreeOfParallelism = Math.Max(1, threads) }, file =>
                {
                    var result = BuildFile(file, force);
                    lock (this)
                    {
                        if (result == MessageType.ERROR) failed++;
                        else if (result == MessageType.UpToDate) upToDate++;
                        else built++;
                    }
                });
                Log(MessageType.Info, string.Format("{0} built, {1} up to date, {2} failed", built, upToDate, failed), "");
            }
            if (m_logger != null)
                m_logger.Close();
            return failed;
        }

        static bool IsScene(string path)
        {
            return Path.GetExtension(path).Equals(".fbx", StringComparison.OrdinalIgnoreCase);
        }

        MessageType BuildFile(string file, bool force)
        {
            string relative = file.StartsWith(m_contentPath + Path.DirectorySeparatorChar) ? file.Substring(m_contentPath.Length + 1) : null;
            if (relative == null || !File.Exists(file))
                return Log(MessageType.ERROR, "Scene file not found under the content folder", file);

            string mwmPath = Path.Combine(m_outputPath, Path.ChangeExtension(relative, ".mwm"));
            string xmlPath = Path.ChangeExtension(file, ".xml");
            string hktPath = Path.ChangeExtension(file, ".hkt");
            if (!force && ModelAutoRebuild.IsModelActual(mwmPath, file, hktPath, xmlPath))
                return Log(MessageType.UpToDate, Path.GetFileName(mwmPath), relative);
            try
            {
                MyModelConfiguration configuration;
                if (File.Exists(xmlPath))
                    using (var stream = File.OpenRead(xmlPath))
                        configuration = (MyModelConfiguration)m_configurationSerializer.Deserialize(stream);
                else
                    configuration = new MyModelConfiguration { Name = "Default" };
                configuration.Parameters = configuration.Parameters ?? new MyModelParameter[0];
                configuration.Materials = configuration.Materials ?? new MyMaterialConfiguration[0];
                foreach (var material in configuration.Materials)
                    material.Parameters = material.Parameters ?? new MyModelParameter[0];
                configuration.LODs = GetLods(file, configuration.LODs ?? new MyLODConfiguration[0]);

                if (m_exportXml)
                    using (var stream = File.Create(xmlPath))
                        m_configurationSerializer.Serialize(stream, configuration);
                var sources = new[] { file, xmlPath, hktPath }.Where(File.Exists).ToArray();
                MyMwmWriter.Write(mwmPath, sources, configuration, Path.GetDirectoryName(relative), File.Exists(hktPath) ? File.ReadAllBytes(hktPath) : new byte[0]);
                return Log(MessageType.OK, "Built " + mwmPath, relative);
            }
            catch (Exception e)
            {
                return Log(MessageType.ERROR, e.Message, relative);
            }
        }

        /// <summary>
        /// The scene files named <model>_LOD1 to _LOD6 beside the model, plus the LODs the .xml names,
        /// by growing distance; a distance from the .xml wins unless /do was given.
        /// </summary>
        MyLODConfiguration[] GetLods(string file, MyLODConfiguration[] configured)
        {
            string name = Path.GetFileNameWithoutExtension(file);
            var lods = configured.ToDictionary(x => x.Model, x => x.Distance, StringComparer.OrdinalIgnoreCase);
            for (int i = 1; i <= m_lodDistances.Length; i++)
            {
                string lodName = name + "_LOD" + i;
                if (Directory.EnumerateFiles(Path.GetDirectoryName(file), lodName + ".*").Any(IsScene) && (m_overrideLods || !lods.ContainsKey(lodName)))
                    lods[lodName] = m_lodDistances[i - 1];
            }
            return lods.OrderBy(x => x.Value).Select(x => new MyLODConfiguration { Distance = x.Value, Model = x.Key }).ToArray();
        }

        MessageType Log(MessageType type, string message, string filename)
        {
            lock (this)
            {
                if (m_logger != null)
                    m_logger.LogMessage(type, message, filename);
                if (m_log != null)
                    m_log.WriteLine("{0}: {1} {2}", filename, type, message);
            }
            return type;
        }
    }
}
