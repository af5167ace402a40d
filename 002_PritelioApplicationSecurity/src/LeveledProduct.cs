/*
 * Pairs a ProductNumber with a ProductLevel in one immutable object. The dongle id and embargo
 * number are exposed directly from the wrapped product number, and nothing can change after
 * construction.
 */
namespace Pritelio.Application.Security
{
    public class LeveledProduct
    {
        private readonly ProductNumber productNumber;
        private readonly ProductLevel level;

        /// <summary>
        /// Builds a new ProductNumber from the dongle id and embargo number, then delegates to the
        /// other constructor, so both paths store the same fields.
        /// </summary>
        public LeveledProduct(ProductDongleId dongleId, int embargoNumber, ProductLevel level)
            : this(new ProductNumber(dongleId, embargoNumber), level)
        {
        }

        public LeveledProduct(ProductNumber productNumber, ProductLevel level)
        {
            this.productNumber = productNumber;
            this.level = level;
        }

        public ProductLevel Level
        {
            get { return level; }
        }

        /// <summary>
        /// Forwarded from the wrapped product number on each read rather than stored separately.
        /// </summary>
        public ProductDongleId DongleId
        {
            get { return productNumber.DongleId; }
        }

        public int EmbargoNumber
        {
            get { return productNumber.EmbargoNumber; }
        }

        public ProductNumber ProductNumber
        {
            get { return productNumber; }
        }
    }
}
