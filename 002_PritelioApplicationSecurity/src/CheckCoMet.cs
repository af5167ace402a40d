/*
 * Checks a dongle for the ProgenesisCoMet product at Full level. When installed, the details carry
 * the dongle's Full-level user count for that product and its embargo number, and are always
 * flagged installed.
 */
namespace Pritelio.Application.Security
{
    public class CheckCoMet : ProductCheck
    {
        public CheckCoMet() : base(ProductLevel.Full, ProductNumber.ProgenesisCoMet)
        {
        }

        protected override HaspProductDetails GetInstalledProductDetails(IHasp hasp)
        {
            return new HaspProductDetails
                       {
                           Installed = true,
                           Users = hasp.NumberOfUsers(ProductNumber.ProgenesisCoMet, ProductLevel.Full),
                           Embargo = hasp.EmbargoNumber(ProductNumber.ProgenesisCoMet)
                       };
        }
    }
}
