using System.Reactive.Concurrency;
using System.Windows;
using ReactiveUI;

namespace Pritelio.ProgenesisDongleLicenser
{
	public partial class App : System.Windows.Application
	{
		protected override void OnStartup(StartupEventArgs e)
		{
			base.OnStartup(e);
			// Commands made without an output scheduler notify and run their subscribers here.
			RxApp.MainThreadScheduler = new DispatcherScheduler(Dispatcher);
			// The first window made becomes the application's MainWindow.
			new MainWindow().Show();
		}
	}
}
