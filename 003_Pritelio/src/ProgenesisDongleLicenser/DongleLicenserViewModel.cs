/*
 * Turns the stream of attached dongles into bindable licensing state and commands that program
 * them. Each dongle list from the watcher is mapped, one dongle at a time, to an IDongleType by
 * matching the dongle's security id against an XML product report. That mapped array is shared by
 * five derived properties. Programming runs in a modal window opened by AskForSerialNumber. On
 * success that window pushes dongleProgrammed, which replays the last dongle list through the same
 * mapping so the properties show the new contents, and then pulses SuccessOccurredTrigger.
 */
namespace Pritelio.ProgenesisDongleLicenser
{
    using Pritelio.Application.Security;
    using Pritelio.Atlanta.Extensions;
    using Pritelio.ProgenesisDongleLicenser.Properties;
    using ReactiveUI;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using System.Reactive;
    using System.Reactive.Concurrency;
    using System.Reactive.Linq;
    using System.Reactive.Subjects;
    using System.Runtime.CompilerServices;
    using System.Windows;
    using System.Windows.Forms;
    using System.Windows.Input;
    using System.Xml;
    using System.Xml.Linq;

    public class DongleLicenserViewModel : ReactiveObject
    {
        private readonly ObservableAsPropertyHelper<IDongleType> firstDongle;
        private readonly ObservableAsPropertyHelper<IDongleType> networkDongleForUpgrade;
        private readonly ObservableAsPropertyHelper<DongleState> dongleState;
        private readonly ObservableAsPropertyHelper<bool> canLicenceMetlin;
        private readonly ObservableAsPropertyHelper<bool> metlinIsLicensed;
        private readonly ReactiveCommand<object, object> sendSupportEmail;
        private readonly ReactiveCommand<object, object> launchNetworkSetupWebpage;
        private readonly ReactiveCommand<object, object> useSerialNumber;
        private readonly ReactiveCommand<object, object> useMetlinSerialNumber;
        /// <summary>
        /// Seeded with a value so CombineLatest can emit as soon as the first dongle list arrives;
        /// each later OnNext re-runs the mapping over the last known list without waiting for the
        /// watcher.
        /// </summary>
        private readonly ISubject<Unit> dongleProgrammed = new BehaviorSubject<Unit>(Unit.Default);
        /// <summary>
        /// Static, so every view model instance shares one questioner over all dongles.
        /// </summary>
        private static readonly HaspQuestioner haspQuestioner = new HaspQuestioner(new AllDongles());
        /// <summary>
        /// Backing value for SuccessOccurredTrigger; it rests at false between pulses.
        /// </summary>
        private bool successOccurredTrigger;

        public DongleLicenserViewModel(ContactDetailsViewModel contactDetailsViewModel, IScheduler uiScheduler, IWin32Window parentWindow)
        {
            DongleWatcher dongleWatcher = new DongleWatcher(haspQuestioner);
            // Published so that the single subscription to the watcher, made on its own event-loop
            // thread, feeds every downstream consumer.
            var currentDongles = dongleWatcher.CurrentDongles.SubscribeOn(new EventLoopScheduler()).Publish();
            // Published again so DetailsFromDongle, which builds a product report per dongle, runs
            // once per list rather than once per derived property.
            var dongleTypes = currentDongles.CombineLatest(dongleProgrammed, (x, _) => x).Select(hasps => hasps.Select(DetailsFromDongle).ToArray()).Publish();
            // True when any real dongle reports that Metlin can be licensed on it; an empty list
            // or one holding only NoDongle entries gives false.
            canLicenceMetlin = dongleTypes.Select(
                                        (IDongleType[] dongles) => dongles.Where(x => !(x is NoDongle)).Any(x => x.MetlinProductDongleStatus.CanLicense))
                                        .ToProperty(this, me => me.CanLicenseMetlin).ForceSubscription();

            metlinIsLicensed = dongleTypes.Select(
                                        (IDongleType[] dongles) => dongles.Where(x => !(x is NoDongle)).Any(x => x.MetlinProductDongleStatus.IsLicensed))
                                        .ToProperty(this, me => me.MetlinIsLicensed).ForceSubscription();

            // When an upgrade is possible this is the programmed single-seat dongle, so
            // programming targets it alongside the network dongle; otherwise it is the first real
            // dongle, or a fresh NoDongle when there is none.
            this.firstDongle = dongleTypes.Select(
                                        (IDongleType[] dongles) =>
                                            {
                                                IDongleType singleSeatDongle, networkDongle;
                                                if (CanPerformSingleSeatToNetworkUpgrade(dongles, out singleSeatDongle, out networkDongle))
                                                {
                                                    return singleSeatDongle;
                                                }

                                                return dongles.FirstOrDefault(x => !(x is NoDongle)) ?? new NoDongle();
                                            })
                                        .ToProperty(this, me => me.FirstDongle).ForceSubscription();

            // Null unless CanPerformSingleSeatToNetworkUpgrade succeeds, so consumers must expect
            // null in every other state.
            this.networkDongleForUpgrade = dongleTypes.Select(
                                        (IDongleType[] dongles) =>
                                            {
                                                IDongleType singleSeatDongle, networkDongle;
                                                if (CanPerformSingleSeatToNetworkUpgrade(dongles, out singleSeatDongle, out networkDongle))
                                                {
                                                    return networkDongle;
                                                }

                                                return null;
                                            })
                                        .ToProperty(this, me => me.NetworkDongleForUpgrade).ForceSubscription();
          
            // Classifies the real dongles by count and kind after dropping NoDongle entries, which
            // include unknown hardware types; the property starts as NoDongle until the first list
            // arrives. Example: one licensed ProductDongle gives ProgrammedSingleSeat, while a
            // licensed ProductDongle plus a NetworkDongle that is not full gives CanUpgrade.
            this.dongleState = dongleTypes.Select(
                                        (IDongleType[] dongles) =>
                                            {
                                                var relevantDongles = dongles.Where(x => !(x is NoDongle)).ToArray();
                                                if (relevantDongles.Length == 0)
                                                {
                                                    return DongleState.NoDongle;
                                                }

                                                if (relevantDongles.Length == 1)
                                                {
                                                    var singleDongle = relevantDongles.Single();
                                                    if (singleDongle is ProductDongle)
                                                    {
                                                        if (singleDongle.MainProductDongleStatus.IsLicensed)
                                                        {
                                                            return DongleState.ProgrammedSingleSeat;
                                                        }

                                                        return DongleState.UnprogrammedSingleSeat;
                                                    }

                                                    if (singleDongle is NetworkDongle)
                                                    {
                                                        // Full is checked before licensed, so a full network
                                                        // dongle reports FullNetwork even if it is also
                                                        // licensed.
                                                        if (singleDongle.MainProductDongleStatus.IsFull)
                                                        {
                                                            return DongleState.FullNetwork;
                                                        }

                                                        if (singleDongle.MainProductDongleStatus.IsLicensed)
                                                        {
                                                            return DongleState.ProgrammedNetwork;
                                                        }

                                                        return DongleState.UnprogrammedNetwork;
                                                    }

                                                    // Reached by any single real dongle that is neither
                                                    // a ProductDongle nor a NetworkDongle.
                                                    return DongleState.UnsupportedDongle;
                                                }

                                                if (relevantDongles.Length > 2)
                                                {
                                                    return DongleState.ThreeOrMoreDongles;
                                                }

                                                // Exactly two real dongles remain here, and they
                                                // must be one of each kind to reach an upgrade
                                                // state.
                                                var singleSeatDongle = dongles.FirstOrDefault(x => x is ProductDongle);
                                                var networkDongle = dongles.FirstOrDefault(x => x is NetworkDongle);
                                                if ((singleSeatDongle == null) || (networkDongle == null))
                                                {
                                                    return DongleState.TwoDonglesNotOfUpgradeType;
                                                }

                                                if (singleSeatDongle.MainProductDongleStatus.IsLicensed && !networkDongle.MainProductDongleStatus.IsFull)
                                                {
                                                    return DongleState.CanUpgrade;
                                                }

                                                // An unlicensed single-seat dongle next to a
                                                // licensed network dongle is read as an upgrade
                                                // already done.
                                                if (!singleSeatDongle.MainProductDongleStatus.IsLicensed && networkDongle.MainProductDongleStatus.IsLicensed)
                                                {
                                                    return DongleState.PostUpgrade;
                                                }

                                                return DongleState.SingleAndNetworkUpgradeNotPossible;
                                            })
                                        .ToProperty(this, me => me.DongleState, DongleState.NoDongle).ForceSubscription();

            // Downstream connects first so dongleTypes is already subscribed to currentDongles
            // when the watcher starts; in the other order the first dongle lists could go out
            // before anything listens.
            dongleTypes.Connect();
            currentDongles.Connect();

            // Each command just returns its parameter; the work is in the handler attached right
            // after it, which runs every time the command executes.
            this.sendSupportEmail = ReactiveCommand.Create<object, object>(parameter => parameter);
            // Process.Start with a mailto URI hands off to the default mail client with the
            // subject filled in.
            sendSupportEmail.SubscribeChecked(
                _ => Process.Start("mailto:support@vendor.example?subject=Problem with Progenesis Dongle Licenser"));

            this.launchNetworkSetupWebpage = ReactiveCommand.Create<object, object>(parameter => parameter);
            // Opens the network setup page in the default browser.
            launchNetworkSetupWebpage.SubscribeChecked(
                _ => Process.Start("http://www.vendor.example/dongles/network-setup/"));

            this.useSerialNumber =  ReactiveCommand.Create<object, object>(parameter => parameter);
            // Asks for a main serial number; the Metlin command differs only in the expected
            // product name and in the description shown.
            useSerialNumber.SubscribeChecked(
                _ => this.AskForSerialNumber(contactDetailsViewModel, uiScheduler, parentWindow, string.Empty, Resources.SerialNumber));

            this.useMetlinSerialNumber = ReactiveCommand.Create<object, object>(parameter => parameter);
            useMetlinSerialNumber.SubscribeChecked(
                _ =>
                    {
                        var eula = new EndUserLicenceAgreementView("Pritelio.ProgenesisDongleLicenser.Resources.MetlinEula.rtf")
                        {
                            DataContext = new EndUserLicenceAgreementViewModel("Waters® METLIN™ MS/MS Library for Progenesis QI")
                        };

                        // ShowDialog returns a nullable bool, and only an explicit true goes on;
                        // false or null ends the command without opening the programming window.
                        if (eula.ShowDialog() == true)
                        {
                            this.AskForSerialNumber(
                                contactDetailsViewModel, uiScheduler, parentWindow, ProductNames.Metlin, Resources.ActivationCode);
                        }
                    });
        }

        /// <summary>
        /// Opens a modal ProgramDongleWindow for one programming attempt and blocks until it
        /// closes. FirstDongle and NetworkDongleForUpgrade are passed as they are at this moment,
        /// so a dongle change while the dialog is open does not reach it. The success callback
        /// first signals dongleProgrammed so the dongle properties refresh, then closes the window,
        /// then pulses the trigger.
        /// </summary>
        private void AskForSerialNumber(
            ContactDetailsViewModel contactDetailsViewModel,
            IScheduler uiScheduler,
            IWin32Window parentWindow,
            string expectedProductName, 
            string serialNumberDescription)
        {
            var window = new ProgramDongleWindow();
            // Errors are shown relative to the programming window rather than the main window.
            var programErrorViewModel = new ShowDongleProgramErrors()
            {
                ParentWindow = window
            };

            Action<string> onSuccessfulDongleProgramming = successfulSerialNumber =>
                {
                    this.dongleProgrammed.OnNext(Unit.Default);
                    window.Close();
                    TiggerSuccessOccurred();
                };

            var programDongleViewModel = new ProgramDongleViewModel(onSuccessfulDongleProgramming, this.FirstDongle, this.NetworkDongleForUpgrade, contactDetailsViewModel, uiScheduler, parentWindow, programErrorViewModel, expectedProductName, serialNumberDescription);

            window.DataContext = programDongleViewModel;
            window.ShowDialog();
        }

        /// <summary>
        /// These read-only properties return the latest value of their ToProperty helpers, which
        /// raise change notifications each time the dongle stream emits.
        /// </summary>
        public bool CanLicenseMetlin
        {
            get
            {
                return this.canLicenceMetlin.Value;
            }
        }

        public bool MetlinIsLicensed
        {
            get
            {
                return this.metlinIsLicensed.Value;
            }
        }

        public IDongleType FirstDongle
        {
            get
            {
                return this.firstDongle.Value;
            }
        }

        public IDongleType NetworkDongleForUpgrade
        {
            get
            {
                return this.networkDongleForUpgrade.Value;
            }
        }

        public ICommand SendSupportEmail
        {
            get
            {
                return this.sendSupportEmail;
            }
        }

        public ICommand LaunchNetworkSetupWebpage
        {
            get
            {
                return this.launchNetworkSetupWebpage;
            }
        }

        public ICommand UseSerialNumber
        {
            get
            {
                return this.useSerialNumber;
            }
        }

        public ICommand UseMETLINSerialNumber
        {
            get
            {
                return this.useMetlinSerialNumber;
            }
        }

        public DongleState DongleState
        {
            get
            {
                return this.dongleState.Value;
            }
        }

        /// <summary>
        /// Needs at least one NetworkDongle that is not full and at least one licensed
        /// ProductDongle. On success it returns the first licensed ProductDongle and the first
        /// NetworkDongle in list order. On failure both outputs are null.
        /// </summary>
        private static bool CanPerformSingleSeatToNetworkUpgrade(IDongleType[] dongles, out IDongleType singleSeatDongle, out IDongleType networkDongle)
        {
            if (dongles.Any(dongle => dongle is NetworkDongle && !dongle.MainProductDongleStatus.IsFull) && dongles.Any(IsProgrammedProductDongle))
            {
                singleSeatDongle = dongles.First(IsProgrammedProductDongle);
                networkDongle = dongles.First(dongle => dongle is NetworkDongle);
                return true;
            }

            singleSeatDongle = null;
            networkDongle = null;
            return false;
        }

        /// <summary>
        /// Only ProductDongle instances count; a licensed network dongle gives false.
        /// </summary>
        private static bool IsProgrammedProductDongle(IDongleType dongle)
        {
            ProductDongle productDongle = dongle as ProductDongle;
            return productDongle != null && productDongle.MainProductDongleStatus.IsLicensed;
        }

        /// <summary>
        /// Maps one attached dongle to its details. A null hasp, a failed product report, or a
        /// report with no Hasp element whose id equals hasp.SecurityId each give NoDongle, which
        /// the derived properties treat as no dongle. The report is rebuilt on every call, so an
        /// array of n dongles builds n reports.
        /// </summary>
        private static IDongleType DetailsFromDongle(IHasp hasp)
        {
            if (hasp != null)
            {
                var productDump = ProductDumpFromDongle();
                if (productDump != null)
                {
                    var haspDetails = productDump.Descendants("Hasp").FirstOrDefault(x => x.Attribute("id").Value == hasp.SecurityId);
                    if (haspDetails != null)
                    {
                        return DetailsFrom(haspDetails, hasp);
                    }
                }
            }

            return new NoDongle();
        }

        /// <summary>
        /// Chooses the wrapper from the report's type attribute. A memory dongle is accepted only
        /// if every product installed on it is in the allowed set for that model; otherwise it
        /// becomes an UnsupportedDongle. NetHasp is accepted without any product check. Any other
        /// type becomes NoDongle and so drops out of every count.
        /// </summary>
        private static IDongleType DetailsFrom(XElement haspDetails, IHasp hasp)
        {
            string type = haspDetails.Attribute("type").Value;

            switch (type)
            {
                case "MemoHasp4":
                    return ContainsOnlyProducts(haspDetails, ProductNames.QIp, "Waters TransOmics Proteomics (includes stats)") 
                        ? (IDongleType)new QipDongle(haspDetails, hasp)
                        : new UnsupportedDongle();

                case "MemoHasp5":
                    return ContainsOnlyProducts(haspDetails, ProductNames.QI, "Waters TransOmics Metabolomics (includes stats)", ProductNames.Metlin)
                        ? (IDongleType)new QiDongle(haspDetails, hasp)
                        : new UnsupportedDongle();

                case "NetHasp":
                    return new NetworkDongle(haspDetails, hasp);

                default:
                    return new NoDongle();
            }
        }

        /// <summary>
        /// Collects the names of products whose installed attribute is exactly the string True,
        /// then checks that all of them are among the allowed names. A dongle with nothing
        /// installed passes, since an empty set is a subset. Example: installed {QI, Metlin}
        /// against the allowed set {QI, other, Metlin} is true; one extra installed name makes it
        /// false.
        /// </summary>
        private static bool ContainsOnlyProducts(XElement haspElement, params string[] products)
        {
            HashSet<string> determinedProducts = new HashSet<string>(
                haspElement.Elements("Product")
                    .Where(product => product.Attribute("installed").Value == "True")
                    .Select(product => product.Attribute("name").Value));

            return determinedProducts.IsSubsetOf(products);
        }
        
        /// <summary>
        /// Loads the report as an XElement by reading the XmlNode that BuildReport returns through
        /// an XmlNodeReader.
        /// </summary>
        internal static XElement ProductDumpFromDongle()
        {
            try
            {
                return XElement.Load(new XmlNodeReader(ProductDump.BuildReport()));
            }
            catch (Exception)
            {
                // BuildReport sometimes throws; the dongle is then treated as absent.
                return null;
            }
        }

        /// <summary>
        /// Bound by the view so it can react to a successful programming; it is true only for a
        /// moment.
        /// </summary>
        public bool SuccessOccurredTrigger
        {
            get
            {
                return this.successOccurredTrigger;
            }

            set
            {
                this.RaiseAndSetIfChanged(ref this.successOccurredTrigger, value);
            }
        }

        /// <summary>
        /// Sets true then false. RaiseAndSetIfChanged raises only when the value changes, so the
        /// reset lets the next success raise true again, and each success gives one rise.
        /// </summary>
        private void TiggerSuccessOccurred()
        {
            this.SuccessOccurredTrigger = true;
            this.SuccessOccurredTrigger = false;
        }
    }
}
