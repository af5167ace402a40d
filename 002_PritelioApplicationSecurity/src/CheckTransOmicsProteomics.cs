namespace Pritelio.Application.Security
{
    /// <summary>
    /// The class is named TransOmicsProteomics while the file name differs; it checks the
    /// WatersTransOmicsProteomics number.
    /// </summary>
    public class CheckTransOmicsProteomics : ProductCheck
    {
        public CheckTransOmicsProteomics() : 
            base(ProductLevel.Full, ProductNumber.WatersTransOmicsProteomics) { }

        protected override HaspProductDetails GetInstalledProductDetails(IHasp hasp)
        {
            // Users are counted at Full level.
            return new HaspProductDetails
            {
                Installed = true,
                Users = hasp.NumberOfUsers(ProductNumber.WatersTransOmicsProteomics, ProductLevel.Full),
                Embargo = hasp.EmbargoNumber(ProductNumber.WatersTransOmicsProteomics)
            };
        }
    }
}
