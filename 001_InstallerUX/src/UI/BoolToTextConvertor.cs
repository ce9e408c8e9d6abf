/*
 * Passes the text "True" and "False" to its boolean converter base.
 */
using System.Windows;

namespace InstallerUX.UI
{
    public sealed class BoolToTextConvertor : BaseBooleanConverter<string>
    {
        public BoolToTextConvertor() :
            base("True",
                 "False")
        {
        }
    }
}
