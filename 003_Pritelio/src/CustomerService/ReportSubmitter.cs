using System.Configuration;
using System.IO;
using System.Net;
using System.Text;

namespace Pritelio.CustomerService.Reporting
{
	/// <summary>
	/// Sends a report, encrypted, to the licensing service named by the ReportServiceAddress
	/// setting.
	/// </summary>
	public class ReportSubmitter
	{
		public ReportSubmitter(IgnoreNotificationsAboutSendingFail notifications, string emailAddress, bool copyToUser, Report report, SubmissionType submissionType, bool readResponse)
		{
			this.report = report;
			this.readResponse = readResponse;
		}

		/// <returns>Whether the report was sent.</returns>
		public bool SendViaWeb()
		{
			// A null Contact or Details adds nothing; e.g. null and "x" give <Report>x</Report>.
			var content = new MemoryStream(Encoding.UTF8.GetBytes("<Report>" + report.Contact + report.Details + "</Report>"));
			var encrypted = new MemoryStream();
			ReportEncryption.EncryptToStream(content, encrypted);
			try
			{
				using (var client = new WebClient())
				{
					var reply = client.UploadData(ConfigurationManager.AppSettings["ReportServiceAddress"], encrypted.ToArray());
					// An empty reply leaves Response unchanged.
					if (readResponse && reply.Length > 0)
						report.Response = new MemoryStream(reply);
				}
				// Only a WebException turns into false; other exceptions reach the caller.
				return true;
			}
			catch (WebException)
			{
				return false;
			}
		}

		readonly Report report;
		readonly bool readResponse;
	}
}
