using System.Windows;

namespace InstallerUX.UI
{
   /// <summary>
   /// Bridges the gap between Visibility and booleans.
   ///
   /// XAML code should be something like:
   /// <local:BoolToVisibilityConverter x:Key="Visibility"/>
   /// </summary>
   public sealed class BoolToVisibilityConverter : BaseBooleanConverter<Visibility>
   {
      /// <summary>
      /// false collapses the element and frees its layout space, instead of just hiding it.
      /// </summary>
      public BoolToVisibilityConverter() : base(Visibility.Visible, Visibility.Collapsed)
      { }
   }
}
