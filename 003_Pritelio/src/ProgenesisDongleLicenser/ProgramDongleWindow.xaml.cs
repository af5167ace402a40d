using System.Windows;

namespace Pritelio.ProgenesisDongleLicenser
{
	public partial class ProgramDongleWindow : Window
	{
		public ProgramDongleWindow()
		{
			InitializeComponent();
			// Null when no main window exists yet; the window then has no owner.
			Owner = System.Windows.Application.Current.MainWindow;
		}
	}
}
