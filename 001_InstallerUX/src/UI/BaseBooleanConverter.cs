/*
 * Maps booleans to a pair of T values for WPF bindings, and back.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows;
using System.Windows.Data;


namespace InstallerUX.UI
{
   public abstract class BaseBooleanConverter<T> : IValueConverter
   {
      public BaseBooleanConverter(T trueValue, T falseValue)
      {
         True = trueValue;
         False = falseValue;
      }

      public T True { get; set; }

      public T False { get; set; }

      public virtual object Convert(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // Null, or anything other than a boxed true, converts to False.
         return (value is bool && (bool)value) ? True : False;
      }

      public virtual object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
      {
         // Only a value equal to True maps back to true.
         return value is T && EqualityComparer<T>.Default.Equals((T)value, True);
      }
   }
}
