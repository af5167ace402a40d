/*
 * Checks a dongle for the ProgenesisQiMetlinPlugin product at Full level. When reporting installed
 * details, it marks the plugin installed and reads its Full-level user count and its embargo
 * number from the given dongle.
 */
namespace Pritelio.Application.Security
{
    public class CheckProgenesisQiMetlinPlugin : ProductCheck
    {
        public CheckProgenesisQiMetlinPlugin() : base(ProductLevel.Full, ProductNumber.ProgenesisQiMetlinPlugin)
        {
        }

        protected override HaspProductDetails GetInstalledProductDetails(IHasp hasp)
        {
            return new HaspProductDetails
                       {
                           Installed = true,
                           Users = hasp.NumberOfUsers(ProductNumber.ProgenesisQiMetlinPlugin, ProductLevel.Full),
                           Embargo = hasp.EmbargoNumber(ProductNumber.ProgenesisQiMetlinPlugin)
                       };
        }
    }
}
