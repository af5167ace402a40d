namespace Pritelio.CustomerService.Reporting
{
	public enum SubmissionType
	{
		/// <summary>
		/// Reports go only over the web; no other way is offered.
		/// </summary>
		OnlyViaWeb
	}
}
