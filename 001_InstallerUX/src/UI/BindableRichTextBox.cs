using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace InstallerUX.UI
{
   /// <summary>
   /// Makes it possible to bind a FlowDocument to the Document property of a RichTextBox.  This should enable
   /// us to put the Setup-provided license in a nice selectable and scrollable box, among other application
   /// as yet to be determined.
   /// </summary>
   public class BindableRichTextBox : RichTextBox
   {
      /// <summary>
      /// A bit of magic that's necessary to enable document binding.
      /// </summary>
      /// <param name="obj">Referencing object.</param>
      /// <param name="args">The event parameters.</param>
      public static void OnDocumentChanged(DependencyObject obj,
                                           DependencyPropertyChangedEventArgs args)
      {
         RichTextBox rtb = (RichTextBox) obj;

         if (args.NewValue != null)
         {
            FlowDocument doc = (FlowDocument) args.NewValue;
            // A FlowDocument can belong to only one RichTextBox. Its previous owner, recorded in
            // Tag, gets an empty document first, so the same document can move to this box.
            if (doc.Tag is RichTextBox)
               ((RichTextBox)doc.Tag).Document = new FlowDocument();
            doc.Tag = rtb;
            rtb.Document = doc;
         }
         else
            rtb.Document = new FlowDocument();
      }

      /// <summary>
      /// Boiler plate to enable XAML binding for the document.
      /// </summary>
      public static readonly DependencyProperty DocumentProperty =
          DependencyProperty.Register("Document",
                                     typeof(FlowDocument),
                                     typeof(BindableRichTextBox),
                                     new FrameworkPropertyMetadata(null, OnDocumentChanged));

      /// <summary>
      /// Boiler plate to enable XAML binding for the document.
      /// </summary>
      public new FlowDocument Document
      {
         get { return (FlowDocument)GetValue(DocumentProperty); }
         set { SetValue(DocumentProperty, value); }
      }
   }
}
