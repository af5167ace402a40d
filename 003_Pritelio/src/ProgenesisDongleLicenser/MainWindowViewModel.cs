/*
 * Owns the contact details and dongle licenser view models, both sharing one contact details
 * instance. Switches the main area between them as contact details are set or cleared.
 */
using System;
using System.Reactive.Concurrency;
using System.Windows.Forms;
using ReactiveUI;

namespace Pritelio.ProgenesisDongleLicenser
{
	public class MainWindowViewModel : ReactiveObject
	{
		object mainViewDataContext;

		readonly ContactDetailsViewModel contactDetailsViewModel;
		readonly DongleLicenserViewModel dongleLicenserViewModel;

		public MainWindowViewModel(IScheduler uiScheduler, IWin32Window parentWindow)
		{
			contactDetailsViewModel = new ContactDetailsViewModel();
			dongleLicenserViewModel = new DongleLicenserViewModel(contactDetailsViewModel, uiScheduler, parentWindow);

			MainViewDataContext = contactDetailsViewModel;

			// ContactDetailsAreSet replays its current value on subscribe, so this runs at once
			// with false and keeps the contact view showing.
			contactDetailsViewModel.ContactDetailsAreSet.Subscribe(
				contactDetailsSet =>
					{
						if (contactDetailsSet)
							MainViewDataContext = dongleLicenserViewModel;
						else
							MainViewDataContext = contactDetailsViewModel;
					});
		}

		public object MainViewDataContext
		{
			get { return mainViewDataContext; }
			set { this.RaiseAndSetIfChanged(ref mainViewDataContext, value); }
		}

		public string Version
		{
			get
			{
				// Uses the entry assembly, the launched executable, rather than this class's own
				// assembly.
				return System.Reflection.Assembly.GetEntryAssembly().GetName().Version.ToString();
			}
		}

	}
}
