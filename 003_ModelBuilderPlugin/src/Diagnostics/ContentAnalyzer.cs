/*
 * A Windows form that cross-checks a game Content folder against the XML definition files that
 * refer to it. When Analyze is clicked, property names are read from the C# sources, each media
 * file under Content is indexed by lowercase file name, and the definition files under
 * Content/Data are passed to a BackgroundWorker. The worker walks every XML tree and keeps each
 * referenced path that has no matching file, per definition file. It also removes each referenced
 * file from the index, so whatever is left was never referenced. On completion the left box lists
 * the unresolved references and the right box lists the unreferenced files, limited to the
 * extensions ticked in the filters.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows.Forms;
using System.Xml;
using Telerik.WinControls.UI;

namespace ModelBuilderPlugin.Diagnostics
{
    public class ContentAnalyzer : RadForm
    {
        /// <summary>
        /// Property names found in the sources by GetPropertyNames; rebuilt on each Analyze click
        /// before the worker starts, then read by SearchChildNodes on the worker thread.
        /// </summary>
        List<string> m_propNames;
        /// <summary>
        /// The run in progress; OnAnalyzeCompleted resets it to null, so Abort does nothing once a
        /// run has finished.
        /// </summary>
        BackgroundWorker bgWorker;

        /// <summary>
        /// Kept so that toggling a filter can redraw the right-hand list without analyzing again; a
        /// cancelled run leaves the previous result in place.
        /// </summary>
        WorkResult m_lastWorkResult;

        private IContainer components;
        private RadLabel m_sourcesLabel;
        private RadBrowseEditor m_sourcesBrowseEditor;
        private RadButton m_analyzeButton;
        private RadProgressBar m_progressBar;
        private RadLabel m_fileInProgress;
        private RadTextBox m_resultTextBox;
        private RadRadioButton m_medievalRadio;
        private RadRadioButton m_spaceRadio;
        private RadButton m_abortAnalyzing;
        private RadLabel m_missingFilesLabel;
        private RadTextBox m_resultContentTextBox;
        private RadSplitContainer m_resultSplitContainer;
        private SplitPanel splitPanel1;
        private SplitPanel splitPanel2;
        private RadLabel m_contentInDefinitions;
        private RadCheckBox m_xwmFilterCb;
        private RadLabel m_filterContentLabel;
        private RadCheckBox m_vx2FilterCb;
        private RadCheckBox m_wavFilterCb;
        private RadCheckBox m_wmvFilterCb;
        private RadCheckBox m_mwlFilterCb;
        private RadCheckBox m_mwmFilterCb;
        private RadCheckBox m_ddsFilterCb;

        /// <summary>
        /// Holds checkbox Text values, which are extensions without the dot (for example "dds"),
        /// compared in UpdateContentFilesList.
        /// </summary>
        HashSet<string> m_selectedFilters = new HashSet<string>();

        public ContentAnalyzer()
        {
            InitializeComponent();
            // m_selectedFilters starts empty; checking the boxes here relies on the
            // ToggleStateChanged handlers wired in InitializeComponent to add the seven
            // extensions.
            m_ddsFilterCb.CheckState = CheckState.Checked;
            m_mwlFilterCb.CheckState = CheckState.Checked;
            m_mwmFilterCb.CheckState = CheckState.Checked;
            m_vx2FilterCb.CheckState = CheckState.Checked;
            m_wavFilterCb.CheckState = CheckState.Checked;
            m_wmvFilterCb.CheckState = CheckState.Checked;
            m_xwmFilterCb.CheckState = CheckState.Checked;
        }

        /// <summary>
        /// Validates the input, then gathers the file lists on the UI thread before handing the
        /// slow XML scan to a new worker.
        /// </summary>
        private void m_analyzeButton_Click(object sender, EventArgs e)
        {
            m_abortAnalyzing.Enabled = true;

            if (!Directory.Exists(m_sourcesBrowseEditor.Value))
            {
                MessageBox.Show("Incorrect folder name.");
                return;
            }

            // Scans every source subfolder synchronously, so a large tree blocks the form before
            // any progress shows.
            m_propNames = GetPropertyNames(m_sourcesBrowseEditor.Value);

            var contentPath = string.Empty;

            if (m_spaceRadio.CheckState == CheckState.Checked)
                contentPath = Path.Combine(m_sourcesBrowseEditor.Value, "SpaceEngineers", "Content");

            if (m_medievalRadio.CheckState == CheckState.Checked)
                contentPath = Path.Combine(m_sourcesBrowseEditor.Value, "MedievalEngineers", "Content");

            // If neither radio is checked, contentPath is still empty, and Directory.Exists
            // returns false for it, so this also stops that case.
            if (!Directory.Exists(contentPath))
            {
                MessageBox.Show("Could not find " + contentPath);
                return;
            }

            m_resultTextBox.Clear();
            m_resultContentTextBox.Clear();

            var xmlDefinitionFiles = new List<string>();
            Dictionary<string, List<string>> fileHashSet = new Dictionary<string, List<string>>();

            if (contentPath != string.Empty)
            {
                // Extension matching ignores case.
                var allFiles = Directory.EnumerateFiles(contentPath, "*.*", SearchOption.AllDirectories).Where(s => new[] { ".xwm", ".dds", ".mwm", ".mwl", ".wmv", ".wav", ".vx2" }.Contains(Path.GetExtension(s).ToLowerInvariant())).ToList();

                // Matched as a substring of the full path, so any file under a Content\Worlds
                // folder at any depth is skipped.
                List<string> excludedFolders = new List<string>();
                excludedFolders.Add(Path.Combine("Content", "Worlds"));

                fileHashSet = new Dictionary<string, List<string>>();

                foreach (var fileName in allFiles)
                {
                    bool skip = false;
                    foreach (var folder in excludedFolders)
                    {
                        if (fileName.Contains(folder))
                        {
                            skip = true;
                        }
                    }
                    if (skip) continue;

                    // Files with the same name in different folders share one key, and each folder
                    // is appended; for example Textures\A.dds and Models\a.dds give key "a.dds"
                    // with two lowercase folders.
                    var name = Path.GetFileName(fileName).ToLowerInvariant();
                    if (!fileHashSet.ContainsKey(name))
                    {
                        fileHashSet.Add(name, new List<string>());
                    }

                    string fileFolder = Path.GetDirectoryName(fileName).ToLowerInvariant();
                    fileHashSet[name].Add(fileFolder);
                }

                // Only .sbc, .gsc and .sbx files under Content/Data are treated as definitions.
                var xmlDefinitionFilterFiles = Directory.EnumerateFiles(Path.Combine(contentPath, "Data"), "*.*", SearchOption.AllDirectories).Where(s => new[] { ".sbc", ".gsc", ".sbx" }.Contains(Path.GetExtension(s).ToLowerInvariant()));
                xmlDefinitionFiles.AddRange(xmlDefinitionFilterFiles);
            }


            // A fresh worker per run; because it is started from the UI thread, its
            // ProgressChanged and RunWorkerCompleted handlers run on the UI thread and may touch
            // controls.
            bgWorker = new BackgroundWorker();
            bgWorker.WorkerSupportsCancellation = true;
            bgWorker.WorkerReportsProgress = true;

            bgWorker.DoWork += AnalyzeDefinitions;
            bgWorker.ProgressChanged += OnProgressChange;
            bgWorker.RunWorkerCompleted += OnAnalyzeCompleted;

            var args = new WorkArguments();
            args.ContentPath = contentPath;
            args.XmlDefinitionFiles = xmlDefinitionFiles;
            // The worker removes the referenced entries from this dictionary, and what remains
            // becomes LeftContentFiles.
            args.ContentHashSet = fileHashSet;

            bgWorker.RunWorkerAsync(args);

        }

        /// <summary>
        /// The worker checks for cancellation only before each definition file, so the file being
        /// parsed finishes first.
        /// </summary>
        private void m_abortAnalyzing_Click(object sender, EventArgs e)
        {
            if (bgWorker != null)
            {
                bgWorker.CancelAsync();
            }
        }

        private void OnAnalyzeCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            m_resultTextBox.Clear();
            // A cancelled run has no readable Result, so only a message is shown.
            if (e.Cancelled)
            {
                m_resultTextBox.AppendText("OPERATION CANCELED");
                m_resultContentTextBox.AppendText("OPERATION CANCELED");
                m_fileInProgress.Text = "OPERATION CANCELED";
            }
            else
            {
                WorkResult result = e.Result as WorkResult;
                m_lastWorkResult = result;

                // Only definition files with at least one recognized property are in this list.
                foreach (DefinitionFileInfo info in result.DefinitionInfos)
                {
                    m_resultTextBox.AppendText(info.ToString());
                }

                UpdateContentFilesList(result.LeftContentFiles);
            }

            m_abortAnalyzing.Enabled = false;
            m_resultTextBox.AppendText(Environment.NewLine);
            m_resultTextBox.AppendText("DONE!");
            m_resultContentTextBox.AppendText(Environment.NewLine);
            m_resultContentTextBox.AppendText("DONE!");

            m_fileInProgress.Text = "DONE!";

            m_progressBar.Value1 = 100;
            bgWorker = null;
        }

        /// <summary>
        /// Rebuilds the whole right-hand text; numbering counts only the shown entries, so for
        /// rock.dds the extension "dds" must be in m_selectedFilters or the entry is skipped
        /// without using a number.
        /// </summary>
        private void UpdateContentFilesList(Dictionary<string, List<string>> leftContentFiles)
        {
            m_resultContentTextBox.Clear();
            int number = 1;
            StringBuilder builder = new StringBuilder();
            foreach (var lef in leftContentFiles)
            {
                string key = lef.Key;
                string extension = Path.GetExtension(key).Replace(".", "");
                if (!m_selectedFilters.Contains(extension)) continue;

                builder.AppendLine(number + ". " + key);
                foreach (var path in lef.Value)
                {
                    builder.AppendLine(path);
                }
                builder.AppendLine();
                number++;
            }

            m_resultContentTextBox.AppendText(builder.ToString());
        }

        private void OnProgressChange(object sender, ProgressChangedEventArgs e)
        {
            m_progressBar.Value1 = e.ProgressPercentage;
            m_fileInProgress.Text = e.UserState as string;
        }

        /// <summary>
        /// Runs on the worker thread and touches no controls, sending the current file name as the
        /// progress state instead.
        /// </summary>
        private void AnalyzeDefinitions(object sender, DoWorkEventArgs e)
        {
            WorkArguments args = e.Argument as WorkArguments;
            var definitionInfos = new List<DefinitionFileInfo>();
            BackgroundWorker worker = sender as BackgroundWorker;
            var count = args.XmlDefinitionFiles.Count;

            var progressCounter = 0;

            List<string> contentFilesFound = new List<string>();

            foreach (var fileName in args.XmlDefinitionFiles)
            {
                // Percent is files done times 100 over the total; with 4 files it goes 0, 25, 50
                // and so on. With no files the loop never runs, so the division is never reached.
                worker.ReportProgress(progressCounter * 100 / count, fileName);
                if (worker.CancellationPending)
                {
                    e.Cancel = true;
                    break;
                }

                // Files that fail to parse are skipped without advancing progressCounter, so the
                // bar may stay below 100 until completion sets it.
                var doc = new XmlDocument();
                try
                {
                    doc.Load(fileName);
                }
                catch
                {
                    continue;
                }


                var defInfo = new DefinitionFileInfo(fileName);
                SearchChildNodes(doc.ChildNodes, defInfo, args.ContentHashSet, contentFilesFound);
                if (defInfo.PropCount() > 0)
                {
                    definitionInfos.Add(defInfo);
                }

                progressCounter++;
                worker.ReportProgress(progressCounter * 100 / count, fileName);

            }

            // Removal waits until every file is scanned, so a content file referenced by several
            // definitions can be matched by each of them.
            foreach (var entry in contentFilesFound)
            {
                args.ContentHashSet.Remove(entry);
            }

            WorkResult result = new WorkResult();
            result.DefinitionInfos = definitionInfos;
            result.LeftContentFiles = args.ContentHashSet;

            e.Result = result;
        }

        /// <summary>
        /// Depth first: descendants are searched before the node's own attributes and before the
        /// node itself, and both attribute names and element names are matched against m_propNames.
        /// </summary>
        private void SearchChildNodes(XmlNodeList childNodes, DefinitionFileInfo defFileInfo, Dictionary<string, List<string>> contentFiles, List<string> contentFilesFound)
        {
            foreach (XmlNode child in childNodes)
            {
                SearchChildNodes(child.ChildNodes, defFileInfo, contentFiles, contentFilesFound);

                if (child.Attributes != null && child.Attributes.Count > 0)
                {
                    foreach (XmlAttribute attr in child.Attributes)
                    {
                        // Attributes with empty values are neither registered as properties nor
                        // analyzed.
                        if (!m_propNames.Contains(attr.Name) || attr.InnerText == string.Empty)
                        {
                            continue;
                        }

                        if (!defFileInfo.ContainsProp(attr.Name))
                        {
                            defFileInfo.AddProp(attr.Name);
                        }

                        AnalyzeEntry(attr.Name, attr.InnerText, contentFiles, defFileInfo, contentFilesFound);
                    }
                }

                if (!m_propNames.Contains(child.Name) || child == null)
                {
                    continue;
                }

                // Elements are registered even when their text is empty, so they still count in
                // PropCount.
                if (!defFileInfo.ContainsProp(child.Name))
                {
                    defFileInfo.AddProp(child.Name);
                }

                XmlNodeList nodes = child.ChildNodes;
                // With several child nodes, for example
                // <Icons><Icon>a.dds</Icon><Icon>b.dds</Icon></Icons>, each child element's text
                // is checked on its own and text or comment nodes are skipped; otherwise the whole
                // inner text is one reference.
                if (nodes.Count > 1)
                {
                    foreach (var node in nodes)
                    {
                        XmlElement element = node as XmlElement;
                        if (element == null || element.InnerText == string.Empty) continue;

                        AnalyzeEntry(child.Name, element.InnerText, contentFiles, defFileInfo, contentFilesFound);
                    }
                }
                else if (!(child.InnerText == string.Empty))
                {
                    AnalyzeEntry(child.Name, child.InnerText, contentFiles, defFileInfo, contentFilesFound);
                }

            }
        }

        /// <summary>
        /// Normalizes the reference, looks up its file name and counts it as found when any indexed
        /// folder for that name contains the reference's directory part. For example,
        /// Textures\Icons\Ore.DDS becomes textures/icons/ore.dds with the platform separator, key
        /// "ore.dds" and directory "textures/icons", which a folder ending in
        /// content/textures/icons contains.
        /// </summary>
        private void AnalyzeEntry(string propName, string innerText, Dictionary<string, List<string>> contentFiles, DefinitionFileInfo defFileInfo, List<string> contentFilesFound)
        {
            // Slashes and case are normalized to match the lowercase, separator-normalized keys and
            // folders built in m_analyzeButton_Click.
            var innerTextTransformed = innerText;
            innerTextTransformed = innerTextTransformed.Replace('\\', '/').Replace('/', Path.DirectorySeparatorChar);
            innerTextTransformed = innerTextTransformed.ToLowerInvariant();

            String dir = Path.GetFileName(innerTextTransformed);

            // Values without an extension, such as plain identifiers, are not treated as file
            // references.
            if (!Path.HasExtension(dir))
            {
                return;
            }

            var found = false;
            if (contentFiles.ContainsKey(dir))
            {
                foreach (var path in contentFiles[dir])
                {
                    // For a bare name such as "ore.dds" the directory part is empty, and every
                    // path contains the empty string, so any indexed folder matches.
                    var innerTextSub = Path.GetDirectoryName(innerTextTransformed);
                    if (path.Contains(innerTextSub))
                    {
                        found = true;
                    }
                }

                if (!found)
                {
                    // Unresolved references are kept on the definition info under the property
                    // name.
                    defFileInfo.AddValue(propName, innerTextTransformed);
                }
            }
            else
            {
                defFileInfo.AddValue(propName, innerTextTransformed);
            }

            // Each found name is queued for removal only once.
            if (found && !contentFilesFound.Contains(dir))
            {
                contentFilesFound.Add(dir);
            }
        }

        /// <summary>
        /// Collects property names from .cs files in every subdirectory, skipping paths with a bin
        /// segment. Each subdirectory is searched recursively again, so nested files are read more
        /// than once, and the Contains check keeps the output unique. Files directly in sourcesPath
        /// are not read.
        /// </summary>
        List<string> GetPropertyNames(string sourcesPath)
        {
            var subdirs = Directory.GetDirectories(sourcesPath, "*", SearchOption.AllDirectories);
            List<string> files = new List<string>();
            foreach (var subdir in subdirs)
            {
                if (subdir.Contains(Path.DirectorySeparatorChar + "bin" + Path.DirectorySeparatorChar))
                {
                    continue;
                }
                var filesInSubdir = Directory.GetFiles(subdir, "*.cs", SearchOption.AllDirectories);
                files.AddRange(filesInSubdir);
            }

            List<string> output = new List<string>();

            foreach (var file in files)
            {
                using (StreamReader reader = new StreamReader(file))
                {
                    while (!reader.EndOfStream)
                    {
                        var line = reader.ReadLine();
                        // After a marker line, reads ahead to the next line containing "public
                        // string" in any case and takes its third space-separated token. "public
                        // string Icon;" gives "Icon", and "public string Model { get; set; }"
                        // gives "Model". Lines consumed by this search are not checked for the
                        // marker.
                        if (!line.Contains("ModdableContentFile"))
                        {
                            continue;
                        }
                        string nextLine = null;
                        do
                        {
                            nextLine = reader.ReadLine();
                        } while (nextLine != null && !nextLine.ToLowerInvariant().Contains("public string"));

                        if (nextLine != null)
                        {
                            nextLine = nextLine.Trim();
                            var split = nextLine.Split(' ');
                            var index = split[2].IndexOf(';');
                            string propName;
                            if (index > 0)
                            {
                                propName = split[2].Substring(0, index);
                            }
                            else
                            {
                                propName = split[2];
                            }
                            if (!output.Contains(propName))
                            {
                                output.Add(propName);
                            }
                        }
                    }
                }
            }

            return output;
        }

        public void InitFromSettings(ModelBuilderSettings mbs)
        {
            m_sourcesBrowseEditor.Value = mbs.SourcesPath;
        }

        /// <summary>
        /// Writes the current sources folder back into the caller's settings.
        /// </summary>
        public void GetSettings(ref ModelBuilderSettings mbs)
        {
            mbs.SourcesPath = m_sourcesBrowseEditor.Value;
        }

        /// <summary>
        /// Uses the checkbox text as the extension key, then redraws the last result, if any, with
        /// the new filter set.
        /// </summary>
        private void OnFilterChanged(object sender, StateChangedEventArgs args)
        {
            RadCheckBox checkBox = sender as RadCheckBox;

            if (args.ToggleState == Telerik.WinControls.Enumerations.ToggleState.On)
            {
                m_selectedFilters.Add(checkBox.Text);
            }
            else
            {
                m_selectedFilters.Remove(checkBox.Text);
            }

            if (m_lastWorkResult != null)
            {
                UpdateContentFilesList(m_lastWorkResult.LeftContentFiles);
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Lays out the controls and wires the Click and ToggleStateChanged handlers. Space
        /// Engineers starts selected and Abort disabled; this must run before the constructor sets
        /// the filter checkboxes.
        /// </summary>
        private void InitializeComponent()
        {
            this.m_sourcesLabel = new RadLabel();
            this.m_sourcesBrowseEditor = new RadBrowseEditor();
            this.m_analyzeButton = new RadButton();
            this.m_progressBar = new RadProgressBar();
            this.m_fileInProgress = new RadLabel();
            this.m_resultTextBox = new RadTextBox();
            this.m_medievalRadio = new RadRadioButton();
            this.m_spaceRadio = new RadRadioButton();
            this.m_abortAnalyzing = new RadButton();
            this.m_missingFilesLabel = new RadLabel();
            this.m_resultContentTextBox = new RadTextBox();
            this.m_resultSplitContainer = new RadSplitContainer();
            this.splitPanel1 = new SplitPanel();
            this.splitPanel2 = new SplitPanel();
            this.m_contentInDefinitions = new RadLabel();
            this.m_filterContentLabel = new RadLabel();
            this.m_xwmFilterCb = new RadCheckBox();
            this.m_ddsFilterCb = new RadCheckBox();
            this.m_mwmFilterCb = new RadCheckBox();
            this.m_mwlFilterCb = new RadCheckBox();
            this.m_wmvFilterCb = new RadCheckBox();
            this.m_wavFilterCb = new RadCheckBox();
            this.m_vx2FilterCb = new RadCheckBox();
            ((ISupportInitialize)(this.m_sourcesLabel)).BeginInit();
            ((ISupportInitialize)(this.m_sourcesBrowseEditor)).BeginInit();
            ((ISupportInitialize)(this.m_analyzeButton)).BeginInit();
            ((ISupportInitialize)(this.m_progressBar)).BeginInit();
            ((ISupportInitialize)(this.m_fileInProgress)).BeginInit();
            ((ISupportInitialize)(this.m_resultTextBox)).BeginInit();
            ((ISupportInitialize)(this.m_medievalRadio)).BeginInit();
            ((ISupportInitialize)(this.m_spaceRadio)).BeginInit();
            ((ISupportInitialize)(this.m_abortAnalyzing)).BeginInit();
            ((ISupportInitialize)(this.m_missingFilesLabel)).BeginInit();
            ((ISupportInitialize)(this.m_resultContentTextBox)).BeginInit();
            ((ISupportInitialize)(this.m_resultSplitContainer)).BeginInit();
            this.m_resultSplitContainer.SuspendLayout();
            ((ISupportInitialize)(this.splitPanel1)).BeginInit();
            this.splitPanel1.SuspendLayout();
            ((ISupportInitialize)(this.splitPanel2)).BeginInit();
            this.splitPanel2.SuspendLayout();
            ((ISupportInitialize)(this.m_contentInDefinitions)).BeginInit();
            ((ISupportInitialize)(this.m_filterContentLabel)).BeginInit();
            ((ISupportInitialize)(this.m_xwmFilterCb)).BeginInit();
            ((ISupportInitialize)(this.m_ddsFilterCb)).BeginInit();
            ((ISupportInitialize)(this.m_mwmFilterCb)).BeginInit();
            ((ISupportInitialize)(this.m_mwlFilterCb)).BeginInit();
            ((ISupportInitialize)(this.m_wmvFilterCb)).BeginInit();
            ((ISupportInitialize)(this.m_wavFilterCb)).BeginInit();
            ((ISupportInitialize)(this.m_vx2FilterCb)).BeginInit();
            ((ISupportInitialize)(this)).BeginInit();
            this.SuspendLayout();
            // 
            // m_sourcesLabel
            // 
            this.m_sourcesLabel.Location = new System.Drawing.Point(12, 12);
            this.m_sourcesLabel.Name = "m_sourcesLabel";
            this.m_sourcesLabel.Size = new System.Drawing.Size(80, 18);
            this.m_sourcesLabel.TabIndex = 0;
            this.m_sourcesLabel.Text = "Sources folder:";
            // 
            // m_sourcesBrowseEditor
            // 
            this.m_sourcesBrowseEditor.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_sourcesBrowseEditor.DialogType = BrowseEditorDialogType.FolderBrowseDialog;
            this.m_sourcesBrowseEditor.Location = new System.Drawing.Point(99, 10);
            this.m_sourcesBrowseEditor.Name = "m_sourcesBrowseEditor";
            this.m_sourcesBrowseEditor.ReadOnly = false;
            this.m_sourcesBrowseEditor.Size = new System.Drawing.Size(772, 20);
            this.m_sourcesBrowseEditor.TabIndex = 1;
            // 
            // m_analyzeButton
            // 
            this.m_analyzeButton.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.m_analyzeButton.Location = new System.Drawing.Point(877, 8);
            this.m_analyzeButton.Name = "m_analyzeButton";
            this.m_analyzeButton.Size = new System.Drawing.Size(110, 24);
            this.m_analyzeButton.TabIndex = 2;
            this.m_analyzeButton.Text = "Analyze";
            this.m_analyzeButton.Click += new EventHandler(this.m_analyzeButton_Click);
            // 
            // m_progressBar
            // 
            this.m_progressBar.Anchor = AnchorStyles.Top | AnchorStyles.Left | AnchorStyles.Right;
            this.m_progressBar.Location = new System.Drawing.Point(12, 84);
            this.m_progressBar.Name = "m_progressBar";
            this.m_progressBar.ShowProgressIndicators = true;
            this.m_progressBar.Size = new System.Drawing.Size(859, 24);
            this.m_progressBar.TabIndex = 3;
            this.m_progressBar.Text = "0 %";
            // 
            // m_fileInProgress
            // 
            this.m_fileInProgress.Location = new System.Drawing.Point(12, 60);
            this.m_fileInProgress.Name = "m_fileInProgress";
            this.m_fileInProgress.Size = new System.Drawing.Size(2, 2);
            this.m_fileInProgress.TabIndex = 1;
            // 
            // m_resultTextBox
            // 
            this.m_resultTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.m_resultTextBox.AutoSize = false;
            this.m_resultTextBox.Location = new System.Drawing.Point(3, 20);
            this.m_resultTextBox.Multiline = true;
            this.m_resultTextBox.Name = "m_resultTextBox";
            this.m_resultTextBox.ReadOnly = true;
            this.m_resultTextBox.ScrollBars = ScrollBars.Both;
            this.m_resultTextBox.Size = new System.Drawing.Size(481, 463);
            this.m_resultTextBox.TabIndex = 4;
            // 
            // m_medievalRadio
            // 
            this.m_medievalRadio.Location = new System.Drawing.Point(135, 36);
            this.m_medievalRadio.Name = "m_medievalRadio";
            this.m_medievalRadio.Size = new System.Drawing.Size(117, 18);
            this.m_medievalRadio.TabIndex = 5;
            this.m_medievalRadio.TabStop = false;
            this.m_medievalRadio.Text = "Medieval Engineers";
            // 
            // m_spaceRadio
            // 
            this.m_spaceRadio.CheckState = CheckState.Checked;
            this.m_spaceRadio.Location = new System.Drawing.Point(12, 36);
            this.m_spaceRadio.Name = "m_spaceRadio";
            this.m_spaceRadio.Size = new System.Drawing.Size(101, 18);
            this.m_spaceRadio.TabIndex = 6;
            this.m_spaceRadio.Text = "Space Engineers";
            this.m_spaceRadio.ToggleState = Telerik.WinControls.Enumerations.ToggleState.On;
            // 
            // m_abortAnalyzing
            // 
            this.m_abortAnalyzing.Anchor = AnchorStyles.Top | AnchorStyles.Right;
            this.m_abortAnalyzing.Enabled = false;
            this.m_abortAnalyzing.Location = new System.Drawing.Point(877, 84);
            this.m_abortAnalyzing.Name = "m_abortAnalyzing";
            this.m_abortAnalyzing.Size = new System.Drawing.Size(110, 24);
            this.m_abortAnalyzing.TabIndex = 7;
            this.m_abortAnalyzing.Text = "Abort";
            this.m_abortAnalyzing.Click += new EventHandler(this.m_abortAnalyzing_Click);
            // 
            // m_missingFilesLabel
            // 
            this.m_missingFilesLabel.Location = new System.Drawing.Point(3, 3);
            this.m_missingFilesLabel.Name = "m_missingFilesLabel";
            this.m_missingFilesLabel.Size = new System.Drawing.Size(124, 18);
            this.m_missingFilesLabel.TabIndex = 2;
            this.m_missingFilesLabel.Text = "Missing files in content:";
            // 
            // m_resultContentTextBox
            // 
            this.m_resultContentTextBox.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.m_resultContentTextBox.AutoSize = false;
            this.m_resultContentTextBox.Location = new System.Drawing.Point(3, 45);
            this.m_resultContentTextBox.Multiline = true;
            this.m_resultContentTextBox.Name = "m_resultContentTextBox";
            this.m_resultContentTextBox.ReadOnly = true;
            this.m_resultContentTextBox.ScrollBars = ScrollBars.Both;
            this.m_resultContentTextBox.Size = new System.Drawing.Size(481, 438);
            this.m_resultContentTextBox.TabIndex = 5;
            // 
            // m_resultSplitContainer
            // 
            this.m_resultSplitContainer.Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right;
            this.m_resultSplitContainer.Controls.Add(this.splitPanel1);
            this.m_resultSplitContainer.Controls.Add(this.splitPanel2);
            this.m_resultSplitContainer.Location = new System.Drawing.Point(12, 135);
            this.m_resultSplitContainer.Name = "m_resultSplitContainer";
            this.m_resultSplitContainer.RootElement.MinSize = new System.Drawing.Size(0, 0);
            this.m_resultSplitContainer.Size = new System.Drawing.Size(978, 486);
            this.m_resultSplitContainer.TabIndex = 8;
            this.m_resultSplitContainer.TabStop = false;
            this.m_resultSplitContainer.Text = "radSplitContainer1";
            // 
            // splitPanel1
            // 
            this.splitPanel1.Controls.Add(this.m_resultTextBox);
            this.splitPanel1.Controls.Add(this.m_missingFilesLabel);
            this.splitPanel1.Location = new System.Drawing.Point(0, 0);
            this.splitPanel1.Name = "splitPanel1";
            this.splitPanel1.RootElement.MinSize = new System.Drawing.Size(0, 0);
            this.splitPanel1.Size = new System.Drawing.Size(487, 486);
            this.splitPanel1.TabIndex = 0;
            this.splitPanel1.TabStop = false;
            this.splitPanel1.Text = "splitPanel1";
            // 
            // splitPanel2
            // 
            this.splitPanel2.Controls.Add(this.m_vx2FilterCb);
            this.splitPanel2.Controls.Add(this.m_wavFilterCb);
            this.splitPanel2.Controls.Add(this.m_wmvFilterCb);
            this.splitPanel2.Controls.Add(this.m_mwlFilterCb);
            this.splitPanel2.Controls.Add(this.m_mwmFilterCb);
            this.splitPanel2.Controls.Add(this.m_ddsFilterCb);
            this.splitPanel2.Controls.Add(this.m_xwmFilterCb);
            this.splitPanel2.Controls.Add(this.m_filterContentLabel);
            this.splitPanel2.Controls.Add(this.m_resultContentTextBox);
            this.splitPanel2.Controls.Add(this.m_contentInDefinitions);
            this.splitPanel2.Location = new System.Drawing.Point(491, 0);
            this.splitPanel2.Name = "splitPanel2";
            this.splitPanel2.RootElement.MinSize = new System.Drawing.Size(0, 0);
            this.splitPanel2.Size = new System.Drawing.Size(487, 486);
            this.splitPanel2.TabIndex = 1;
            this.splitPanel2.TabStop = false;
            this.splitPanel2.Text = "splitPanel2";
            // 
            // m_contentInDefinitions
            // 
            this.m_contentInDefinitions.Location = new System.Drawing.Point(3, 27);
            this.m_contentInDefinitions.Name = "m_contentInDefinitions";
            this.m_contentInDefinitions.Size = new System.Drawing.Size(158, 18);
            this.m_contentInDefinitions.TabIndex = 3;
            this.m_contentInDefinitions.Text = "Missing content in Definitions:";
            // 
            // m_filterContentLabel
            // 
            this.m_filterContentLabel.Location = new System.Drawing.Point(3, 3);
            this.m_filterContentLabel.Name = "m_filterContentLabel";
            this.m_filterContentLabel.Size = new System.Drawing.Size(38, 18);
            this.m_filterContentLabel.TabIndex = 4;
            this.m_filterContentLabel.Text = "Filters:";
            // 
            // m_xwmFilterCb
            // 
            this.m_xwmFilterCb.Location = new System.Drawing.Point(47, 3);
            this.m_xwmFilterCb.Name = "m_xwmFilterCb";
            this.m_xwmFilterCb.Size = new System.Drawing.Size(43, 18);
            this.m_xwmFilterCb.TabIndex = 6;
            this.m_xwmFilterCb.Text = "xwm";
            this.m_xwmFilterCb.ToggleStateChanged += new StateChangedEventHandler(this.OnFilterChanged);
            // 
            // m_ddsFilterCb
            // 
            this.m_ddsFilterCb.Location = new System.Drawing.Point(96, 3);
            this.m_ddsFilterCb.Name = "m_ddsFilterCb";
            this.m_ddsFilterCb.Size = new System.Drawing.Size(38, 18);
            this.m_ddsFilterCb.TabIndex = 7;
            this.m_ddsFilterCb.Text = "dds";
            this.m_ddsFilterCb.ToggleStateChanged += new StateChangedEventHandler(this.OnFilterChanged);
            // 
            // m_mwmFilterCb
            // 
            this.m_mwmFilterCb.Location = new System.Drawing.Point(140, 3);
            this.m_mwmFilterCb.Name = "m_mwmFilterCb";
            this.m_mwmFilterCb.Size = new System.Drawing.Size(48, 18);
            this.m_mwmFilterCb.TabIndex = 7;
            this.m_mwmFilterCb.Text = "mwm";
            this.m_mwmFilterCb.ToggleStateChanged += new StateChangedEventHandler(this.OnFilterChanged);
            // 
            // m_mwlFilterCb
            // 
            this.m_mwlFilterCb.Location = new System.Drawing.Point(194, 3);
            this.m_mwlFilterCb.Name = "m_mwlFilterCb";
            this.m_mwlFilterCb.Size = new System.Drawing.Size(41, 18);
            this.m_mwlFilterCb.TabIndex = 7;
            this.m_mwlFilterCb.Text = "mwl";
            this.m_mwlFilterCb.ToggleStateChanged += new StateChangedEventHandler(this.OnFilterChanged);
            // 
            // m_wmvFilterCb
            // 
            this.m_wmvFilterCb.Location = new System.Drawing.Point(241, 3);
            this.m_wmvFilterCb.Name = "m_wmvFilterCb";
            this.m_wmvFilterCb.Size = new System.Drawing.Size(44, 18);
            this.m_wmvFilterCb.TabIndex = 7;
            this.m_wmvFilterCb.Text = "wmv";
            this.m_wmvFilterCb.ToggleStateChanged += new StateChangedEventHandler(this.OnFilterChanged);
            // 
            // m_wavFilterCb
            // 
            this.m_wavFilterCb.Location = new System.Drawing.Point(291, 3);
            this.m_wavFilterCb.Name = "m_wavFilterCb";
            this.m_wavFilterCb.Size = new System.Drawing.Size(40, 18);
            this.m_wavFilterCb.TabIndex = 7;
            this.m_wavFilterCb.Text = "wav";
            this.m_wavFilterCb.ToggleStateChanged += new StateChangedEventHandler(this.OnFilterChanged);
            // 
            // m_vx2FilterCb
            // 
            this.m_vx2FilterCb.Location = new System.Drawing.Point(337, 3);
            this.m_vx2FilterCb.Name = "m_vx2FilterCb";
            this.m_vx2FilterCb.Size = new System.Drawing.Size(37, 18);
            this.m_vx2FilterCb.TabIndex = 7;
            this.m_vx2FilterCb.Text = "vx2";
            this.m_vx2FilterCb.ToggleStateChanged += new StateChangedEventHandler(this.OnFilterChanged);
            // 
            // ContentAnalyzer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(999, 630);
            this.Controls.Add(this.m_resultSplitContainer);
            this.Controls.Add(this.m_abortAnalyzing);
            this.Controls.Add(this.m_spaceRadio);
            this.Controls.Add(this.m_medievalRadio);
            this.Controls.Add(this.m_fileInProgress);
            this.Controls.Add(this.m_progressBar);
            this.Controls.Add(this.m_analyzeButton);
            this.Controls.Add(this.m_sourcesBrowseEditor);
            this.Controls.Add(this.m_sourcesLabel);
            this.Name = "ContentAnalyzer";
            this.RootElement.ApplyShapeToControl = true;
            this.Text = "ContentAnalyzer";
            ((ISupportInitialize)(this.m_sourcesLabel)).EndInit();
            ((ISupportInitialize)(this.m_sourcesBrowseEditor)).EndInit();
            ((ISupportInitialize)(this.m_analyzeButton)).EndInit();
            ((ISupportInitialize)(this.m_progressBar)).EndInit();
            ((ISupportInitialize)(this.m_fileInProgress)).EndInit();
            ((ISupportInitialize)(this.m_resultTextBox)).EndInit();
            ((ISupportInitialize)(this.m_medievalRadio)).EndInit();
            ((ISupportInitialize)(this.m_spaceRadio)).EndInit();
            ((ISupportInitialize)(this.m_abortAnalyzing)).EndInit();
            ((ISupportInitialize)(this.m_missingFilesLabel)).EndInit();
            ((ISupportInitialize)(this.m_resultContentTextBox)).EndInit();
            ((ISupportInitialize)(this.m_resultSplitContainer)).EndInit();
            this.m_resultSplitContainer.ResumeLayout(false);
            ((ISupportInitialize)(this.splitPanel1)).EndInit();
            this.splitPanel1.ResumeLayout(false);
            this.splitPanel1.PerformLayout();
            ((ISupportInitialize)(this.splitPanel2)).EndInit();
            this.splitPanel2.ResumeLayout(false);
            this.splitPanel2.PerformLayout();
            ((ISupportInitialize)(this.m_contentInDefinitions)).EndInit();
            ((ISupportInitialize)(this.m_filterContentLabel)).EndInit();
            ((ISupportInitialize)(this.m_xwmFilterCb)).EndInit();
            ((ISupportInitialize)(this.m_ddsFilterCb)).EndInit();
            ((ISupportInitialize)(this.m_mwmFilterCb)).EndInit();
            ((ISupportInitialize)(this.m_mwlFilterCb)).EndInit();
            ((ISupportInitialize)(this.m_wmvFilterCb)).EndInit();
            ((ISupportInitialize)(this.m_wavFilterCb)).EndInit();
            ((ISupportInitialize)(this.m_vx2FilterCb)).EndInit();
            ((ISupportInitialize)(this)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
