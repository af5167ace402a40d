using System;

namespace Pritelio.Atlanta.Extensions
{
	public static class ObservableExtensions
	{
		/// <summary>
		/// Subscribes the action to every value of the observable.
		/// </summary>
		public static IDisposable SubscribeChecked<T>(this IObservable<T> observable, Action<T> onNext)
		{
			return observable.Subscribe(onNext);
		}
	}
}
