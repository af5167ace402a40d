using System;
using System.Reactive;
using System.Reactive.Concurrency;
using System.Reactive.Linq;
using System.Windows.Forms;
using System.Windows.Input;
using Pritelio.Atlanta.Extensions;
using ReactiveUI;

namespace Pritelio.ProgenesisDongleLicenser
{
	/// <summary>
	/// Asks for a serial number and programs the key with it over the web, off the UI thread.
	/// </summary>
	public class ProgramDongleViewModel : ReactiveObject
	{
		public ProgramDongleViewModel(
			Action<string> onSuccessfulDongleProgramming,
			IDongleType dongle,
			IDongleType networkDongleForUpgrade,
			ContactDetailsViewModel contactDetailsViewModel,
			IScheduler uiScheduler,
			IWin32Window parentWindow,
			IShowDongleProgramErrors showDongleProgramErrors,
			string expectedProductName,
			string serialNumberDescription)
		{
			SerialNumberDescription = serialNumberDescription;

			// The command is also disabled while it runs.
			program = ReactiveCommand.CreateFromObservable<Unit, DongleProgramerUsingSerialNumberViaWeb.DongleProgramerResult>(
				_ =>
				{
					// SerialNumber is read when the command runs, not when it was made.
					var programmer = new DongleProgramerUsingSerialNumberViaWeb(SerialNumber);
					// Programming runs on the task pool so the UI stays responsive; results come
					// back through uiScheduler.
					return Observable.Start(
						() => programmer.UseSerialNumberToProgramDongle(
							dongle, networkDongleForUpgrade, parentWindow, uiScheduler, contactDetailsViewModel,
							DongleLicenserViewModel.ProductDumpFromDongle(), expectedProductName),
						RxApp.TaskpoolScheduler);
				},
				this.WhenAnyValue(me => me.SerialNumber, serialNumber => !string.IsNullOrEmpty(serialNumber)),
				uiScheduler);

			inProgress = program.IsExecuting.ToProperty(this, me => me.InProgress);

			// One result can carry both an error and a serial number: the error is shown first,
			// then success reported. Exceptions go to ThrownExceptions, not here.
			program.SubscribeChecked(
				result =>
				{
					if (!string.IsNullOrEmpty(result.ErrorToShow))
						showDongleProgramErrors.ShowErrorMessage(result.ErrorToShow);
					if (!string.IsNullOrEmpty(result.SerialNumberUsed))
						onSuccessfulDongleProgramming(result.SerialNumberUsed);
				});
		}

		public string SerialNumberDescription { get; private set; }

		string serialNumber;

		public string SerialNumber
		{
			get { return serialNumber; }
			// Raises a change only when the value differs, which also re-evaluates whether Program
			// can run; null or empty keeps it disabled.
			set { this.RaiseAndSetIfChanged(ref serialNumber, value); }
		}

		public bool InProgress { get { return inProgress.Value; } }

		public ICommand Program { get { return program; } }

		readonly ObservableAsPropertyHelper<bool> inProgress;
		readonly ReactiveCommand<Unit, DongleProgramerUsingSerialNumberViaWeb.DongleProgramerResult> program;
	}
}
