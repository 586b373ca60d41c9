using System;
using System.Windows.Data;
using System.Windows;

namespace MTail3.Converter
{
	public class BoolToVisibilityConverter : IValueConverter
	{
		#region IValueConverter メンバ

		/// <summary>
		/// Non-bool input, including null, collapses the element.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return value is bool ? ((bool)value ? Visibility.Visible : Visibility.Collapsed) : Visibility.Collapsed;
		}

		/// <summary>
		/// Hidden and Collapsed both convert back to false.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return value is Visibility ? (Visibility)value == Visibility.Visible : false;
		}

		#endregion
	}
}
