/*
 * Checks a dongle for the ProgenesisMaldi product at Full level. The installed details it returns
 * are flagged installed and take the Full-level user count and ProgenesisMaldi embargo number from
 * the dongle.
 */
namespace Pritelio.Application.Security
{
    public class CheckProgenesisMaldi : ProductCheck
    {
        public CheckProgenesisMaldi() : base(ProductLevel.Full, ProductNumber.ProgenesisMaldi)
        {
        }

        protected override HaspProductDetails GetInstalledProductDetails(IHasp hasp)
        {
            return new HaspProductDetails
                       {
                           Installed = true,
                           Users = hasp.NumberOfUsers(ProductNumber.ProgenesisMaldi, ProductLevel.Full),
                           Embargo = hasp.EmbargoNumber(ProductNumber.ProgenesisMaldi),
                       };
        }
    }
}
