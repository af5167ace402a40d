/*
 * Picks the template for the main area. A ContactDetailsViewModel gets the contact details
 * template; anything else, including null, gets the dongle licenser template.
 */
using System.Windows;
using System.Windows.Controls;
using Pritelio.ProgenesisDongleLicenser;

namespace Pritelio.ProgenesisDongleLicenser
{
	public class MainViewDataTemplateSelector : DataTemplateSelector
	{
		public DataTemplate ContactDetailsDataTemplate { get; set; }
		public DataTemplate DongleLicenserDataTemplate { get; set; }

		public override DataTemplate SelectTemplate(object item, DependencyObject container)
		{
			return item is ContactDetailsViewModel ?
				ContactDetailsDataTemplate :
				DongleLicenserDataTemplate;
		}
	}
}
