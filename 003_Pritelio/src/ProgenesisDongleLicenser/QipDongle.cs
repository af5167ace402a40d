using System.Xml.Linq;
using Pritelio.Application.Security;

namespace Pritelio.ProgenesisDongleLicenser
{
	/// <summary>
	/// A MemoHasp4 key for Progenesis QI for proteomics.
	/// </summary>
	class QipDongle : ProductDongle
	{
		public QipDongle(XElement haspDetails, IHasp hasp)
			: base(haspDetails, hasp, ProductNames.QIp)
		{
		}
	}
}
