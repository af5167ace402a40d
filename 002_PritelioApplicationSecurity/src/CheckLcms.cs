/*
 * Checks a dongle for the Lcms product at Full level. Installed details hold the Full-level user
 * count and the Lcms embargo number, both read from the dongle passed in.
 */
namespace Pritelio.Application.Security
{
    public class CheckLcms : ProductCheck
    {
        public CheckLcms() : base(ProductLevel.Full, ProductNumber.Lcms)
        {
        }

        protected override HaspProductDetails GetInstalledProductDetails(IHasp hasp)
        {
            return new HaspProductDetails
                       {
                           Installed = true,
                           Users = hasp.NumberOfUsers(ProductNumber.Lcms, ProductLevel.Full),
                           Embargo = hasp.EmbargoNumber(ProductNumber.Lcms)
                       };
        }
    }
}
