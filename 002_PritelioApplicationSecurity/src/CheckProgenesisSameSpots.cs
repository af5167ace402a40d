/*
 * Sets up a Full-level check over both the Progenesis and Prodigy product numbers. The installed
 * details it builds, however, take the user count and embargo number from Prodigy alone.
 */
namespace Pritelio.Application.Security
{
    public class CheckProgenesisSameSpots : ProductCheck
    {
        public CheckProgenesisSameSpots() : base(ProductLevel.Full, ProductNumber.Progenesis, ProductNumber.Prodigy)
        {
        }

        protected override HaspProductDetails GetInstalledProductDetails(IHasp hasp)
        {
            return new HaspProductDetails
                       {
                           Installed = true,
                           Users = hasp.NumberOfUsers(ProductNumber.Prodigy, ProductLevel.Full),
                           Embargo = hasp.EmbargoNumber(ProductNumber.Prodigy),
                       };
        }
    }
}
