/*
 * Gives static access to one shared HaspQuestioner, built over AllDongles when the type is first
 * used. Each query method forwards to it, so every caller shares the same questioner and any state
 * it holds.
 */
namespace Pritelio.Application.Security
{
    using System.Collections.Generic;

    public static class InstalledHasp
    {
        /// <summary>
        /// Created once by the static initializer; the HaspQuestioner property returns this same
        /// instance.
        /// </summary>
        private static readonly HaspQuestioner questioner = new HaspQuestioner(new AllDongles());

        public static HaspQuestioner HaspQuestioner
        {
            get { return questioner; }
        }

        public static IHasp Installed()
        {
            return HaspQuestioner.Installed();
        }

        public static IHasp Installed(NetHaspOption netHaspOption)
        {
            return HaspQuestioner.Installed(netHaspOption);
        }

        public static IHasp LocalInstalled()
        {
            return HaspQuestioner.LocalInstalled();
        }

        public static IEnumerable<IHasp> AllLocallyInstalled()
        {
            return HaspQuestioner.AllLocallyInstalled();
        }

        public static IHasp Installed(string haspId)
        {
            return HaspQuestioner.Installed(haspId);
        }

        public static bool CanRunMultipleProducts(string haspId, ProductLevel level, params ProductNumber[] productNumber)
        {
            return HaspQuestioner.CanRunMultipleProducts(haspId, level, productNumber);
        }

        public static int NumberOfUsers(string haspId, ProductNumber productNumber, ProductLevel level)
        {
            return HaspQuestioner.NumberOfUsers(haspId, productNumber, level);
        }
        
        public static int EmbargoNumber(string haspId, ProductNumber productNumber)
        {
            return HaspQuestioner.EmbargoNumber(haspId, productNumber);
        }

        public static ProductOptions AllOptions(string haspId)
        {
            return HaspQuestioner.AllOptions(haspId);
        }

        public static IEnumerable<string> SecurityIds
        {
            get { return HaspQuestioner.SecurityIds; }
        }

        public static HaspType GetHaspType(string haspId)
        {
            return HaspQuestioner.GetHaspType(haspId);
        }

        /// <summary>
        /// Asks a freshly created MemoHasp1 whether drivers are present and disposes it at once,
        /// without going through the shared questioner.
        /// </summary>
        public static bool HaveHaspDrivers()
        {
            using (var memoHasp = new MemoHasp1())
            {
                return memoHasp.HaveHaspDrivers();
            }
        }
    }
}
