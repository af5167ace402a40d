using System;
using System.Reactive.Concurrency;
using System.Windows;
using System.Windows.Interop;

namespace Pritelio.ProgenesisDongleLicenser
{
	public partial class MainWindow : Window, System.Windows.Forms.IWin32Window
	{
		public MainWindow()
		{
			InitializeComponent();
			DataContext = new MainWindowViewModel(new DispatcherScheduler(Dispatcher), this);
		}

		public IntPtr Handle
		{
			// Zero until the window's handle is created, e.g. before Show.
			get { return new WindowInteropHelper(this).Handle; }
		}
	}
}
