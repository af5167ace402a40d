using System.Collections.Generic;
using Pritelio.Application.Security;

namespace Pritelio.ProgenesisDongleLicenser
{
	/// <summary>
	/// A key that holds products this program doesn't license.
	/// </summary>
	class UnsupportedDongle : IDongleType
	{
		public string Title
		{
			get { return "Unsupported dongle"; }
		}

		public IEnumerable<string> Details
		{
			get { yield return "This dongle holds products that this program cannot license."; }
		}

		public IHasp Hasp
		{
			// No key to program; callers must check for null before using it.
			get { return null; }
		}

		public IProductDongleStatus MainProductDongleStatus
		{
			// Nothing can be licensed here, so both statuses are None.
			get { return ProductDongleStatus.None; }
		}

		public IProductDongleStatus MetlinProductDongleStatus
		{
			get { return ProductDongleStatus.None; }
		}
	}
}
