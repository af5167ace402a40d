using System;

namespace Pritelio.Application.Security.HaspKey
{
    /// <summary>
    /// Carries the product that HaspLicenseCollection.Release removed from a key.
    /// </summary>
    public class NetHaspProductEventArgs : EventArgs
    {
        public NetHaspProductEventArgs(HaspProduct product)
        {
            Product = product;
        }

        public HaspProduct Product { get; private set; }
    }
}
