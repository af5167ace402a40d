using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace Pritelio.Application.Security.HaspKey
{
    /// <summary>
    /// The products one key holds licences for. The static count covers the licences of every
    /// key in the process.
    /// </summary>
    public class HaspLicenseCollection
    {
        /// <summary>
        /// Shared by every collection in the process, so it is changed only through Interlocked.
        /// </summary>
        private static int currentProductsLicensed;

        private readonly List<HaspProduct> products = new List<HaspProduct>();

        public event EventHandler<NetHaspProductEventArgs> ProductRemoved;

        public static int CurrentProductsLicensed
        {
            get { return currentProductsLicensed; }
        }

        public void Add(HaspProduct product)
        {
            products.Add(product);
            // Counts each Add, even when a product with the same ApplicationId is already held.
            Interlocked.Increment(ref currentProductsLicensed);
        }

        public bool HasLicenseFor(HaspProduct product)
        {
            // Products match on ApplicationId alone.
            return products.Any(p => p.ApplicationId == product.ApplicationId);
        }

        public void Release()
        {
            // Walks a copy because the loop changes products; an empty collection does nothing.
            foreach (var product in products.ToArray())
            {
                products.Remove(product);
                Interlocked.Decrement(ref currentProductsLicensed);
                if (ProductRemoved != null)
                {
                    ProductRemoved(this, new NetHaspProductEventArgs(product));
                }
            }
        }
    }
}
