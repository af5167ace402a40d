/*
 * Dongle identifiers for products. On a standard hasp the value, minus that hasp's first product
 * number, selects a four-byte memory slot. On a time hasp it selects a two-bit field, four per
 * byte. NoProduct is -1.
 */
namespace Pritelio.Application.Security
{
    public enum ProductDongleId
    {
        NoProduct = -1,
        TotalLab1D = 0,
        RedDongleBaron = 4,
        Phoretix1DPro = 5,
        Array = 10,
        CfrPart11 = 12,
        PhoretixCfrPart11 = 13,
        TotalLabCfrPart11 = 15,
        ProgenesisPG240Old = 17,
        Progenesis = 18,
        ProgenesisMaldi = 19,
        LcmsInvestigator = 20,
        ProgenesisCoMet = 21,
        ProdigySameSpots = 23,
		StatisticsModule = 24,
        TT900 = 25,
        Lcms = 26,
        ProgenesisQiMetlinPlugin = 27,
        WatersTransOmicsProteomics = 28,
        WatersTransOmicsMetabolomics = 29,
        Prodigy = 31
    }
}
