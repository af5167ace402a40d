using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Pritelio.Application.Security;

namespace Pritelio.ProgenesisDongleLicenser
{
	/// <summary>
	/// A single-seat key, described by its Hasp element of the product report.
	/// </summary>
	abstract class ProductDongle : IDongleType
	{
		protected ProductDongle(XElement haspDetails, IHasp hasp, string mainProduct)
		{
			this.haspDetails = haspDetails;
			this.hasp = hasp;
			this.mainProduct = mainProduct;
		}

		protected bool IsInstalled(string product)
		{
			// Throws if a Product element lacks name or installed; installed must be exactly
			// "True" to count.
			return haspDetails.Elements("Product").Any(x => x.Attribute("name").Value == product && x.Attribute("installed").Value == "True");
		}

		public string Title
		{
			// e.g. "Progenesis QI Dongle".
			get { return mainProduct + " Dongle"; }
		}

		/// <summary>
		/// Lazy: IsInstalled runs each time Details is enumerated.
		/// </summary>
		public virtual IEnumerable<string> Details
		{
			get { yield return DetailFor(mainProduct); }
		}

		protected string DetailFor(string product)
		{
			return product + (IsInstalled(product) ? " is licensed" : " is not licensed");
		}

		public IHasp Hasp
		{
			get { return hasp; }
		}

		public IProductDongleStatus MainProductDongleStatus
		{
			get
			{
				// A single seat is full once it is licensed.
				var licensed = IsInstalled(mainProduct);
				return new ProductDongleStatus(!licensed, licensed, licensed);
			}
		}

		/// <summary>
		/// Keys without the METLIN add-on offer nothing to license for it.
		/// </summary>
		public virtual IProductDongleStatus MetlinProductDongleStatus
		{
			get { return ProductDongleStatus.None; }
		}

		readonly XElement haspDetails;
		readonly IHasp hasp;
		readonly string mainProduct;
	}
}
