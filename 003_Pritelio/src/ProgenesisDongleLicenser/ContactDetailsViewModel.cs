/*
 * Collects six customer contact fields and validates them only after the user first tries to
 * submit. Each field feeds an error flag that is true when its value is null, empty or whitespace.
 * Every flag stays at its default false until a shared trigger fires. The set command's handler
 * fires that trigger, then publishes whether all fields are filled to ContactDetailsAreSet, which
 * the main window uses to switch views.
 */
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Linq;
using System.Reactive.Subjects;
using ReactiveUI;

namespace Pritelio.ProgenesisDongleLicenser
{
	public class ContactDetailsViewModel : ReactiveObject
	{
		public ContactDetailsViewModel()
		{
			// Shared trigger for all six error flags and the combined flag. It fires on each
			// command run, and its first firing turns the error display on.
			var startNotifyingAboutInputErrors = new Subject<Unit>();

			customerNameError = ErrorObservable(me => me.CustomerName, me => me.CustomerNameError, startNotifyingAboutInputErrors);
			customerEmailError = ErrorObservable(me => me.CustomerEmail, me => me.CustomerEmailError, startNotifyingAboutInputErrors);
			customerPhoneError = ErrorObservable(me => me.CustomerPhone, me => me.CustomerPhoneError, startNotifyingAboutInputErrors);
			customerOrganisationError = ErrorObservable(me => me.CustomerOrganisation, me => me.CustomerOrganisationError, startNotifyingAboutInputErrors);
			customerAddressError = ErrorObservable(me => me.CustomerAddress, me => me.CustomerAddressError, startNotifyingAboutInputErrors);
			customerCountryError = ErrorObservable(me => me.CustomerCountry, me => me.CustomerCountryError, startNotifyingAboutInputErrors);

			// True if any single field flag is true. It is held back by the same trigger, so the
			// command is not disabled before the first submit.
			var anyErrorsObservable = this.WhenAny(
				me => me.CustomerNameError,
				me => me.CustomerEmailError,
				me => me.CustomerPhoneError,
				me => me.CustomerOrganisationError,
				me => me.CustomerAddressError,
				me => me.CustomerCountryError,
				(a, b, c, d, e, f) => a.Value || b.Value || c.Value || d.Value || e.Value || f.Value)
				.IgnoreUntil(startNotifyingAboutInputErrors);

			// The command returns its parameter unchanged. Its can-execute starts true, so a form
			// with blank fields can still be submitted once. After that it follows the negated
			// combined flag: for example, a blank phone disables it until the phone is filled.
			setContactDetailsCommand = ReactiveCommand.Create<object, object>(
				parameter => parameter,
				anyErrorsObservable
					.Select(x => !x)
					.StartWith(true));
			setContactDetailsCommand.Subscribe(
				_ =>
				{
					// Fired before the result is published, so the error flags appear on the same
					// click that fails validation.
					startNotifyingAboutInputErrors.OnNext(Unit.Default);
					// Reads the fields directly rather than the error flags, so this result does
					// not depend on the flags having updated.
					contactDetailsAreSet.OnNext(!AnyInputErrors);
				});
		}

		/// <summary>
		/// Uses the same blank test as the error flags; for example, a name of three spaces counts
		/// as an error.
		/// </summary>
		bool AnyInputErrors
		{
			get
			{
				return
					string.IsNullOrWhiteSpace(CustomerName) ||
					string.IsNullOrWhiteSpace(CustomerEmail) ||
					string.IsNullOrWhiteSpace(CustomerPhone) ||
					string.IsNullOrWhiteSpace(CustomerOrganisation) ||
					string.IsNullOrWhiteSpace(CustomerAddress) ||
					string.IsNullOrWhiteSpace(CustomerCountry);
			}
		}

		public IObservable<bool> ContactDetailsAreSet { get { return contactDetailsAreSet; } }

		/// <summary>
		/// A BehaviorSubject replays its latest value, so a new subscriber immediately receives
		/// false before any submit.
		/// </summary>
		readonly ISubject<bool> contactDetailsAreSet = new BehaviorSubject<bool>(false);

		readonly ObservableAsPropertyHelper<bool> customerNameError;
		readonly ObservableAsPropertyHelper<bool> customerEmailError;
		readonly ObservableAsPropertyHelper<bool> customerPhoneError;
		readonly ObservableAsPropertyHelper<bool> customerOrganisationError;
		readonly ObservableAsPropertyHelper<bool> customerAddressError;
		readonly ObservableAsPropertyHelper<bool> customerCountryError;

		/// <summary>
		/// Builds one field's error flag. It maps the field to a blank test, suppresses that until
		/// the trigger fires, and backs the read-only property named by errorProperty.
		/// </summary>
		ObservableAsPropertyHelper<bool> ErrorObservable(
			System.Linq.Expressions.Expression<Func<ContactDetailsViewModel, string>> property,
			System.Linq.Expressions.Expression<Func<ContactDetailsViewModel, bool>> errorProperty,
			System.IObservable<Unit> startNotifyingAboutInputErrors)
		{
			return this
				.WhenAny(property, x => string.IsNullOrWhiteSpace(x.Value))
				.IgnoreUntil(startNotifyingAboutInputErrors)
				.ToProperty(this, errorProperty);
		}

		string customerName;

		public string CustomerName
		{
			get { return customerName; }
			set { this.RaiseAndSetIfChanged(ref customerName, value); }
		}

		string customerEmail;

		public string CustomerEmail
		{
			get { return customerEmail; }
			set { this.RaiseAndSetIfChanged(ref customerEmail, value); }
		}

		string customerPhone;

		public string CustomerPhone
		{
			get { return customerPhone; }
			set { this.RaiseAndSetIfChanged(ref customerPhone, value); }
		}

		string customerOrganisation;

		public string CustomerOrganisation
		{
			get { return customerOrganisation; }
			set { this.RaiseAndSetIfChanged(ref customerOrganisation, value); }
		}

		string customerAddress;

		public string CustomerAddress
		{
			get { return customerAddress; }
			set { this.RaiseAndSetIfChanged(ref customerAddress, value); }
		}

		string customerCountry;

		public string CustomerCountry
		{
			get { return customerCountry; }
			set { this.RaiseAndSetIfChanged(ref customerCountry, value); }
		}

		public bool CustomerNameError { get { return customerNameError.Value; } }
		public bool CustomerEmailError { get { return customerEmailError.Value; } }
		public bool CustomerPhoneError { get { return customerPhoneError.Value; } }
		public bool CustomerOrganisationError { get { return customerOrganisationError.Value; } }
		public bool CustomerAddressError { get { return customerAddressError.Value; } }
		public bool CustomerCountryError { get { return customerCountryError.Value; } }

		public ReactiveCommand<object, object> SetContactDetailsCommand { get { return setContactDetailsCommand; } }

		readonly ReactiveCommand<object, object> setContactDetailsCommand;

		public IEnumerable<string> CountryOptions
		{
			get
			{
				// Rebuilt from the country resource on every read, splitting on CRLF or LF and
				// dropping empty lines.
				return Properties.Resources.country.Split(new[] {"\r\n", "\n"}, StringSplitOptions.RemoveEmptyEntries);
			}
		}
	}
}
