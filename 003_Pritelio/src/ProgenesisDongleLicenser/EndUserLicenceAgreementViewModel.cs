/*
 * Holds the licence agreement choice for a product and publishes it through Continued when the
 * user continues.
 */
using System;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using System.Windows.Input;
using ReactiveUI;
using Pritelio.Atlanta.Extensions;

namespace Pritelio.ProgenesisDongleLicenser
{
    public class EndUserLicenceAgreementViewModel : ReactiveObject
    {
        public EndUserLicenceAgreementViewModel(string productName)
        {
            ProductName = productName;

            // Continue is enabled once either Accepted or Rejected is true; the command returns
            // its parameter unchanged.
            continueCommand = ReactiveCommand.Create<object, object>(
                parameter => parameter,
                this.WhenAnyValue(me => me.Accepted, me => me.Rejected, (a, r) => a || r),
                null);

            // Publishes the accepted flag, so continuing after rejecting sends false.
            continueCommand.SubscribeChecked(_ => continued.OnNext(accepted));
        }

        public string ProductName { get; }

        bool accepted;

        public bool Accepted
        {
            get { return accepted; }
            set { this.RaiseAndSetIfChanged(ref accepted, value); }
        }

        bool rejected;

        public bool Rejected
        {
            get { return rejected; }
            set { this.RaiseAndSetIfChanged(ref rejected, value); }
        }

        public ICommand ContinueCommand { get { return continueCommand; } }

        readonly ReactiveCommand<object, object> continueCommand;

        public IObservable<bool> Continued { get { return continued.AsObservable(); } }

        /// <summary>
        /// A plain Subject keeps no value, so only subscribers present when Continue runs receive
        /// it.
        /// </summary>
        readonly ISubject<bool> continued = new Subject<bool>();
    }
}
