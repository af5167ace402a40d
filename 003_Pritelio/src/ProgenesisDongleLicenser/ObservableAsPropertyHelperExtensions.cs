using ReactiveUI;

namespace Pritelio.ProgenesisDongleLicenser
{
	public static class ObservableAsPropertyHelperExtensions
	{
		/// <summary>
		/// Call this method after creating your ObservableAsPropertyHelper to ensure that
		/// the getter and subscriber methods are run. The normal behaviour for ReactiveUI
		/// is for this only to happen when the getter is invoked.
		/// </summary>
		public static ObservableAsPropertyHelper<T> ForceSubscription<T>(
			this ObservableAsPropertyHelper<T> self
		)
		{
			// Reading Value subscribes at once, so the source runs now rather than when the getter
			// is first read.
			var forceSubscription = self.Value;
			return self;
		}
	}
}
