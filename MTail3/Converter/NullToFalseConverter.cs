/*
 * Binding converter that returns true for any non-null value and false for null.
 */
using System;
using System.Windows.Data;

namespace MTail3.Converter
{
	public class NullToFalseConverter : IValueConverter
	{
		#region IValueConverter メンバ

		public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			return (value != null);
		}

		/// <summary>
		/// One-way only: converting back throws NotSupportedException.
		/// </summary>
		public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
		{
			throw new NotSupportedException();
		}

		#endregion
	}
}
