/*
 * Checks a dongle for the Array product at Full level. The installed details it builds read both
 * the Full-level user count and the embargo number for Array from the given dongle.
 */
namespace Pritelio.Application.Security
{
    public class CheckArray : ProductCheck
    {
        public CheckArray() : base(ProductLevel.Full, ProductNumber.Array)
        {
        }

        protected override HaspProductDetails GetInstalledProductDetails(IHasp hasp)
        {
            return new HaspProductDetails
                       {
                           Installed = true,
                           Users = hasp.NumberOfUsers(ProductNumber.Array, ProductLevel.Full),
                           Embargo = hasp.EmbargoNumber(ProductNumber.Array),
                       };
        }
    }
}
