using System;

namespace Pritelio.Atlanta.Extensions
{
	public static class DisposableExtensions
	{
		/// <summary>
		/// Lets a null reference be disposed without a check at each call site.
		/// </summary>
		public static void DisposeIfNotNull(this IDisposable disposable)
		{
			if (disposable != null)
				disposable.Dispose();
		}
	}
}
