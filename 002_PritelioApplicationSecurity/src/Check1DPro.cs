/*
 * Checks a dongle for the Phoretix1DPro product at Full level. Installed details are marked
 * installed and copy the dongle's Full-level user count and the embargo number for the same
 * product.
 */
namespace Pritelio.Application.Security
{
    public class Check1DPro : ProductCheck
    {
        public Check1DPro() : base(ProductLevel.Full, ProductNumber.Phoretix1DPro)
        {
        }

        protected override HaspProductDetails GetInstalledProductDetails(IHasp hasp)
        {
            return new HaspProductDetails
                       {
                           Installed = true,
                           Users = hasp.NumberOfUsers(ProductNumber.Phoretix1DPro, ProductLevel.Full),
                           Embargo = hasp.EmbargoNumber(ProductNumber.Phoretix1DPro),
                       };
        }
    }
}
