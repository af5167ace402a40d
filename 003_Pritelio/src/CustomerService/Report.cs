using System;
using System.IO;
using System.Windows.Forms;
using System.Xml;

namespace Pritelio.CustomerService.Reporting
{
	/// <summary>
	/// A report for the licensing service; its reply, when there is one, comes back in Response.
	/// </summary>
	public class Report
	{
		public string Contact { get; set; }

		public string Details { get; set; }

		public IWin32Window ParentWindow { get; set; }

		/// <summary>
		/// Runs an action that shows a message to the user on the right thread.
		/// </summary>
		public Action<Action> ShowMessageToUser { get; set; }

		public Stream Response { get; set; }

		public static XmlNode CreateContactNode(string name, string email)
		{
			var document = new XmlDocument();
			var contact = document.CreateElement("Contact");
			contact.AppendChild(document.CreateElement("Name")).InnerText = name;
			contact.AppendChild(document.CreateElement("Email")).InnerText = email;
			return contact;
		}
	}
}
