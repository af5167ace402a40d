/*
 * Shows a modal window with a licence agreement loaded as RTF from an embedded resource, and
 * closes it with whatever value the view model's Continued stream emits, or false when Cancel is
 * clicked.
 */
using Pritelio.Atlanta.Extensions;
using System;
using System.Reactive.Disposables;
using System.Windows;
using System.Reflection;
using System.Windows.Documents;
using System.IO;

namespace Pritelio.ProgenesisDongleLicenser
{
    /// <summary>
    /// Interaction logic for EndUserLicenceAgreementView.xaml
    /// </summary>
    public partial class EndUserLicenceAgreementView : Window
    {
        EndUserLicenceAgreementViewModel viewModel;
		IDisposable subscription;

        public EndUserLicenceAgreementView(String eulaFile)
        {
            InitializeComponent();
            Owner = System.Windows.Application.Current.MainWindow;
            DataContextChanged += EndUserLicenceAgreementView_DataContextChanged;
			TextRange textRange = new TextRange(eulaDocument.ContentStart, eulaDocument.ContentEnd);
			// eulaFile is taken as a manifest resource name in the executing assembly, not a path
			// on disk.
			using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(eulaFile))
            {
                textRange.Load(stream, DataFormats.Rtf);
            }
        }

        void EndUserLicenceAgreementView_DataContextChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Drop the previous view model's subscription first, so only the current one can close
            // the window.
            subscription.DisposeIfNotNull();
            if (e.NewValue != null)
            {
                viewModel = (EndUserLicenceAgreementViewModel)e.NewValue;
                // Each emitted value becomes DialogResult, which closes a window opened with
                // ShowDialog.
                subscription = viewModel.Continued.SubscribeChecked((x) =>
                    DialogResult = x);
            }
        }

        private void CancelButton_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
        }
    }
}
