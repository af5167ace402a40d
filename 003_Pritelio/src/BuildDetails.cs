/*
 * Exposes fixed build metadata as read-only static strings: source changeset, build directory,
 * build machine name and build time.
 */
namespace Pritelio
{
	internal static class BuildDetails
	{
		public static readonly string MercurialChangeset = "7cfce75935de79658f3f9676784133a279cb97b7";

		public static readonly string BuildPath = @"C:\BuildAgent\work\1794813fdffd57b\Progenesis Dongle Licenser";

		public static readonly string BuildMachine = "buildagent.example";

		public static readonly string BuildTime = "11/20/2017 16:07:13";
	}
}
