using System;
using System.Windows.Data;
using System.Windows;

namespace MTail3.Converter
{
	public class TextWrappingToBoolConverter : IValueConverter
	{
		#region IValueConverter メンバ

		/// <summary>
		/// Only Wrap gives true; WrapWithOverflow, NoWrap and non-TextWrapping values give false.
		/// </summary>
		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return value is TextWrapping ? (TextWrapping)value == TextWrapping.Wrap : false;
		}

		/// <summary>
		/// Non-bool input falls back to NoWrap.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return value is bool ? ((bool)value ? TextWrapping.Wrap : TextWrapping.NoWrap) : TextWrapping.NoWrap;
		}

		#endregion
	}
}
