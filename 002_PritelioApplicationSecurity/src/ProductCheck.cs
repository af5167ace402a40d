/*
 * Base for per-product checks. CheckFromHasp asks the key whether the product numbers can run at
 * the level with their embargo numbers zeroed. It returns NotInstalled if not, and only then calls
 * the subclass's GetInstalledProductDetails.
 */
namespace Pritelio.Application.Security
{
    public abstract class ProductCheck
    {
        protected abstract HaspProductDetails GetInstalledProductDetails(IHasp hasp);

        protected ProductCheck(ProductLevel productLevel, params ProductNumber[] products)
        {
            Products = products;
            ProductLevel = productLevel;
        }

        public HaspProductDetails CheckFromHasp(IHasp hasp)
        {
            //Does the Hasp key allow one of these products to be run?
            if(hasp.CanRunMultipleProducts(ProductLevel, GetZeroEmbargoProducts(Products)) == false)
                return HaspProductDetails.NotInstalled;

            return GetInstalledProductDetails(hasp);
        }

        private ProductLevel ProductLevel { get; set; }

        private ProductNumber[] Products { get; set; }

        /// <summary>
        /// Copies each product with embargo 0 so the presence test ignores embargo. The caller's
        /// array is left unchanged.
        /// </summary>
        private static ProductNumber[] GetZeroEmbargoProducts(ProductNumber[] products)
        {
            var zeroEmbargoProducts = new ProductNumber[products.Length];
            for (var i = 0; i < products.Length; ++i)
            {
                zeroEmbargoProducts[i] = new ProductNumber(products[i].DongleId, 0);
            }
            return zeroEmbargoProducts;
        }
    }
}
