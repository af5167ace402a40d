using System;
using System.Globalization;
using System.Windows.Data;

namespace Pritelio.Atlanta.Converters
{
	/// <summary>
	/// A converter that only converts from the source to the target.
	/// </summary>
	public abstract class OneWayConverter<TSource, TTarget> : IValueConverter
	{
		public abstract TTarget Convert(TSource value, object parameter, CultureInfo culture);

		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			return Convert((TSource)value, parameter, culture);
		}

		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotSupportedException();
		}
	}
}
