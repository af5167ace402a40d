/*
 * Licenses a dongle in two stages: it sends a report with the serial number, dongle ids, expected
 * product, contact details and a product dump to a web service, then programs a dongle from the
 * returned data. UseSerialNumberToProgramDongle builds the report, submits it, and turns each
 * outcome into a result. That result holds either the serial number or an error message.
 * Report-creation and programming failures return early, while a send failure or a missing
 * response falls through to the final result.
 */
using System.Reactive.Concurrency;
using System.Windows.Forms;
using System.Xml.Linq;
using Pritelio.Application.Security;
using Pritelio.CustomerService.Reporting;

namespace Pritelio.ProgenesisDongleLicenser
{
	public sealed class DongleProgramerUsingSerialNumberViaWeb
	{
		public DongleProgramerUsingSerialNumberViaWeb(string serialNumber)
		{
			this.serialNumber = serialNumber;
		}

		public DongleProgramerResult UseSerialNumberToProgramDongle(IDongleType dongle, IDongleType networkDongleForUpgrade, IWin32Window parentWindow, IScheduler uiScheduler, ContactDetailsViewModel contactDetailsViewModel, XElement productDumpFromDongle, string expectedProductName)
		{
			Report report;

			// Any exception while building the report becomes a report-failure result instead of
			// propagating.
			try
			{
				report = CreateCrsReportForDongle(dongle.Hasp, networkDongleForUpgrade == null ? null : networkDongleForUpgrade.Hasp, serialNumber, parentWindow, uiScheduler, contactDetailsViewModel, productDumpFromDongle, expectedProductName);
			}
			catch (System.Exception)
			{
				return new DongleProgramerResult()
					{
						SerialNumberUsed = string.Empty,
						ErrorToShow = Properties.Resources.FailedToCreateReport
					};
			}

			var reportSubmitter = new ReportSubmitter(
				new IgnoreNotificationsAboutSendingFail(), string.Empty, false, report, SubmissionType.OnlyViaWeb, true);

			var succeeded = reportSubmitter.SendViaWeb();

			// A successful send with no response still counts as not retrieved, so no dongle is
			// programmed.
			var retrievedResponse = succeeded && report.Response != null;

			if (retrievedResponse)
			{
				var haspUpgradeFile = new HaspUpgradeFile();

				// Only HaspUpgradeFileException is handled here; other exceptions from programming
				// reach the caller.
				try
				{
					if(networkDongleForUpgrade != null)
					{
						dongle.Hasp.Clear();
						// We are upgrading from a network dongle, use that instead, but first clear the target dongle.
						haspUpgradeFile.ProgramDongleFromStream(networkDongleForUpgrade.Hasp, report.Response);
					}
					else
						haspUpgradeFile.ProgramDongleFromStream(dongle.Hasp, report.Response);
				}
				catch (HaspUpgradeFileException)
				{
					return new DongleProgramerResult()
						{
							SerialNumberUsed = string.Empty,
							ErrorToShow = Properties.Resources.FailedToProgramDongle
						};
				}

			}

			// There are three outcomes. Sent with a response gives the serial number and no error.
			// Sent without a response gives an empty serial and no error. A failed send gives an
			// empty serial and the send-failure message.
			return new DongleProgramerResult()
				{
					SerialNumberUsed = retrievedResponse ? serialNumber : string.Empty,
					ErrorToShow = succeeded ? string.Empty : Properties.Resources.FailedToSendViaWeb
				};
		}

		Report CreateCrsReportForDongle(IHasp hasp, IHasp netHasp, string serialNumberToUse, IWin32Window parentWindow, IScheduler uiScheduler, ContactDetailsViewModel contactDetailsViewModel, XElement productDumpFromDongle, string expectedProductName)
		{
			var reportContents = new Report();

			// The contact node is fixed; the customer's own details go into the Details XML below.
			reportContents.Contact = Report.CreateContactNode("Progenesis Dongle Licenser", "N/A").OuterXml;

			// Carries the serial, the dongle id, the network dongle id or an empty string, and the
			// expected product or an empty string. It also holds the contact details and the
			// product dump. Organisation has no element of its own: it is written as a prefixed
			// first line of Address.
			reportContents.Details = new XElement(
                "ProgenesisDongleLicenserDetails",
				new XElement("SerialNumber", serialNumberToUse),
				new XElement("DongleId", hasp.SecurityId),
                new XElement("NetworkDongleId", netHasp == null ? "" : netHasp.SecurityId),
				new XElement("ExpectedProductName", expectedProductName ?? string.Empty),
				new XElement(
					"ContactDetails",
					new XElement("Name", contactDetailsViewModel.CustomerName),
					new XElement("Email", contactDetailsViewModel.CustomerEmail),
					new XElement("Phone", contactDetailsViewModel.CustomerPhone),
					new XElement("Address", "Organisation: " + contactDetailsViewModel.CustomerOrganisation + System.Environment.NewLine + contactDetailsViewModel.CustomerAddress),
					new XElement("Country", contactDetailsViewModel.CustomerCountry)),
				new XElement("ProductDump", productDumpFromDongle))
				.ToString();
			reportContents.ParentWindow = parentWindow;
			// Messages for the user are marshalled onto the UI scheduler.
			reportContents.ShowMessageToUser =
				action => Scheduler.Schedule(uiScheduler, action);

			return reportContents;
		}

		public class DongleProgramerResult
		{
			/// <summary>
			/// Empty unless a response was retrieved and programmed without a
			/// HaspUpgradeFileException.
			/// </summary>
			public string SerialNumberUsed { get; set; }
			/// <summary>
			/// An empty string means there is no error to show.
			/// </summary>
			public string ErrorToShow { get; set; }
		}

		readonly string serialNumber;
	}
}
