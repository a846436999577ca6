/*
 * Shared static state and helpers for the visual scripting plug-in: the docking windows,
 * localization manager, settings, log and modifier-key flags live here for any caller to read or
 * set. The helpers keep node connection identifiers consistent with the nodes MyInteractionHandler
 * still knows, and turn a chosen script path into one relative to the game's VisualScripts folder
 * or a mod folder. Others edit graph connectors and TableLayoutPanel rows. The properties have
 * plain setters, so they hold null until assigned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Graph;
using VisualScriptingPlugin;
using VisualScriptingPlugin.Nodes;
using VRage.FileSystem;
using VRage.Game;
using VRage.Utils;
using VRageEditor;
using VRageEditor.Managers.Logger;
using VRageMath;
using Telerik.WinControls.UI.Docking;

namespace VisualScriptingPlugin.Utils
{
	public static class VisualScriptingTools
	{
		public static RadDock MainPluginDock { get; set; }
		public static HostWindow ScriptExplorerWindow { get; set; }
		public static HostWindow EventWindow { get; set; }
		public static HostWindow LocalizationWindow { get; set; }

		public static WindowFunctionPicker FunctionPicker { get; set; }

		public static MyBackwardsCompatibilityTable CompatibilityTable { get; set; }
		public static MyLocalizationFileManager LocalizationManager { get; set; }
		public static VisualScriptingPluginSettings Settings { get; set; }

		public static bool ControlDown = false, AltDown = false, ShiftDown = false;

		public static readonly bool SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES = true;
		public static readonly string VISUAL_SCRIPTING_SETTING_FILENAME = "vs_settings.xml";

		public static ILogManager Log;
		public static IVRageEditor Editor;

		public static string ContentPath;

		static readonly List<string> m_colorNames = new List<string>();
		/// <summary>
		/// Filled on first read from the names of Color's public static properties, then reused;
		/// the fill runs again only while the list is empty.
		/// </summary>
		public static List<string> ColorNameList
		{
			get
			{
				if (m_colorNames.Count == 0)
				{
					foreach (PropertyInfo prop in typeof(VRageMath.Color).GetProperties(BindingFlags.Public | BindingFlags.Static))
					{
						m_colorNames.Add(prop.Name);
					}
				}

				return m_colorNames;
			}
		}
		#region Connection Identifier Stuff
		// One connection = one MyVariableIdentifier
		public static void WriteConnectionIdentifierValue(ref MyVariableIdentifier identifier, MyScriptNodeInteraction interactionNode, NodeConnection connection, bool reset)
		{
			// Reset stores the Default identifier instead of the node and the parameter reached
			// through the connection.
			identifier = reset ? MyVariableIdentifier.Default : new MyVariableIdentifier(interactionNode.NodeID, interactionNode.GetParamNameFromConnection(connection));
		}

		/// <summary>
		/// -1 marks an unset identifier; one naming a node the interaction handler no longer
		/// returns is cleared back to -1. The log line is skipped while the suppression flag is
		/// true.
		/// </summary>
		public static void CheckAndRemoveInvalid(ref int identifier, string nodeType = "")
		{
			if (identifier != -1)
			{
				if (MyInteractionHandler.Instance.TryGetInteractionByID(identifier) == null)
				{
					if (!SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
						VisualScriptingTools.Log.AddLog("Removing corrupted connection to node " + identifier + " from " + nodeType, LogSeverity.ERROR);
					identifier = -1;
				}
			}
		}

		public static void CheckAndRemoveInvalid(ref MyVariableIdentifier identifier, string nodeType = "")
		{
			if (identifier.NodeID != -1)
			{
				if (MyInteractionHandler.Instance.TryGetInteractionByID(identifier.NodeID) == null)
				{
					if (!SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
						VisualScriptingTools.Log.AddLog("Removing corrupted connection to node " + identifier.NodeID + " from " + nodeType, LogSeverity.ERROR);
					identifier = MyVariableIdentifier.Default;
				}
			}
		}

		/// <summary>
		/// Invalid entries are set to Default in place rather than removed, so list positions are
		/// kept.
		/// </summary>
		public static void CheckAndRemoveInvalid(List<MyVariableIdentifier> identifiers, string nodeType = "")
		{
			for (int x = 0; x < identifiers.Count(); x++)
			{
				if (identifiers[x].NodeID != -1)
				{
					if (MyInteractionHandler.Instance.TryGetInteractionByID(identifiers[x].NodeID) == null)
					{
						if (!SUPRESS_OB_CONNECTION_REMOVAL_MESSAGES)
							VisualScriptingTools.Log.AddLog("Removing corrupted connection to node " + identifiers[x].NodeID + " from " + nodeType, LogSeverity.ERROR);
						identifiers[x] = MyVariableIdentifier.Default;
					}
				}
			}
		}

		// One connection = multiple MyVariableIdentifiers, managed in a List
		public static void WriteConnectionIdentifierValueToList(List<MyVariableIdentifier> identifiers, MyScriptNodeInteraction interactionNode, NodeConnection connection, bool reset)
		{
			// Reset removes every entry from the interaction node, whatever variable it names;
			// otherwise the pair is added unless an equal one is already present.
			if (reset)
			{
				int i = 0;
				while (i < identifiers.Count)
				{
					if (identifiers[i].NodeID == interactionNode.NodeID)
						identifiers.RemoveAt(i);
					else
						i++;
				}
				return;
			}

			var identifier_new = new MyVariableIdentifier
			{
				NodeID = interactionNode.NodeID,
				VariableName = interactionNode.GetParamNameFromConnection(connection)
			};

			if (!identifiers.Contains(identifier_new))
				identifiers.Add(identifier_new);
		}

		public static IdentifierList DefaultIdentifierList()
		{
			return new IdentifierList()	{ Ids = new List<MyVariableIdentifier>() };
		}
		#endregion

		/// <summary>
		/// Returns the chosen path, or null if the dialog is cancelled; the dialog opens in the
		/// game content folder.
		/// </summary>
		public static string ShowSaveDialog(string windowTitle, string defaultFileName = null)
		{
			SaveFileDialog dialog = new SaveFileDialog();
			dialog.DefaultExt = "*.vs";	// Default file extension 
			dialog.Title = windowTitle; // Dialog title
			dialog.Filter = "Visual Script files (*.vs)|*.vs|All files (*.*)|*.*"; // Filter files by extension 
			dialog.InitialDirectory = MyFileSystem.ContentPath;
			if (!string.IsNullOrEmpty(defaultFileName))
				dialog.FileName = defaultFileName;

			// If the user made their selection, fetch the path
			if (dialog.ShowDialog() == DialogResult.OK)
			{
				return dialog.FileName;
			}

			return null;
		}

		public static string ConvertPathToRelative(string fullPath)
		{
			// I need a relative path, but which format needs conversion?
			string path = MyFileSystem.MakeRelativePath(System.IO.Path.Combine(MyFileSystem.ContentPath, "VisualScripts"), fullPath);

			// A result that starts with .. or is unchanged means the file lies outside the
			// VisualScripts folder, so the mods path is tried; an unchanged result there shows a
			// message and returns an empty string.
			if (path.StartsWith("..") || fullPath == path)
			{
				// Wasn't in game content (no relative path created), maybe it's in mods content?
				path = MyFileSystem.MakeRelativePath(MyFileSystem.ModsPath, fullPath);
				if (path == fullPath)
				{
					// Nope, this is not even in mods content
					MessageBox.Show("Selected file is not in local Mods directory.");

					return string.Empty;
				}

				// Remove first two directories
				path = path.Remove(0, path.IndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
				path = path.Remove(0, path.IndexOf(System.IO.Path.DirectorySeparatorChar) + 1);
			}
			return path;
		}

		public static void Clear(this NodeConnector connector, GraphControl graph)
		{
			// Iterates a copy of the connectors, so the loop is unaffected if Disconnect changes
			// the connector's list.
			foreach (var con in connector.Connectors.ToArray())
				graph.Disconnect(con);
		}

		// Used to force instance removal via node removal in graph
		// as the graph is set to not allow removal of instance nodes.
		public static bool ForceRemove(this Node node, GraphControl from)
		{
			WindowScriptEditor editor = from.Parent as WindowScriptEditor;

			if (editor == null)
				return false;

			// The flag is raised only around RemoveNode; when the graph's parent is not a script
			// editor, the method returns false without removing the node.
			editor.SudoInteractionRemoval = true;
			from.RemoveNode(node);
			editor.SudoInteractionRemoval = false;

			return true;
		}

		/// <summary>
		/// Inserts an empty row at rowPosition and moves each control at or below it down one row,
		/// working from the bottom so no control lands on one not yet moved. Example: with three
		/// rows and position 0, row 2 moves to 3, 1 to 2 and 0 to 1. Layout is suspended so the
		/// panel lays out only once.
		/// </summary>
		public static void NewFirstRow(this System.Windows.Forms.TableLayoutPanel panel, int rowPosition, RowStyle rowStyle)
		{
			panel.SuspendLayout();
			panel.RowCount++;
			panel.RowStyles.Insert(rowPosition, rowStyle);
			for (var i = panel.RowCount - 1; i > rowPosition; i--)
			{
				for (var j = 0; j < panel.ColumnCount; j++)
				{
					var control = panel.GetControlFromPosition(j, i - 1);
					if (control != null)
					{
						panel.SetRow(control, i);
					}
				}
			}
			panel.ResumeLayout(true);
		}

		public static void RemoveRow(this System.Windows.Forms.TableLayoutPanel panel, int rowIndexToRemove)
		{
			// An index at or past RowCount does nothing.
			if (rowIndexToRemove >= panel.RowCount)
			{
				return;
			}
			panel.SuspendLayout();

			// Controls in the removed row are taken off the panel; the rows below then move up by
			// one, top first.
			for (var i = 0; i < panel.ColumnCount; i++)
			{
				var control = panel.GetControlFromPosition(i, rowIndexToRemove);
				panel.Controls.Remove(control); // remove allocation
			}

			for (var i = rowIndexToRemove + 1; i < panel.RowCount; i++)
			{
				for (var j = 0; j < panel.ColumnCount; j++)
				{
					var control = panel.GetControlFromPosition(j, i);
					if (control != null)
					{
						panel.SetRow(control, i - 1);
					}
				}
			}
			panel.RowStyles.RemoveAt(panel.RowCount - 1); // probably unnecessary
			panel.RowCount--;
			panel.ResumeLayout(true);
		}
	}
}
