namespace Pritelio.Application.Security
{
    /// <summary>
    /// Checks the WatersTransOmicsMetabolomics number; the file is named for a different product,
    /// so search by class name.
    /// </summary>
    public class CheckTransOmicsMetabolomics : ProductCheck
    {
        public CheckTransOmicsMetabolomics() : 
            base(ProductLevel.Full, ProductNumber.WatersTransOmicsMetabolomics) { }

        protected override HaspProductDetails GetInstalledProductDetails(IHasp hasp)
        {
            // Users and embargo are read at Full level.
            return new HaspProductDetails
                       {
                           Installed = true,
                           Users = hasp.NumberOfUsers(ProductNumber.WatersTransOmicsMetabolomics, ProductLevel.Full),
                           Embargo = hasp.EmbargoNumber(ProductNumber.WatersTransOmicsMetabolomics)
                       };
        }
    }
}
