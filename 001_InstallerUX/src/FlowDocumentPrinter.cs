using System.Windows.Documents;

namespace InstallerUX
{
    /// <summary>
    /// Prints the text of a FlowDocument through TextPrinter.
    /// </summary>
    public class FlowDocumentPrinter
    {
        private string mText;

        public FlowDocumentPrinter(FlowDocument document)
        {
            mText = new TextRange(document.ContentStart, document.ContentEnd).Text;
        }

        public void Print()
        {
            new TextPrinter(mText).Print();
        }
    }
}
