using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Pritelio.Application.Security;

namespace Pritelio.ProgenesisDongleLicenser
{
	/// <summary>
	/// A MemoHasp5 key for Progenesis QI, which can also hold the METLIN add-on once QI is licensed.
	/// </summary>
	class QiDongle : ProductDongle
	{
		public QiDongle(XElement haspDetails, IHasp hasp)
			: base(haspDetails, hasp, ProductNames.QI)
		{
		}

		public override IEnumerable<string> Details
		{
			get { return base.Details.Concat(new[] { DetailFor(ProductNames.Metlin) }); }
		}

		public override IProductDongleStatus MetlinProductDongleStatus
		{
			get
			{
				var licensed = IsInstalled(ProductNames.Metlin);
				return new ProductDongleStatus(IsInstalled(ProductNames.QI) && !licensed, licensed, licensed);
			}
		}
	}
}
