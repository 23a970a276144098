using System;
using System.Globalization;
using System.Windows.Data;

namespace JALLATIX.CU.CheckPoint.UI
{
    /// <summary>
    /// Checked when the value is the enum value that the parameter names; checking sets that value.
    /// </summary>
    public class EnumCheckedConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null && value.ToString() == (string)parameter;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return true.Equals(value) ? Enum.Parse(targetType, (string)parameter) : Binding.DoNothing;
        }
    }
}
