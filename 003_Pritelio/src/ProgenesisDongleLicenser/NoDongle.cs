/*
 * Represents having no dongle: a fixed title, no details, a null Hasp that callers must check, and
 * the None status for both products.
 */
using System.Collections.Generic;
using Pritelio.Application.Security;

namespace Pritelio.ProgenesisDongleLicenser
{
	class NoDongle : IDongleType
	{
		public string Title
		{
			get { return "No dongle plugged in"; }
		}

		public IEnumerable<string> Details
		{
			get { yield break; }
		}

		public IHasp Hasp
		{
			get { return null; }
		}

		public IProductDongleStatus MainProductDongleStatus
		{
            get { return ProductDongleStatus.None; }
		}

        public IProductDongleStatus MetlinProductDongleStatus
        {
            get { return ProductDongleStatus.None; }
        }
    }
}
