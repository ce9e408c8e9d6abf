/*
 * Negates bound booleans. A null or non-boolean value converts to true.
 */
namespace InstallerUX.UI
{
   public sealed class InvertBoolConverter : BaseBooleanConverter<bool>
   {
      public InvertBoolConverter() : base(false, true)
      { }
   }
}
