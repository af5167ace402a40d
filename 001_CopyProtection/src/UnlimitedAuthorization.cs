/*
 * Supplies several ILicense implementations: an always-authorized unlimited license, demonstration
 * licenses limited by days or by uses, and an error license that is never authorized. It also
 * declares the IAuthorizationResult contract. Each license fixes its values at construction, so
 * its answers never change after creation. The demo and error licenses return their Report text as
 * the expiry warning.
 */
using System;

namespace CopyProtection
{
	/// <summary>
	/// A License with unrestricted uses
	/// </summary>
	public class UnlimitedAuthorization : ILicense
	{
		public bool Authorized
		{
			get { return true; }
		}
		public bool LimitedNumberOfUses
		{
			get { return false; }
		}
		public bool ProductIsFullyOwned
		{
			get { return true; }
		}
		public string Report()
		{
			return "Unlimited Licence";
		}
		public string ExpiryWarning()
		{
			return String.Empty;
		}
	}
	/// <summary>
	/// A License with an expiry/expiration date
	/// </summary>
	public class DemoDaysAuthorization : ILicense
	{
		private readonly int daysRemaining;
		public DemoDaysAuthorization(int daysRemaining)
		{
			this.daysRemaining = daysRemaining;
		}
		public bool Authorized
		{
			// Unlike the lease licenses, zero remaining days still authorizes; only a negative
			// count such as -1 gives false and the expired report.
			get { return (daysRemaining >= 0); }
		}
		public bool LimitedNumberOfUses
		{
			get { return false; }
		}
		public bool ProductIsFullyOwned
		{
			get { return false; }
		}
		public int DaysRemaining
		{
			get { return daysRemaining; }
		}
		public string Report()
		{
			if (daysRemaining < 0) return "Expired time limited demonstration license.";
			return "Demonstration license with " + daysRemaining + " days remaining.";
		}
		public string ExpiryWarning()
		{
			// A demo license always shows its report as a warning, even with many days left.
			return Report();
		}
	}

	public class DemoUsesAuthorization : ILicense
	{
		private readonly int usesRemaining;
		public DemoUsesAuthorization(int usesRemaining)
		{
			this.usesRemaining = usesRemaining;
		}
		public bool Authorized
		{
			// Zero uses still authorizes; a negative count such as -1 is the first unauthorized
			// value.
			get { return (usesRemaining >= 0); }
		}
		public bool LimitedNumberOfUses
		{
			get { return true; }
		}
		public bool ProductIsFullyOwned
		{
			get { return false; }
		}
		public string Report()
		{
			if (usesRemaining < 0) return "Exhausted uses limited demonstration license.";
			return "Use limited demonstration license with " + usesRemaining + " uses remaining.";
		}
		public string ExpiryWarning()
		{
			return Report();
		}
	}

	/// <summary>
	/// A License indicating the caller was not AUTHORIZED
	/// </summary>
	public class AuthorizationError : ILicense
	{
		private readonly string displayableMessage;
		public AuthorizationError(string displayableMessage)
		{
			this.displayableMessage = displayableMessage;
		}
		public string Error
		{
			get { return displayableMessage; }
		}
		public bool Authorized
		{
			get { return false; }
		}
		public bool LimitedNumberOfUses
		{
			get { return false; }
		}
		public bool ProductIsFullyOwned
		{
			get { return false; }
		}
		public string Report()
		{
			// Wraps the stored message in parentheses, so a message of 'no key' gives 'Unlicensed.
			// (no key)'.
			return "Unlicensed. (" + displayableMessage + ")";
		}
		public string ExpiryWarning()
		{
			return Report();
		}
	}

	/// <summary>
	/// Declared here but implemented by no class in this file; it adds module checks and a timer to
	/// the license flags.
	/// </summary>
	public interface IAuthorizationResult : IDisposable
	{
		event EventHandler TimedAuthorizationFailure;
		bool Authorized { get; }
		bool ProductIsFullyOwned { get; }
		bool IsModuleAuthorized(int moduleNumber);
		void StartAuthorizationTimer(TimeSpan authorizationInterval);
		void StopAuthorizationTimer();
	}

}
