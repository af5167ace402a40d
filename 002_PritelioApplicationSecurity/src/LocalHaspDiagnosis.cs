/*
 * Finds the first local problem that stops a product from running: missing drivers, missing
 * required options, an embargo, or no programming at all.
 */
namespace Pritelio.Application.Security
{
    public class LocalHaspDiagnosis
    {
        private readonly IHasp hasp;
        private readonly LeveledProduct product;
        private readonly ProductOptions requiredOptions;

        public LocalHaspDiagnosis(IHasp hasp, LeveledProduct product, ProductOptions requiredOptions)
        {
            this.hasp = hasp;
            this.product = product;
            this.requiredOptions = requiredOptions;
        }

        public HaspProblem Diagnose()
        {
            if (!this.hasp.HaveHaspDrivers())
            {
                return HaspProblem.NoDrivers;
            }

            if (this.hasp.CanRunProductReporting(this.product))
            {
                // Every required bit must be set; for example, required bits 0b0110 against
                // available bits 0b0100 give ProductOptions.
                if ((this.hasp.AllOptions & this.requiredOptions) != this.requiredOptions)
                {
                    return HaspProblem.ProductOptions;
                }

                return HaspProblem.None;
            }

            // Retrying with 0 as the second LeveledProduct argument separates the two failures: if
            // the product runs then, the result is Embargo, otherwise NotProgrammed.
            bool embargo = this.hasp.CanRunProductReporting(new LeveledProduct(this.product.DongleId, 0, this.product.Level));
            if (embargo)
            {
                return HaspProblem.Embargo;
            }

            return HaspProblem.NotProgrammed;
        }
    }
}
