using System;
using System.Collections.Generic;
using System.Linq;

namespace Pritelio.Application.Security
{
    /// <summary>
    /// Finds the installed keys and asks them by security id. Every key handed back belongs to
    /// the caller; the others are disposed here.
    /// </summary>
    public class HaspQuestioner
    {
        private readonly IKnowWhichTypesOfDongleToUse dongleTypes;

        public HaspQuestioner(IKnowWhichTypesOfDongleToUse dongleTypes)
        {
            this.dongleTypes = dongleTypes;
        }

        /// <summary>
        /// Keys that are present go to the caller; absent ones are disposed at once.
        /// </summary>
        public IEnumerable<IHasp> AllLocallyInstalled()
        {
            var installed = new List<IHasp>();
            foreach (var hasp in dongleTypes.LocalHasps)
            {
                if (hasp.Present())
                    installed.Add(hasp);
                else
                    hasp.Dispose();
            }
            return installed;
        }

        /// <summary>
        /// The local keys, then the network key when it answers with a security id.
        /// </summary>
        public IEnumerable<IHasp> AllInstalled()
        {
            // ToList copies the local keys so the network key can be added after them.
            var installed = AllLocallyInstalled().ToList();
            var netHasp = AnsweringNetHasp();
            if (netHasp != null)
                installed.Add(netHasp);
            return installed;
        }

        public IHasp LocalInstalled()
        {
            // The first present local key, in LocalHasps order, with the rest disposed; null when
            // none is present.
            return FirstAndDisposeRest(AllLocallyInstalled(), hasp => true);
        }

        public IHasp Installed()
        {
            // By default the network key is used only when no local key is present and its
            // configuration file exists.
            return Installed(NetHaspOption.IfNoOtherDongleFoundAndNetHaspIniFileExists);
        }

        public IHasp Installed(NetHaspOption netHaspOption)
        {
            // Returned without asking any local key.
            if (netHaspOption == NetHaspOption.AlwaysUseNetHasp)
                return NewNetHasp();

            var local = LocalInstalled();
            if (local != null)
                return local;

            var netHasp = NewNetHasp();
            // Only the configuration file is checked, not whether the network key answers.
            if (netHasp.ConfigurationFile.Exists)
                return netHasp;
            netHasp.Dispose();
            return null;
        }

        public IHasp Installed(string haspId)
        {
            // Every key, network included, is asked; all but the first with this id are disposed,
            // and null comes back when none has it.
            return FirstAndDisposeRest(AllInstalled(), hasp => hasp.SecurityId == haspId);
        }

        public IEnumerable<string> SecurityIds
        {
            get
            {
                var ids = new List<string>();
                foreach (var hasp in AllInstalled())
                {
                    // Each key is disposed once its id is read; the ids outlive the keys.
                    using (hasp)
                        ids.Add(hasp.SecurityId);
                }
                return ids;
            }
        }

        public HaspType GetHaspType(string haspId)
        {
            // A using block accepts null, so with no key it skips Dispose and returns None.
            using (var hasp = Installed(haspId))
                return hasp == null ? HaspType.None : hasp.HaspType;
        }

        /// <summary>
        /// Each query finds the key afresh and disposes it after the one question; no key gives
        /// false.
        /// </summary>
        public bool CanRunMultipleProducts(string haspId, ProductLevel level, params ProductNumber[] productNumber)
        {
            using (var hasp = Installed(haspId))
                return hasp != null && hasp.CanRunMultipleProducts(level, productNumber);
        }

        public int NumberOfUsers(string haspId, ProductNumber productNumber, ProductLevel level)
        {
            using (var hasp = Installed(haspId))
                return hasp == null ? 0 : hasp.NumberOfUsers(productNumber, level);
        }

        public int EmbargoNumber(string haspId, ProductNumber productNumber)
        {
            using (var hasp = Installed(haspId))
                return hasp == null ? 0 : hasp.EmbargoNumber(productNumber);
        }

        public ProductOptions AllOptions(string haspId)
        {
            using (var hasp = Installed(haspId))
                return hasp == null ? ProductOptions.None : hasp.AllOptions;
        }

        private INetHasp NewNetHasp()
        {
            // Cast because ConfigurationFile is only on INetHasp; a GetNetHasp that returns
            // another kind throws InvalidCastException.
            return (INetHasp)dongleTypes.GetNetHasp(SecurityManager.DefaultNetHaspConfigurationFile);
        }

        private IHasp AnsweringNetHasp()
        {
            var netHasp = NewNetHasp();
            // Logs in with a product that won't count, as NetHaspDiagnosis.FetchSecurityId does.
            netHasp.CanRunProduct(new LeveledProduct(ProductNumber.RedDongleBaron, ProductLevel.Full));
            // A null id means the network key gave no answer, so it is left out.
            if (netHasp.SecurityId != null)
                return netHasp;
            netHasp.Dispose();
            return null;
        }

        /// <summary>
        /// The whole sequence is always walked; later keys that also fit are disposed too.
        /// </summary>
        private static IHasp FirstAndDisposeRest(IEnumerable<IHasp> hasps, Func<IHasp, bool> fits)
        {
            IHasp first = null;
            foreach (var hasp in hasps)
            {
                if (first == null && fits(hasp))
                    first = hasp;
                else
                    hasp.Dispose();
            }
            return first;
        }
    }
}
