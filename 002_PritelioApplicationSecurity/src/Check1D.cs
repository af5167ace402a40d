/*
 * Checks a dongle for the TotalLab1D product at Full level. When it reports installed details, it
 * takes the Full-level user count and the product's embargo number from the dongle.
 */
namespace Pritelio.Application.Security
{
    public class Check1D : ProductCheck
    {
        public Check1D() : base(ProductLevel.Full, ProductNumber.TotalLab1D)
        {
        }

        protected override HaspProductDetails GetInstalledProductDetails(IHasp hasp)
        {
            return new HaspProductDetails
                       {
                           Installed = true,
                           Users = hasp.NumberOfUsers(ProductNumber.TotalLab1D, ProductLevel.Full),
                           Embargo = hasp.EmbargoNumber(ProductNumber.TotalLab1D),
                       };
        }
    }
}
