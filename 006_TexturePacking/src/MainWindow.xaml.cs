/*
 * Main window of the texture packing tool. The constructor restores the saved profile and menu
 * options, subscribes to the controller's job events and packs any command-line files. A drop goes
 * either to Pack, which checks the active profile before handing the files to the controller, or
 * to Assemble, which builds an AssembleJob from the assembler window's fields and starts it
 * without the controller. m_infos is the list bound to lbInfo: controller jobs update the entry
 * that matches their job, while messages and assemble jobs add new entries. Menu handlers change
 * the active profile or the local options and serialize LocalSettings at once.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using TexturePacking.Entities;
using TexturePacking.TextureArrayEntities;
using TexturePacking.Windows;

namespace TexturePacking
{
	/// <summary>
	/// Drop target of the tool: dropped files and folders become jobs of the JobController, or one
	/// assemble job when "Assemble dropped images" is checked, and every job and message is listed
	/// as an Info. Job events come from worker threads, so they are handed to the dispatcher.
	/// </summary>
	public partial class MainWindow : Window
	{
		private JobController m_controller = new JobController();
		private ObservableCollection<Info> m_infos = new ObservableCollection<Info>();
		private AssemblerSettingsWindow m_assemblerWindow;
		/// <summary>
		/// True only when the window starts with files and KeepOpen is off; any job error clears
		/// it, and NoJob closes the window only while it is still true.
		/// </summary>
		private bool m_closeWhenDone;

		public MainWindow(string[] files)
		{
			InitializeComponent();
			lbInfo.ItemsSource = m_infos;
			var settings = MySettingsProvider.Instance;
			// The jobs pack into this folder, and nothing else creates it.
			Directory.CreateDirectory(settings.Active.TempFolderPath);
			// The saved profile is restored only if that name is still one of SettingNames;
			// otherwise the provider's current active profile stays.
			var local = settings.LocalSettings;
			if (local.SelectedProfileName != null && settings.SettingNames.Contains(local.SelectedProfileName))
				settings.MakeActive(settings.Get(local.SelectedProfileName));
			miVerbose.IsChecked = local.Verbose;
			miKeepOpen.IsChecked = local.KeepOpen;
			miGenerateDefaults.IsChecked = local.GenerateDefaults;
			tbOutputPath.Text = local.OutputFilePath;
			FillProfileMenu();

			// SetJobStatus finds or creates the entry, so every event of one job updates that
			// job's single line instead of adding new ones.
			m_controller.NewJob += (s, e) => OnUi(() => SetJobStatus(e, InfoStatus.waiting));
			m_controller.StartingJob += (s, e) => OnUi(() => SetJobStatus(e, InfoStatus.running));
			m_controller.FinishedJob += (s, e) => OnUi(() => SetJobStatus(e, InfoStatus.finished));
			// Clearing the flag before showing the error keeps the window open, so the failure
			// stays visible after the last job ends.
			m_controller.ErrorJob += (s, e) => OnUi(() => { m_closeWhenDone = false; SetJobStatus(e, InfoStatus.error); });
			m_controller.Message += (s, e) => OnUi(() => AddMessage(e.Name, e.Content, InfoStatus.waiting));
			m_controller.NoJob += (s, e) => OnUi(() => { if (m_closeWhenDone) Close(); });
			NewSettingsInfo();

			// Files given on the command line close the window when packed, unless KeepOpen is set
			// or a job failed.
			if (files.Length > 0)
			{
				m_closeWhenDone = !local.KeepOpen;
				Pack(files.ToList());
			}
		}

		private AssemblerSettingsWindow AssemblerWindow
		{
			// Created once, with this window as Owner, and then reused, so its fields keep their
			// values between drops; Assemble reads those fields even if the window was never
			// shown.
			get { return m_assemblerWindow ?? (m_assemblerWindow = new AssemblerSettingsWindow { Owner = this }); }
		}

		public void NewSettingsInfo()
		{
			var profile = MySettingsProvider.Instance.Active;
			// For example, a valid profile whose config file is a.xml with 3 textures shows
			// "a.xml: 3 output textures" as updated; an invalid one shows "a.xml: invalid
			// settings" as an error.
			var valid = profile.ValidateSettings();
			AddMessage(MySettingsProvider.Instance.ActiveName, profile.ConfigFile + (valid ? ": " + profile.Textures.Count + " output textures" : ": invalid settings"),
				valid ? InfoStatus.updated : InfoStatus.error);
		}

		private void OnUi(Action action)
		{
			Dispatcher.BeginInvoke(action);
		}

		private void AddMessage(string name, string content, InfoStatus status)
		{
			m_infos.Add(new Info { Name = name, Content = content, Status = status });
			// Scrolls to the entry just added, so the newest message stays in view.
			lbInfo.ScrollIntoView(m_infos[m_infos.Count - 1]);
		}

		private void SetJobStatus(InfoEventArgs e, InfoStatus status)
		{
			// Entries are matched by job reference, so a restarted job reuses its old line instead
			// of adding another.
			var info = m_infos.FirstOrDefault(i => i.Job == e.Job);
			if (info == null)
				m_infos.Add(info = new Info { ID = e.ID, Name = e.Name, Job = e.Job });
			info.Status = status;
			info.Content = e.Content ?? string.Empty;
			// The list is redrawn by hand because changing Status and Content on an existing Info
			// is not a change to m_infos itself.
			lbInfo.Items.Refresh();
		}

		private void FillProfileMenu()
		{
			// The menu is rebuilt from scratch on every profile change, so the check mark always
			// follows the active profile.
			menuProfiles.Items.Clear();
			foreach (var name in MySettingsProvider.Instance.SettingNames)
			{
				// WPF menu headers read a single underscore as an access-key marker, so doubling
				// it shows "my_profile" as written; Tag keeps the real name for Profile_Click.
				var item = new MenuItem { Header = name.Replace("_", "__"), Tag = name, IsCheckable = true, IsChecked = name == MySettingsProvider.Instance.ActiveName };
				item.Click += Profile_Click;
				menuProfiles.Items.Add(item);
			}
		}

		private void Window_Drop(object sender, DragEventArgs e)
		{
			var files = e.Data.GetData(DataFormats.FileDrop) as string[];
			if (files == null)
				return;
			if (miAssemble.IsChecked)
				Assemble(files.SelectMany(f => Directory.Exists(f) ? Directory.GetFiles(f).OrderBy(n => n).ToArray() : new[] { f }).ToList());
			else
				Pack(files.ToList());
		}

		private void Pack(List<string> files)
		{
			// Jobs of a profile that does not validate would fail on its bad values, so none start.
			if (!MySettingsProvider.Instance.Active.ValidateSettings())
			{
				AddMessage(MySettingsProvider.Instance.ActiveName, "invalid settings: nothing is packed", InfoStatus.error);
				return;
			}
			m_controller.NewDrop(files);
		}

		/// <summary>
		/// The images go to texassemble in their dropped order, with the assembler window's settings.
		/// </summary>
		private void Assemble(List<string> files)
		{
			var window = AssemblerWindow;
			var mode = window.SelectedAssemblerMode;
			// The image count is checked against the mode before anything runs, and on a mismatch
			// the mode's caption and the dropped count are shown as an error.
			if (!AssembleJob.HasValidImageCount(mode, files.Count))
			{
				AddMessage(mode.ToString(), window.AssemblerModeEnumCaptions[mode] + " (" + files.Count + " dropped)", InfoStatus.error);
				return;
			}
			int width, height, mipmaps;
			// A field that does not parse leaves its value at 0, since TryParse sets its out value
			// to 0 on failure.
			int.TryParse(window.tbWidth.Text, out width);
			int.TryParse(window.tbHeight.Text, out height);
			int.TryParse(window.tbMipmpasCount.Text, out mipmaps);
			// The format is the Key of the selected pair only when compression is checked, and
			// null otherwise; comparing to true also treats an unset check box as unchecked.
			var format = window.cbDoCompression.IsChecked == true ? ((KeyValuePair<string, string>)window.cbbCompressFormat.SelectedItem).Key : null;
			var job = new AssembleJob(files, mode, width, height, mipmaps, format, window.cbIsInputLinear.IsChecked == true);

			// This entry has no Job, so RestartJob_Click ignores it and a failed assemble cannot
			// be restarted from the list.
			var info = new Info { Name = Path.GetFileName(job.OutputFile), Status = InfoStatus.running };
			m_infos.Add(info);
			job.Message += (s, e) => OnUi(() => AddMessage(info.Name, e.Content, InfoStatus.waiting));
			job.ErrorMessage += (s, e) => OnUi(() => { info.Status = InfoStatus.error; info.Content = e.Content; lbInfo.Items.Refresh(); });
			job.Finished += (s, e) => OnUi(() => { info.Status = InfoStatus.finished; lbInfo.Items.Refresh(); });
			job.Start();
		}

		private void RestartJob_Click(object sender, RoutedEventArgs e)
		{
			var info = (Info)((FrameworkElement)sender).DataContext;
			// Only failed controller jobs restart; the controller reports the restart through the
			// same events, which update this same entry.
			if (info.Job != null && info.Status == InfoStatus.error)
				m_controller.RestartJob(info.Job);
		}

		private void Profile_Click(object sender, RoutedEventArgs e)
		{
			var name = (string)((MenuItem)sender).Tag;
			var settings = MySettingsProvider.Instance;
			settings.MakeActive(settings.Get(name));
			// Storing the name lets the constructor restore this profile on the next start.
			settings.LocalSettings.SelectedProfileName = name;
			settings.LocalSettings.Serialize();
			FillProfileMenu();
			NewSettingsInfo();
		}

		private void ProfileSettings_Click(object sender, RoutedEventArgs e)
		{
			// The profile line is only refreshed when the dialog returns true.
			if (new SettingsWindow { Owner = this }.ShowDialog() == true)
				NewSettingsInfo();
		}

		private void AssemblerSettings_Click(object sender, RoutedEventArgs e)
		{
			// Shown modeless, so the user can keep dropping files while it is open.
			AssemblerWindow.Show();
		}

		private void LocalOption_Click(object sender, RoutedEventArgs e)
		{
			var local = MySettingsProvider.Instance.LocalSettings;
			// All three options are written from the menu state whichever item was clicked, so one
			// handler serves all of them.
			local.Verbose = miVerbose.IsChecked;
			local.KeepOpen = miKeepOpen.IsChecked;
			local.GenerateDefaults = miGenerateDefaults.IsChecked;
			local.Serialize();
		}

		private void OutputPath_LostFocus(object sender, RoutedEventArgs e)
		{
			// The path is saved when the box loses focus, not on each keystroke.
			MySettingsProvider.Instance.LocalSettings.OutputFilePath = tbOutputPath.Text;
			MySettingsProvider.Instance.LocalSettings.Serialize();
		}
	}
}
