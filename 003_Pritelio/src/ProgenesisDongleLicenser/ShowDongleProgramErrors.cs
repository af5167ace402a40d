using System.Drawing;
using System.Windows;
using System.Windows.Documents;

namespace Pritelio.ProgenesisDongleLicenser
{
	public class ShowDongleProgramErrors : IShowDongleProgramErrors
	{
		public Window ParentWindow { get; set; }

		public void ShowErrorMessage(string errorToShow)
		{
			var dialog = new DongleProgramResponseDialog(SystemIcons.Error, new Inline[] { new Run(errorToShow) })
				{
					Owner = ParentWindow
				};
			// Modal: blocks until closed, so a caller on the UI thread waits here.
			dialog.ShowDialog();
		}
	}
}
