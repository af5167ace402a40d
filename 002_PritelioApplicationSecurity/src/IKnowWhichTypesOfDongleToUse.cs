/*
 * Supplies the local dongles to try and builds a network dongle from a configuration file.
 */
using System.Collections.Generic;

namespace Pritelio.Application.Security
{
    public interface IKnowWhichTypesOfDongleToUse
    {
         IEnumerable<IHasp> LocalHasps { get; }
         IHasp GetNetHasp(IConfigurationFile configurationFile);
    }
}
