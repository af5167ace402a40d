/*
 * Modal message dialog that shows a Windows Forms icon, converted to a WPF image, beside
 * caller-supplied formatted text. Its button closes it with a positive result.
 */
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media.Imaging;
using Pritelio.ProgenesisDongleLicenser;

namespace Pritelio.ProgenesisDongleLicenser
{
    public partial class DongleProgramResponseDialog : Window
	{
        public DongleProgramResponseDialog(System.Drawing.Icon icon)
		{
			InitializeComponent();

			iconImage.Source =
				Imaging.CreateBitmapSourceFromHIcon(icon.Handle, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
        }
        public DongleProgramResponseDialog(System.Drawing.Icon icon, System.Collections.Generic.IEnumerable<System.Windows.Documents.Inline> inlines)
			: this(icon)
		{
			// Adds the supplied runs to the message block in the order given.
			messageTextBlock.Inlines.AddRange(inlines);
		}

		void Button_Click(object sender, RoutedEventArgs e)
		{
			// Setting DialogResult closes a window opened with ShowDialog and makes that call
			// return true.
			DialogResult = true;
		}
	}
}
