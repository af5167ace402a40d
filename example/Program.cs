using System;
using CopyProtection;
using Pritelio.Application.Security;

namespace Example
{
    /// <summary>
    /// Authorises Progenesis QI on the installed key and reports what it finds.
    /// </summary>
    public static class Program
    {
        public static void Main()
        {
            var product = new LeveledProduct(ProductNumber.WatersTransOmicsMetabolomics, ProductLevel.Full);
            using (var result = new AuthorizationResult(new VendorAladdin(new AladdinAuthorizationValues(product), InstalledHasp.HaspQuestioner)))
            {
                Console.WriteLine("Progenesis QI: " + result.AuthorizationReport());
                Console.WriteLine("Expiry warning: " + result.ExpiryWarning());
                // Diagnosis runs only when authorisation fails, on the default key or else the
                // network key.
                if (!result.Authorized)
                {
                    using (var hasp = InstalledHasp.Installed() ?? InstalledHasp.Installed(NetHaspOption.AlwaysUseNetHasp))
                    {
                        var diagnosis = new InstalledHaspDiagnosis(hasp, product, ProductOptions.None);
                        diagnosis.Diagnose();
                        Console.WriteLine("{0} key: local problem {1}, network problem {2}, advice {3}",
                            hasp.HaspType, diagnosis.LocalProblem, diagnosis.NetworkProblem, diagnosis.NetHaspTroubleshootingAction);
                    }
                }
            }
            // Written whether or not the product was authorised.
            Console.WriteLine("Product report: " + ProductDump.BuildReport().OuterXml);
        }
    }
}
