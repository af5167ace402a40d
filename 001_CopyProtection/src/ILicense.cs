namespace CopyProtection {
	/// <summary>
	/// Represents the authorization status and success or failure of a license
	/// </summary>
	public interface ILicense {
		/// <returns>
		/// true when the License is valid for use
		/// Usually this is determined at creation time. If your License has a way of detecting that it is invalid at some
		/// later time, then check that inside this property
		/// </returns>
		bool Authorized { get; }

		/// <returns>
		/// true iff the License is based on number of uses
		/// </returns>
		bool LimitedNumberOfUses { get; }

		/// <returns>
		/// true iff the license is for an unlimited/unrestricted use of the product
		/// </returns>
		bool ProductIsFullyOwned { get; }

		/// <summary>
		/// Returns a textual representation of the state of the license.
		/// </summary>
		string Report();
		/// <summary>
		/// Returns a textual summary of remaining time, allowing the license to be paid-up.
		/// Or Empty string if there is no time-based aspect remaining to the license
		/// </summary>
		string ExpiryWarning();
	}
}
