/*
 * Checks a dongle for the LcmsInvestigator product at Full level. Its installed details are
 * flagged installed and filled with that product's Full-level user count and embargo number, as
 * read from the dongle.
 */
namespace Pritelio.Application.Security
{
    public class CheckLcmsInvestigator : ProductCheck
    {
        public CheckLcmsInvestigator() : base(ProductLevel.Full, ProductNumber.LcmsInvestigator)
        {
        }

        protected override HaspProductDetails GetInstalledProductDetails(IHasp hasp)
        {
            return new HaspProductDetails
                       {
                           Installed = true,
                           Users = hasp.NumberOfUsers(ProductNumber.LcmsInvestigator, ProductLevel.Full),
                           Embargo = hasp.EmbargoNumber(ProductNumber.LcmsInvestigator)
                       };
        }
    }
}
