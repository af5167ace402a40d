/*
 * Holds a fixed count of remaining uses and authorizes only while that count is above zero. It
 * reports itself as use-limited and starts warning at ten or fewer uses.
 */
using System;

namespace CopyProtection
{
	/// <summary>
	/// A License which expires after some number of uses
	/// </summary>
	public class LeaseUsesAuthorization : ILicense
	{
		private const int numberOfUsesConsideredSmall = 10;
		private readonly int usesRemaining;
		public LeaseUsesAuthorization(int usesRemaining)
		{
			this.usesRemaining = usesRemaining;
		}
		public bool Authorized
		{
			get { return (usesRemaining > 0); }
		}
		public bool LimitedNumberOfUses
		{
			get { return true; }
		}
		public bool ProductIsFullyOwned
		{
			get { return false; }
		}
		private bool InWarnUserCondition
		{
			get { return usesRemaining <= numberOfUsesConsideredSmall; }
		}
		public string Report()
		{
			// For example, 25 uses gives the plain count, 7 the 'only' wording, and 0 the
			// exhausted text.
			if (!InWarnUserCondition) return "Lease license with " + usesRemaining + " uses remaining.";
			if (usesRemaining > 0) return "Lease license with only " + usesRemaining + " uses remaining.";
			return "Exhausted lease license.";
		}
		public string ExpiryWarning()
		{
			if (!InWarnUserCondition) return String.Empty;
			return Report();
		}
	}
}
