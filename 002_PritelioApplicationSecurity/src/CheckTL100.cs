/*
 * Checks the TotalLab1D product number at Entry level, whereas Check1D uses Full. Users are
 * counted at Entry level, but the embargo number comes from the same product either way.
 */
namespace Pritelio.Application.Security
{
    public class CheckTL100 : ProductCheck
    {
        public CheckTL100() : base(ProductLevel.Entry, ProductNumber.TotalLab1D)
        {
        }

        protected override HaspProductDetails GetInstalledProductDetails(IHasp hasp)
        {
            return new HaspProductDetails
                       {
                           Installed = true,
                           Users = hasp.NumberOfUsers(ProductNumber.TotalLab1D, ProductLevel.Entry),
                           Embargo = hasp.EmbargoNumber(ProductNumber.TotalLab1D),
                       };
        }
    }
}
