/*
 * Defines two checks that share the CfrPart11 and TotalLab1D product numbers. They differ in the
 * third number (PhoretixCfrPart11 or TotalLabCfrPart11) and in level. Each reads its user count
 * and embargo from that third number only.
 */
namespace Pritelio.Application.Security
{
    public class CheckPhoretix21CfrPart11 : ProductCheck
    {
        /// <summary>
        /// Passes three product numbers to the base check at Full level. Only PhoretixCfrPart11
        /// feeds the reported users and embargo.
        /// </summary>
        public CheckPhoretix21CfrPart11() : base(ProductLevel.Full, ProductNumber.CfrPart11, ProductNumber.PhoretixCfrPart11, ProductNumber.TotalLab1D) { }

        protected override HaspProductDetails GetInstalledProductDetails(IHasp hasp)
        {
            return new HaspProductDetails
            {
                Installed = true,
                Users = hasp.NumberOfUsers(ProductNumber.PhoretixCfrPart11, ProductLevel.Full),
                Embargo = hasp.EmbargoNumber(ProductNumber.PhoretixCfrPart11),
            };
        }
    }

    /// <summary>
    /// Constructed at Entry level, and users are counted at Entry level below.
    /// </summary>
    public class CheckTL21CfrPart11 : ProductCheck
    {
        public CheckTL21CfrPart11() :
            base(ProductLevel.Entry, ProductNumber.CfrPart11, ProductNumber.TotalLabCfrPart11, ProductNumber.TotalLab1D)
        {
        }

        /// <summary>
        /// Users come from TotalLabCfrPart11 at Entry level. Embargo is read from the same product
        /// with no level.
        /// </summary>
        protected override HaspProductDetails GetInstalledProductDetails(IHasp hasp)
        {
            return new HaspProductDetails
            {
                Installed = true,
                Users = hasp.NumberOfUsers(ProductNumber.TotalLabCfrPart11, ProductLevel.Entry),
                Embargo = hasp.EmbargoNumber(ProductNumber.TotalLabCfrPart11),
            };
        }
    }
}
