/*
 * Checks a dongle for the ProdigySameSpots product at Full level. The details it builds for an
 * installed product read users at Full level and the embargo number for ProdigySameSpots from the
 * dongle.
 */
namespace Pritelio.Application.Security
{
    public class CheckProdigySameSpots : ProductCheck
    {
        public CheckProdigySameSpots() : base(ProductLevel.Full, ProductNumber.ProdigySameSpots)
        {
        }

        protected override HaspProductDetails GetInstalledProductDetails(IHasp hasp)
        {
            return new HaspProductDetails
                       {
                           Installed = true,
                           Users = hasp.NumberOfUsers(ProductNumber.ProdigySameSpots, ProductLevel.Full),
                           Embargo = hasp.EmbargoNumber(ProductNumber.ProdigySameSpots),
                       };
        }
    }
}
