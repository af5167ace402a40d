/*
 * Delays subscribing to a source until another observable emits. Source values from before that
 * moment are never seen.
 */
using System;
using System.Reactive.Linq;

namespace Pritelio.ProgenesisDongleLicenser
{
	public static class ObservableExtensionsForValidation
	{
		public static IObservable<T> IgnoreUntil<T, U>(this IObservable<T> observable, IObservable<U> until)
		{
			return Observable.Never<T>().TakeUntil(until).Concat(observable);
		}
	}
}
