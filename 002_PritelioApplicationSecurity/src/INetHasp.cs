/*
 * Network dongle contract that adds the last error code, its configuration file and a local
 * presence check.
 */
using System;

namespace Pritelio.Application.Security
{
    public interface INetHasp : IHasp, IDisposable
    {
        int LastError { get; }
        IConfigurationFile ConfigurationFile { get; }

        bool PresentLocally();
    }
}
