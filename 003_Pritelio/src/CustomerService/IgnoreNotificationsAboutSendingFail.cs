namespace Pritelio.CustomerService.Reporting
{
	/// <summary>
	/// Tells the submitter to show nothing when sending fails; the caller reports the failure.
	/// </summary>
	public class IgnoreNotificationsAboutSendingFail
	{
	}
}
