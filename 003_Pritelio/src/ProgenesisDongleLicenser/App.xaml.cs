using System.Windows;

namespace Pritelio.ProgenesisDongleLicenser
{
	public partial class App : System.Windows.Application
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			// The first window made becomes the application's MainWindow.
			new MainWindow().Show();
		}
	}
}
