using System.Windows;

namespace TexturePacking
{
	/// <summary>
	/// Files and folders given on the command line are packed as if dropped on the main window.
	/// </summary>
	public partial class App : Application
	{
		private void App_Startup(object sender, StartupEventArgs e)
		{
			new MainWindow(e.Args).Show();
		}
	}
}
