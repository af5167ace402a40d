using Pritelio.Application.Security;

namespace CopyProtection
{
	/// <summary>
	/// The product and level that VendorAladdin asks the key for.
	/// </summary>
	public class AladdinAuthorizationValues
	{
		public AladdinAuthorizationValues(LeveledProduct productNumber)
		{
			ProductNumber = productNumber;
		}

		public LeveledProduct ProductNumber { get; private set; }
	}
}
