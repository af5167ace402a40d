/*
 * Holds a fixed count of lease days, authorizes only while that count is above zero, and switches
 * its report and warning text once thirty or fewer days remain.
 */
using System;

namespace CopyProtection
{
	/// <summary>
	/// A License which expires in some amount of time
	/// </summary>
	public class LeasePeriodAuthorization : ILicense
	{
		private const int numberOfDaysToWarnAfter = 30;
		private readonly int daysRemaining;
		public LeasePeriodAuthorization(int daysRemaining)
		{
			this.daysRemaining = daysRemaining;
		}
		public bool Authorized
		{
			get { return (daysRemaining > 0); }
		}
		public bool LimitedNumberOfUses
		{
			get { return false; }
		}
		public bool ProductIsFullyOwned
		{
			get { return false; }
		}
		private bool InWarnUserPeriod
		{
			get { return daysRemaining <= numberOfDaysToWarnAfter; }
		}
		public string Report()
		{
			// With 45 days this gives the plain count, with 12 the 'only' wording, and with 0 or
			// less the expired text.
			if (!InWarnUserPeriod) return "Lease license with " + daysRemaining + " days remaining.";
			if (daysRemaining > 0)	return "Lease license with only " + daysRemaining + " days remaining.";
			return "Expired lease license.";
		}
		public string ExpiryWarning()
		{
			if (!InWarnUserPeriod) return String.Empty;
			return Report();
		}
	}
}
