/*
 * Builds a report of which products a Hasp key licenses, keyed by a display label. Each entry runs
 * one check class's CheckFromHasp against the same key through CanRun. CanRun turns a
 * HaspProgrammingException into a details object carrying the message, so one failing check does
 * not stop the rest. HaspIdProductsCheck opens the installed key for an id, runs the whole report
 * and disposes the key afterwards.
 */
using System.Collections.Generic;
using Unity;

namespace Pritelio.Application.Security
{
    public static class HaspProductsCheck
    {
        public static IDictionary<string, HaspProductDetails> CheckAllProductsFromHasp(IHasp hasp)
        {
            // The collection initializer runs every check at once, in listed order, so the
            // dictionary is complete before it is returned. Some labels reuse the same check class
            // and so get the same result. Labels must stay unique, or Add throws
            // ArgumentException.
            return
                new Dictionary<string, HaspProductDetails>
                {
                    {"Progenesis SameSpots", CanRun(new CheckProgenesisSameSpots().CheckFromHasp, hasp)},
                    {"Prodigy SameSpots", CanRun(new CheckProdigySameSpots().CheckFromHasp, hasp)},
                    {"Prodigy SameSpots (Lite)", CanRun(new CheckProdigySameSpotsLite().CheckFromHasp, hasp)},
                    {"Progenesis LC-MS", CanRun(new CheckLcms().CheckFromHasp, hasp)},
                    {"Progenesis LC-MS Investigator (includes stats)", CanRun(new CheckLcmsInvestigator().CheckFromHasp, hasp)},
                    {"METLIN™ MS/MS Library for Progenesis QI", CanRun(new CheckProgenesisQiMetlinPlugin().CheckFromHasp, hasp)},
                    {"Progenesis CoMet", CanRun(new CheckCoMet().CheckFromHasp, hasp)},
                    {"Waters TransOmics Proteomics (includes stats)", CanRun(new CheckTransOmicsProteomics().CheckFromHasp, hasp)},
                    {"Waters TransOmics Metabolomics (includes stats)", CanRun(new CheckTransOmicsMetabolomics().CheckFromHasp, hasp)},
                    {"Progenesis QI for proteomics", CanRun(new CheckTransOmicsProteomics().CheckFromHasp, hasp)},
                    {"Progenesis QI", CanRun(new CheckTransOmicsMetabolomics().CheckFromHasp, hasp)},
                    {"Progenesis MALDI", CanRun(new CheckProgenesisMaldi().CheckFromHasp, hasp)},
                    {"Statistics Module", CanRun(new CheckStatsModule().CheckFromHasp, hasp)},
                    {"TT900", CanRun(new CheckTT900().CheckFromHasp, hasp)},
                    {"TotalLab TL100", CanRun(new CheckTL100().CheckFromHasp, hasp)},
                    {"TotalLab 1D 21CFR", CanRun(new CheckTL21CfrPart11().CheckFromHasp, hasp)},
                    {"Phoretix Array", CanRun(new CheckArray().CheckFromHasp, hasp)},
                    {"Phoretix 1D", CanRun(new Check1D().CheckFromHasp, hasp)},
                    {"Phoretix 1D Pro", CanRun(new Check1DPro().CheckFromHasp, hasp)},
                    {"Phoretix 1D 21CFR", CanRun(new CheckPhoretix21CfrPart11().CheckFromHasp, hasp)},
                    {"RDB Service", CanRun(new CheckRedDongleBaron().CheckFromHasp, hasp)}
                };
        }

        private static HaspProductDetails CanRun(GetDetailsFromHasp check, IHasp hasp)
        {
            // Only HaspProgrammingException is caught here. Any other exception from a check
            // escapes and aborts the whole report.
            try
            {
                return check(hasp);
            }
            catch (HaspProgrammingException ex)
            {
                // The error entry sets only Error; its other fields keep their defaults.
                return new HaspProductDetails { Error = ex.Message };
            }
        }

        //Call CheckFromHasp
        private delegate HaspProductDetails GetDetailsFromHasp(IHasp hasp);
    }

    public static class HaspIdProductsCheck
    {
        public static IDictionary<string, HaspProductDetails> CheckAllProductsFromHaspId(string haspId)
        {
            // The key is disposed when the using block ends. This is fine because the report has
            // been fully built by then.
            using (var installedHasp = InstalledHasp.Installed(haspId))
                return HaspProductsCheck.CheckAllProductsFromHasp(installedHasp);
        }
    }
}
