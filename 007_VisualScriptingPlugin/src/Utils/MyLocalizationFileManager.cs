/*
 * Keeps an in-memory catalogue of localization descriptor files (.sbl XML) and the ResX files
 * beside them, and moves their entries to and from disk and CSV. ScanForNewFiles or AddNewFile
 * loads a descriptor, registers it in every index (by path, by id, by context, default by id,
 * resource pairs by context, and file to path) and then reads its ResX entries into it.
 * SaveModifiedFiles writes the XML and then the ResX for each descriptor flagged Modified.
 * ExportDefaultsCSV and ImportFromCSV round-trip the default files' entries, so a translated CSV
 * becomes new or refilled language files that need a later save.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Resources;
using System.Text;
using System.Windows.Forms;
using Microsoft.VisualBasic.FileIO;
using VRage.Collections;
using VRage.FileSystem;
using VRage.Game.ObjectBuilders;
using VRage.Library.Utils;
using VRage.ObjectBuilders;
using VRage.Utils;
using VRageEditor.Managers.Logger;

namespace VisualScriptingPlugin.Utils
{
	public class MyLocalizationFileManager
	{
		/// <summary>
		/// Primary index, keyed by the descriptor's file path; a path can appear only once, since
		/// AddNewFile uses Add and throws on a repeat.
		/// </summary>
		private readonly Dictionary<string, MyObjectBuilder_Localization> m_loadedFilesByPaths = new Dictionary<string, MyObjectBuilder_Localization>();

		/// <summary>
		/// All descriptors sharing an id, in load order; GetResourceName reads the first of them.
		/// </summary>
		private readonly Dictionary<ulong, List<MyObjectBuilder_Localization>> m_dataById = new Dictionary<ulong, List<MyObjectBuilder_Localization>>();
		private readonly Dictionary<MyStringId, List<MyObjectBuilder_Localization>> m_dataByContext = new Dictionary<MyStringId, List<MyObjectBuilder_Localization>>();
		/// <summary>
		/// At most one default descriptor per id; ImportFromCSV only accepts ids found here, and
		/// AllocateIdFor avoids them.
		/// </summary>
		private readonly Dictionary<ulong, MyObjectBuilder_Localization> m_defaultFilesByIds = new Dictionary<ulong, MyObjectBuilder_Localization>();

		/// <summary>
		/// Distinct (id, resource name) pairs per context; struct equality compares both fields, so
		/// a second language file with the same id and name adds no new pair.
		/// </summary>
		private readonly Dictionary<MyStringId, HashSet<ResourceIdentification>> m_resourcesByContext = new Dictionary<MyStringId, HashSet<ResourceIdentification>>();

		/// <summary>
		/// Reverse of the path index, used by ImportFromCSV to place a new language file in the
		/// directory of its default file.
		/// </summary>
		private readonly Dictionary<MyObjectBuilder_Localization, string> m_pathsByFiles = new Dictionary<MyObjectBuilder_Localization, string>();

		public IEnumerable<MyStringId> Contexts => m_dataByContext.Keys;
		public IEnumerable<ulong> Ids => m_dataById.Keys;

		public DictionaryReader<string, MyObjectBuilder_Localization> LoadedFiles => m_loadedFilesByPaths;

		public IEnumerable<MyObjectBuilder_Localization> DefaultResources => m_defaultFilesByIds.Values;


		public struct ResourceIdentification
		{
			public ulong ResourceId;
			public string ResourceName;
		}

		/// <summary>
		/// A file counts as saved only when both the XML descriptor and its ResX are written; the
		/// || skips WriteResx if the XML fails. Modified stays true on failure, so the next call
		/// tries that file again.
		/// </summary>
		public void SaveModifiedFiles()
		{
			foreach (var keyValuePair in m_loadedFilesByPaths)
			{
				if (!keyValuePair.Value.Modified) { continue; }

				if (!MyObjectBuilderSerializer.SerializeXML(keyValuePair.Key, false, keyValuePair.Value)
					|| !WriteResx(keyValuePair.Value, keyValuePair.Key))
				{
					VisualScriptingTools.Log.AddLog("MyLocalizationFileManager: Failed to save: " + keyValuePair.Key, LogSeverity.ERROR);
				}
				else
				{
					VisualScriptingTools.Log.AddLog("MyLocalizationFileManager: Succesfully saved: " + keyValuePair.Key, LogSeverity.INFO);
					keyValuePair.Value.Modified = false;
				}
			}
		}

		/// <summary>
		/// Loads every .sbl under the path, recursively, whose path is not indexed yet, so repeated
		/// scans only add new files. A file that fails to deserialize is logged and skipped; any
		/// exception, including one from AddNewFile, is swallowed silently.
		/// </summary>
		public void ScanForNewFiles(string path)
		{
			foreach (var filePath in MyFileSystem.GetFiles(path, "*.sbl", MySearchOption.AllDirectories))
			{
				if (!m_loadedFilesByPaths.ContainsKey(filePath))
				{
					try
					{
						if (!MyObjectBuilderSerializer.DeserializeXML(filePath, out MyObjectBuilder_Localization localData))
						{
							VisualScriptingTools.Log.AddLog("This localization file is probably broken: " + filePath, LogSeverity.ERROR);
							continue;
						}
						AddNewFile(filePath, localData);
					}
					catch
					{
						//ignored, this may be an unrelated file
					}
				}
			}
		}

		/// <summary>
		/// Registers the descriptor in every index, creating empty per-id and per-context buckets
		/// on first use, and then appends the entries from its ResX. A second default whose id is
		/// already in the defaults throws from Dictionary.Add.
		/// </summary>
		public void AddNewFile(string filePath, MyObjectBuilder_Localization locFileData)
		{
			m_loadedFilesByPaths.Add(filePath, locFileData);
			m_pathsByFiles[locFileData] = filePath;
			if (!m_dataById.ContainsKey(locFileData.Id))
			{
				m_dataById.Add(locFileData.Id, new List<MyObjectBuilder_Localization>());
			}
			m_dataById[locFileData.Id].Add(locFileData);
			var context = MyStringId.GetOrCompute(locFileData.Context);
			if (!m_dataByContext.ContainsKey(context))
			{
				m_dataByContext.Add(context, new List<MyObjectBuilder_Localization>());
			}
			m_dataByContext[context].Add(locFileData);
			if (locFileData.Default)
			{
				m_defaultFilesByIds.Add(locFileData.Id, locFileData);
			}

			if (!m_resourcesByContext.ContainsKey(context))
			{
				m_resourcesByContext.Add(context, new HashSet<ResourceIdentification>());
			}
			m_resourcesByContext[context].Add(new ResourceIdentification
			{
				ResourceId = locFileData.Id,
				ResourceName = locFileData.ResourceName
			});

			// ParseResx appends rather than replaces, so the ResX pairs follow any entries the
			// descriptor already held.
			ParseResx(locFileData, filePath);
		}

		/// <summary>
		/// Removes the file from the path, id, context, defaults and file-to-path indexes. The
		/// resource map keeps it, and nothing is deleted on disk.
		/// </summary>
		public void Delete(MyObjectBuilder_Localization locData)
		{
			var entryToRemove = new List<string>();
			foreach (var entry in m_loadedFilesByPaths)
			{
				if (entry.Value == locData)
				{
					entryToRemove.Add(entry.Key);
				}
			}
			entryToRemove.ForEach((string path) => m_loadedFilesByPaths.Remove(path));
			foreach (var dataListById in m_dataById.Values)
			{
				dataListById.Remove(locData);
			}

			foreach (var dataListByContext in m_dataByContext.Values)
			{
				dataListByContext.Remove(locData);
			}
			if (locData.Default)
			{
				m_defaultFilesByIds.Remove(locData.Id);
			}
			m_pathsByFiles.Remove(locData);
		}

		/// <summary>
		/// Unlike Delete, this works by id across all languages, deletes each matching .sbl
		/// descriptor from disk and also drops the id from the per-context resource sets.
		/// </summary>
		public void DeleteResources(ulong id)
		{
			var entryToRemove = new List<string>();
			foreach (var entry in m_loadedFilesByPaths)
			{
				if (entry.Value.Id == id)
				{
					File.Delete(entry.Key);
					entryToRemove.Add(entry.Key);
				}
			}
			entryToRemove.ForEach((string path) => m_loadedFilesByPaths.Remove(path));
			m_dataById.Remove(id);
			entryToRemove.Clear();
			foreach (var dataListByContext in m_dataByContext)
			{
				dataListByContext.Value.RemoveAll((data) => data.Id == id);
			}
			m_defaultFilesByIds.Remove(id);
			foreach (var keyValuePair in m_resourcesByContext)
			{
				keyValuePair.Value.RemoveWhere((identifier) => identifier.ResourceId == id);
			}
		}

		/// <summary>
		/// These three lookups return null, not an empty collection, when the key is unknown.
		/// </summary>
		public List<MyObjectBuilder_Localization> GetLocalizationFilesById(ulong id)
		{
			m_dataById.TryGetValue(id, out var localizationFiles);
			return localizationFiles;
		}

		public List<MyObjectBuilder_Localization> GetLocalizationFilesByContext(MyStringId contextId)
		{
			m_dataByContext.TryGetValue(contextId, out var localizationFiles);
			return localizationFiles;
		}

		public MyObjectBuilder_Localization GetDefaultFileById(ulong id)
		{
			m_defaultFilesByIds.TryGetValue(id, out var localizationFile);
			return localizationFile;
		}

		public IEnumerable<ResourceIdentification> GetResourceIdsPerContext(MyStringId contextId)
		{
			m_resourcesByContext.TryGetValue(contextId, out var collection);
			return collection;
		}

		/// <summary>
		/// Takes the name from the first descriptor loaded for the id; returns null when the id has
		/// no descriptors.
		/// </summary>
		public string GetResourceName(ulong resourceId)
		{
			if (m_dataById.TryGetValue(resourceId, out var collection) && collection.Count > 0)
			{
				return collection[0].ResourceName;
			}
			return null;
		}

		/// <summary>
		/// Draws a random 16-bit value, shifts it left by the descriptor's hash code (C# uses only
		/// the low five bits of a uint shift count), and repeats while the result is already a
		/// default id; a result of zero draws a fresh value. Example: a draw of 3 with hash 33
		/// shifts by 1, giving 6.
		/// </summary>
		public void AllocateIdFor(MyObjectBuilder_Localization newLocFile)
		{
			uint id = 0;
			do
			{
				if (id == 0)
				{
					id = (uint) (MyRandom.Instance.Next() & ushort.MaxValue);
				}

				id <<= newLocFile.GetHashCode();
			} while (m_defaultFilesByIds.ContainsKey(id));

			newLocFile.Id = id;
		}

		/// <summary>
		/// First-row marker that ImportFromCSV requires before it accepts a CSV.
		/// </summary>
		private static readonly string CSV_MAGIC = "691112";

		/// <summary>
		/// Layout: the magic line, a Language row, then for each default file a FileId row followed
		/// by one "key","value" row per entry. Quotes inside keys and values are doubled.
		/// </summary>
		public string ExportDefaultsCSV()
		{
			var sb = new StringBuilder();
			sb.Append(CSV_MAGIC).Append('\n');
			// The language row is fixed to English, whatever Language the default files carry.
			sb.Append("\"Language\",").Append("\"English\"\n");
			foreach (var entry in m_defaultFilesByIds)
			{
				// The id is written unquoted; a key He said "hi" is written as "He said ""hi""",
				// and a null value becomes an empty quoted field.
				sb.Append("\"FileId\",").Append(entry.Value.Id).Append("\n");
				entry.Value.Entries.ForEach((entry2) => sb.Append('"').Append(entry2.Key.Replace("\"", "\"\"")).Append('"').Append(',')
					.Append('"').Append(entry2.Value?.Replace("\"", "\"\"")).Append("\"\n"));
			}
			return sb.ToString();
		}

		/// <summary>
		/// Reads a CSV in the ExportDefaultsCSV layout: the magic row, a two-field language row,
		/// then FileId rows that pick the target file and key/value rows that fill it.
		/// TextFieldParser undoes the quoting, so doubled quotes come back as single ones. Returns
		/// false on a bad header, an unparsable or non-default id, or an entry before any FileId;
		/// changes made before the failing row stay in place.
		/// </summary>
		public bool ImportFromCSV(string csv)
		{
			using (TextFieldParser tfp = new TextFieldParser(new StringReader(csv)))
			{
				tfp.TextFieldType = FieldType.Delimited;
				tfp.SetDelimiters(",");
				string[] fields = tfp.ReadFields();
				if (fields[0] != CSV_MAGIC)
				{
					return false;
				}

				string[] langFields = tfp.ReadFields();
				if (langFields.Length != 2)
				{
					return false;
				}
				MyObjectBuilder_Localization currentLocData = null;
				while (!tfp.EndOfData)
				{
					string[] fields2 = tfp.ReadFields();
					if (fields2[0] == "FileId")
					{
						if (!uint.TryParse(fields2[1], out var fileId))
						{
							return false;
						}
						if (!m_defaultFilesByIds.TryGetValue(fileId, out var defaultLocFile))
						{
							return false;
						}

						// Reuses the loaded file with this id and language, clearing its entries
						// so the CSV replaces them; otherwise a new non-default file is made.
						// Example: default resource Hints and language German give
						// Hints-German.sbl beside the default descriptor, with ResX name
						// Hints.German.resx.
						currentLocData = m_dataById[fileId].FirstOrDefault(x => x.Language == langFields[1]);
						if (currentLocData == null)
						{
							// Modified lets SaveModifiedFiles write the new file; nothing reaches
							// disk before that call.
							currentLocData = new MyObjectBuilder_Localization
							{
								Context = defaultLocFile.Context,
								Default = false,
								Id = fileId,
								Language = langFields[1],
								ResourceName = defaultLocFile.ResourceName,
								ResXName = defaultLocFile.ResourceName + "." + langFields[1] + ".resx",
								Modified = true
							};
							var newFilePath = Path.Combine(Path.GetDirectoryName(m_pathsByFiles[defaultLocFile]),
								defaultLocFile.ResourceName + "-" + langFields[1] + ".sbl");

							// AddNewFile also runs ParseResx, so if that ResX already exists on
							// disk, its entries are loaded before the CSV rows are appended.
							AddNewFile(newFilePath, currentLocData);
						}
						else
						{
							currentLocData.Entries.Clear();
						}
					}
					else
					{
						// Entry rows use only the first two fields; any further fields are
						// ignored.
						if (currentLocData == null)
						{
							return false;
						}
						currentLocData.Entries.Add(new MyObjectBuilder_Localization.KeyEntry
						{
							Key = fields2[0],
							Value = fields2[1]
						});
					}
				}
			}

			return true;
		}

		/// <summary>
		/// The ResX name is resolved against the descriptor's own directory; a missing ResX leaves
		/// the entries unchanged without error. Each key and value is cast to string, so a
		/// non-string resource throws InvalidCastException.
		/// </summary>
		public void ParseResx(MyObjectBuilder_Localization localizationDescriptor, string descriptorFilePath)
		{
            string resXFilepath = Path.Combine(Path.GetDirectoryName(descriptorFilePath), localizationDescriptor.ResXName);
            if (!File.Exists(resXFilepath))
            {
                return;
            }
            using (ResXResourceReader resxReader = new ResXResourceReader(resXFilepath))
            {
                var enumerator = resxReader.GetEnumerator();
                while (enumerator.MoveNext())
				{
					localizationDescriptor.Entries.Add(new MyObjectBuilder_Localization.KeyEntry
					{
						Key = (string)enumerator.Key,
						Value = (string)enumerator.Value
					});
                }
			}
		}

		/// <summary>
		/// Writes every entry to the ResX beside the descriptor, replacing its contents; any
		/// exception is logged and reported as false, which keeps the file Modified in
		/// SaveModifiedFiles.
		/// </summary>
		public bool WriteResx(MyObjectBuilder_Localization localizationDescriptor, string descriptorFilePath)
        {
            string resXFilepath = Path.Combine(Path.GetDirectoryName(descriptorFilePath), localizationDescriptor.ResXName);
			try
			{
				using (var resXFileStream = new FileStream(resXFilepath, FileMode.OpenOrCreate))
				{
					// OpenOrCreate keeps the old bytes, so an existing file is truncated first;
					// without that, shorter new output would leave a tail of the old XML.
					if (resXFileStream.Length > 0)
					{
						resXFileStream.SetLength(0);
						resXFileStream.Flush(true);
					}

					using (var rrw = new ResXResourceWriter(resXFileStream))
					{
						foreach (var pair in localizationDescriptor.Entries)
						{
							rrw.AddResource(pair.Key, pair.Value);
						}
						rrw.Generate();
						rrw.Close();
					}
				}
			}
			catch (Exception)
			{
				VisualScriptingTools.Log.AddLog("Unable to write ResX file: " + resXFilepath, LogSeverity.ERROR);
				return false;
			}

            return true;
        }
    }
}
