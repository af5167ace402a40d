/*
 * Checks the same ProdigySameSpots product number at Entry level instead of Full. Users are
 * counted at Entry level, while the embargo number is read without a level, so it matches the
 * Full-level check.
 */
namespace Pritelio.Application.Security
{
    public class CheckProdigySameSpotsLite : ProductCheck
    {
        public CheckProdigySameSpotsLite() : base(ProductLevel.Entry, ProductNumber.ProdigySameSpots)
        {
        }

        protected override HaspProductDetails GetInstalledProductDetails(IHasp hasp)
        {
            return new HaspProductDetails
                       {
                           Installed = true,
                           Users = hasp.NumberOfUsers(ProductNumber.ProdigySameSpots, ProductLevel.Entry),
                           Embargo = hasp.EmbargoNumber(ProductNumber.ProdigySameSpots),
                       };
        }
    }
}
