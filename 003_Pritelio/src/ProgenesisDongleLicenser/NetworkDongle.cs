/*
 * Describes a network dongle from an XML description of its products. Reads user counts for the
 * QI, QIp and Metlin products and derives the main and Metlin enablement statuses from those
 * counts.
 */
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using Pritelio.Application.Security;

namespace Pritelio.ProgenesisDongleLicenser
{
	class NetworkDongle : IDongleType
	{
		public NetworkDongle(XElement haspDetails, IHasp hasp)
		{
			qiUsers = UsersFor(haspDetails, ProductNames.QI);
			qipUsers = UsersFor(haspDetails, ProductNames.QIp);
            metlinUsers = UsersFor(haspDetails, ProductNames.Metlin);

			this.hasp = hasp;
		}

		private int UsersFor(XElement haspDetails, string product)
		{
			// Only the first Product with a matching name is used. An installed value other than
			// the exact string True, such as "true", yields 0 users.
			var haspProduct = haspDetails.Elements("Product").FirstOrDefault(x => x.Attribute("name").Value == product);
			if (haspProduct == null || haspProduct.Attribute("installed").Value != "True")
				return 0;
			// Users must parse as an integer, or int.Parse throws out of the constructor.
			return int.Parse(haspProduct.Element("Users").Value, System.Globalization.NumberStyles.Integer);
		}

		public string Title
		{
			get { return "Network Dongle"; }
		}

		/// <summary>
		/// Lists only the QI and QIp counts; the Metlin count is not shown.
		/// </summary>
		public IEnumerable<string> Details {
			get 
			{
				yield return string.Format("{0} users for Progenesis QI", qiUsers);
				yield return string.Format("{0} users for Progenesis QI for proteomics", qipUsers);
			}
		}

		public IHasp Hasp
		{
			get { return hasp; }
		}

		/// <summary>
		/// Fully enabled needs at least 10 users on both QI and QIp. For example, QI 10 and QIp 5
		/// give the arguments true, true, false, while both at 10 give false, true, true.
		/// </summary>
		public IProductDongleStatus MainProductDongleStatus
		{
			get 
			{
				// Return items totally enabled only when both QI and QI proteomic are enabled
				
				bool Enabled =  (qiUsers >= 10) && !(qipUsers < 10);
				//Has some features enabled only if one of the features is enabled
				return new ProductDongleStatus(
									!Enabled,
									qiUsers > 0 || qipUsers > 0,
									Enabled
									);
			}
		}

        /// <summary>
        /// For example, QI 5 and Metlin 0 give true, false, false. Metlin 10 gives false, true,
        /// true whatever the QI count.
        /// </summary>
        public IProductDongleStatus MetlinProductDongleStatus
        {
            get
            {
                return new ProductDongleStatus(
                                    qiUsers > 0 && metlinUsers < 10,
                                    metlinUsers > 0,
                                    metlinUsers >= 10
                                    );
            }
        }

		readonly int qiUsers;
		readonly int qipUsers;
        readonly int metlinUsers;
		readonly IHasp hasp;
	}
}
