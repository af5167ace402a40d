/*
 * Maps a busy flag to a taskbar progress state: true shows indeterminate progress, false shows
 * none.
 */
using System;
using System.Windows.Shell;
using Pritelio.Atlanta.Converters;

namespace Pritelio.ProgenesisDongleLicenser
{
	public class InProgressToProgressStateConverter :
		OneWayConverter<bool, TaskbarItemProgressState>
	{
		public override TaskbarItemProgressState Convert(bool value, object parameter, System.Globalization.CultureInfo culture)
		{
			if (!value)
				return TaskbarItemProgressState.None;
			return TaskbarItemProgressState.Indeterminate;
		}
	}
}
