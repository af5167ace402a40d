namespace Pritelio.ProgenesisDongleLicenser
{
	public class ProductDongleStatus : IProductDongleStatus
	{
		/// <summary>
		/// One shared instance: nothing can be licensed and nothing is. Its setters are private, so
		/// it never changes.
		/// </summary>
		public static readonly IProductDongleStatus None = new ProductDongleStatus(false, false, false);

		public ProductDongleStatus(bool canLicense, bool isLicensed, bool isFull)
		{
			CanLicense = canLicense;
			IsLicensed = isLicensed;
			IsFull = isFull;
		}

		public bool CanLicense { get; private set; }

		public bool IsLicensed { get; private set; }

		public bool IsFull { get; private set; }
	}
}
