/*
 * Checks a dongle for the RedDongleBaron product at Full level. Its details clamp users to 0 or 1,
 * so a count of 5 reports 1, and Embargo is left at its default of 0.
 */
namespace Pritelio.Application.Security
{
    public class CheckRedDongleBaron : ProductCheck
    {
        public CheckRedDongleBaron() : base(ProductLevel.Full, ProductNumber.RedDongleBaron)
        {
        }

        protected override HaspProductDetails GetInstalledProductDetails(IHasp hasp)
        {
            return new HaspProductDetails
                       {
                           Installed = true,
                           Users = hasp.NumberOfUsers(ProductNumber.RedDongleBaron, ProductLevel.Full) == 0 ? 0 : 1,
                       };
        }
    }
}
