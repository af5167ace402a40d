using System;
using System.Management;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

namespace Pritelio.ProgenesisDongleLicenser
{
	public static class UsbMonitor
	{
		/// <summary>
		/// Fires when a device arrives (event type 2) or leaves (event type 3), as WMI reports it.
		/// </summary>
		public static IObservable<Unit> UsbDeviceChanges
		{
			get
			{
				return Observable.Create<Unit>(observer =>
					{
						var watcher = new ManagementEventWatcher(
							new WqlEventQuery("SELECT * FROM Win32_DeviceChangeEvent WHERE EventType = 2 OR EventType = 3"));
						watcher.EventArrived += (sender, args) => observer.OnNext(Unit.Default);
						watcher.Start();
						return Disposable.Create(() =>
							{
								watcher.Stop();
								watcher.Dispose();
							});
					});
			}
		}
	}
}
