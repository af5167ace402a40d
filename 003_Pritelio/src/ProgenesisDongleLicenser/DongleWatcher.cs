/*
 * Publishes the list of installed dongles, reading it again on every USB device change.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Reactive.Linq;
using Pritelio.Application.Security;

namespace Pritelio.ProgenesisDongleLicenser
{
	public class DongleWatcher
	{
		public DongleWatcher(HaspQuestioner haspQuestioner)
		{
			this.haspQuestioner = haspQuestioner;
		}

		public IObservable<ReadOnlyCollection<IHasp>> CurrentDongles
		{
			get
			{
                // The initial read runs when this property is read, not when it is subscribed.
                // Each change triggers a full fresh read, copied into a read-only list.
                return UsbMonitor.UsbDeviceChanges
					.Select(_ => ReadCurrentDongles())
					// Initial value
					.StartWith(ReadCurrentDongles());
			}
		}

		ReadOnlyCollection<IHasp> ReadCurrentDongles()
		{
			return new ReadOnlyCollection<IHasp>(haspQuestioner.AllInstalled().ToList());
		}

		readonly HaspQuestioner haspQuestioner;
	}
}
