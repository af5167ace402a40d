using System.Collections.Generic;

namespace Pritelio.Application.Security
{
    /// <summary>
    /// Every kind of local key, and the network key.
    /// </summary>
    public class AllDongles : IKnowWhichTypesOfDongleToUse
    {
        /// <summary>
        /// Each read makes new key objects, so two reads never share one; whoever reads them
        /// disposes them.
        /// </summary>
        public IEnumerable<IHasp> LocalHasps
        {
            get
            {
                return new IHasp[] { new MemoHasp1(), new MemoHasp2(), new MemoHasp3(), new MemoHasp4(), new MemoHasp5(), new TimeHasp() };
            }
        }

        public IHasp GetNetHasp(IConfigurationFile configurationFile)
        {
            return new NetHasp(configurationFile);
        }
    }
}
