using System;

namespace CopyProtection 
{
	/// <summary>
	/// Represents the facility for generating an authorization based on the calling computer
	/// </summary>
	public interface IVendor : IDisposable
	{
		/// <summary>
		/// The name of the vendor
		/// </summary>
		string Name { get; }
		/// <summary>
		/// Whatever is needed by the license generator to construct
		/// module authorizations
		/// </summary>
		string PublicSecurityKey { get; }
		/// <returns>
		/// A description of current module differences
		/// </returns>
		string ModuleReport();
		/// <param name="moduleNumber">
		/// An index representing the unique functional/marketing module to be checked
		/// </param>
		/// <returns>
		/// True iff This license file has been cleared by the vendor
		/// for exercising this functional module
		/// </returns>
		bool IsModuleLicensed(int moduleNumber);
		/// <returns>
		/// A license for this process/computer
		/// </returns>
		ILicense CreateLicense();
	}
	/// <summary>
	/// A vendor whose licenses are limited by number of uses
	/// </summary>
	public interface IUseLimitedVendor : IVendor
	{
		/// <returns>
		/// The updated license
		/// </returns>
		ILicense SubtractUses(int usesUsed);
	}
}
