/*
 * Checks a dongle for the StatisticsModule product at Full level. Its installed details flag the
 * module installed and copy the dongle's Full-level user count and StatisticsModule embargo number
 * into the result.
 */
namespace Pritelio.Application.Security
{
    public class CheckStatsModule : ProductCheck
    {
        public CheckStatsModule() : base(ProductLevel.Full, ProductNumber.StatisticsModule)
        {
        }

        protected override HaspProductDetails GetInstalledProductDetails(IHasp hasp)
        {
            return new HaspProductDetails
                       {
                           Installed = true,
                           Users = hasp.NumberOfUsers(ProductNumber.StatisticsModule, ProductLevel.Full),
                           Embargo = hasp.EmbargoNumber(ProductNumber.StatisticsModule),
                       };
        }      
    }
}
