/*
 * Identifies a licensed product by a dongle id and an embargo number, and keeps a fixed set of
 * shared instances for known products. Each static field is created once when the type is
 * initialised, and every matching getter returns that same object. Several entries share a dongle
 * id and differ only in embargo number: Prodigy appears with 1 (ProdigyEmbargoOne) and with 6
 * (Prodigy). The class does not override Equals or GetHashCode, so two instances are equal only if
 * they are the same object. Code comparing product numbers should therefore use these shared
 * getters, not new instances built from the same pair.
 */
using System.Globalization;

namespace Pritelio.Application.Security
{
    public class ProductNumber
    {
        /// <summary>
        /// Two entries use the Prodigy dongle id, with embargo numbers 1 and 6. Only the embargo
        /// number tells them apart.
        /// </summary>
        private static readonly ProductNumber prodigyEmbargoOne = new ProductNumber(ProductDongleId.Prodigy, 1);
        private static readonly ProductNumber prodigy = new ProductNumber(ProductDongleId.Prodigy, 6);
        private static readonly ProductNumber statisticsModule = new ProductNumber(ProductDongleId.StatisticsModule, 1);
        private static readonly ProductNumber lcms = new ProductNumber(ProductDongleId.Lcms, 4);
        private static readonly ProductNumber lcmsInvestigator = new ProductNumber(ProductDongleId.LcmsInvestigator, 1);
        private static readonly ProductNumber noProduct = new ProductNumber(ProductDongleId.NoProduct, 0);
        private static readonly ProductNumber progenesis = new ProductNumber(ProductDongleId.Progenesis, 1);
        private static readonly ProductNumber tt900 = new ProductNumber(ProductDongleId.TT900, 0);
        private static readonly ProductNumber progenesisQiMetlinPlugin = new ProductNumber(ProductDongleId.ProgenesisQiMetlinPlugin, 2);
        private static readonly ProductNumber array = new ProductNumber(ProductDongleId.Array, 0);
        private static readonly ProductNumber totalLab1D = new ProductNumber(ProductDongleId.TotalLab1D, 1);
        private static readonly ProductNumber phoretix1DPro = new ProductNumber(ProductDongleId.Phoretix1DPro, 1);
        private static readonly ProductNumber progenesisMaldi = new ProductNumber(ProductDongleId.ProgenesisMaldi, 2);
        private static readonly ProductNumber phoretixCfrPart11 = new ProductNumber(ProductDongleId.PhoretixCfrPart11, 1);
        private static readonly ProductNumber cfrPart11 = new ProductNumber(ProductDongleId.CfrPart11, 1);
        private static readonly ProductNumber totalLabCfrPart11 = new ProductNumber(ProductDongleId.TotalLabCfrPart11, 1);
        private static readonly ProductNumber prodigySameSpots = new ProductNumber(ProductDongleId.ProdigySameSpots, 1);
        private static readonly ProductNumber redDongleBaron = new ProductNumber(ProductDongleId.RedDongleBaron, 0);
        private static readonly ProductNumber progenesisCoMet = new ProductNumber(ProductDongleId.ProgenesisCoMet, 1);
        /// <summary>
        /// The field names differ from their getters: WatersTransOmicsProteomics returns
        /// progenesisQIforProteomics with embargo 5, and WatersTransOmicsMetabolomics returns
        /// progenesisQI with embargo 3.
        /// </summary>
        private static readonly ProductNumber progenesisQIforProteomics = new ProductNumber(ProductDongleId.WatersTransOmicsProteomics, 5);
        private static readonly ProductNumber progenesisQI = new ProductNumber(ProductDongleId.WatersTransOmicsMetabolomics, 3);

        private readonly ProductDongleId dongleID;
        private readonly int embargoNumber;

        /// <summary>
        /// Stores both values unchecked, so any embargo number, including 0 as used by NoProduct,
        /// TT900, Array and RedDongleBaron, is accepted.
        /// </summary>
        public ProductNumber(ProductDongleId dongleId, int embargoNumber)
        {
            this.dongleID = dongleId;
            this.embargoNumber = embargoNumber;
        }

        public static ProductNumber ProgenesisCoMet
        {
            get { return progenesisCoMet; }
        }

        public static ProductNumber WatersTransOmicsProteomics
        {
            get { return progenesisQIforProteomics; }
        }

        public static ProductNumber WatersTransOmicsMetabolomics
        {
            get { return progenesisQI; }
        }

        public static ProductNumber RedDongleBaron
        {
            get { return redDongleBaron; }
        }

        public static ProductNumber Prodigy
        {
            get { return prodigy; }
        }

        public static ProductNumber ProdigyEmbargoOne
        {
            get { return prodigyEmbargoOne; }
        }

        public static ProductNumber ProdigySameSpots
        {
            get { return prodigySameSpots; }
        }

        public static ProductNumber StatisticsModule
        {
            get { return statisticsModule; }
        }

        public static ProductNumber Lcms
        {
            get { return lcms; }
        }

        public static ProductNumber LcmsInvestigator
        {
            get { return lcmsInvestigator; }
        }

        public static ProductNumber ProgenesisQiMetlinPlugin
        {
            get { return progenesisQiMetlinPlugin; }
        }

        public ProductDongleId DongleId
        {
            get { return dongleID; }
        }

        public int EmbargoNumber
        {
            get { return embargoNumber; }
        }

        public static ProductNumber NoProduct
        {
            get { return noProduct; }
        }

        public static ProductNumber Progenesis
        {
            get { return progenesis; }
        }

        public static ProductNumber TT900
        {
            get { return tt900; }
        }

        public static ProductNumber TotalLab1D
        {
            get { return totalLab1D; }
        }

        public static ProductNumber Array
        {
            get { return array; }
        }

        public static ProductNumber Phoretix1DPro
        {
            get { return phoretix1DPro; }
        }

        public static ProductNumber ProgenesisMaldi
        {
            get { return progenesisMaldi; }
        }

        public static ProductNumber CfrPart11
        {
            get { return cfrPart11; }
        }

        public static ProductNumber PhoretixCfrPart11
        {
            get { return phoretixCfrPart11; }
        }

        public static ProductNumber TotalLabCfrPart11
        {
            get { return totalLabCfrPart11; }
        }

        /// <summary>
        /// Joins the default object text (the full type name) with the dongle id and embargo
        /// number, using the invariant culture. For Lcms, the text ends with "Embargo Number: 4".
        /// </summary>
        public override string ToString()
        {
            return string.Format(CultureInfo.InvariantCulture, "{0}: Dongle ID: {1}: Embargo Number: {2}",
                                 base.ToString(),
                                 DongleId,
                                 EmbargoNumber);
        }
    }
}
