/*
 * Checks a dongle for the TT900 product at Full level. When installed, the reported details carry
 * the dongle's Full-level TT900 user count and the TT900 embargo number.
 */
namespace Pritelio.Application.Security
{
    public class CheckTT900 : ProductCheck
    {
        public CheckTT900() : base(ProductLevel.Full, ProductNumber.TT900)
        {
        }

        protected override HaspProductDetails GetInstalledProductDetails(IHasp hasp)
        {
            return new HaspProductDetails
                       {
                           Installed = true,
                           Users = hasp.NumberOfUsers(ProductNumber.TT900, ProductLevel.Full),
                           Embargo = hasp.EmbargoNumber(ProductNumber.TT900),
                       };
        }      
    }
}
