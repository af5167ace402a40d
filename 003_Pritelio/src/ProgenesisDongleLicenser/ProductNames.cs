namespace Pritelio.ProgenesisDongleLicenser
{
	/// <summary>
	/// The names that the product report gives these products.
	/// </summary>
	public static class ProductNames
	{
		public const string QI = "Progenesis QI";
		public const string QIp = "Progenesis QI for proteomics";
		public const string Metlin = "METLIN™ MS/MS Library for Progenesis QI";
	}
}
