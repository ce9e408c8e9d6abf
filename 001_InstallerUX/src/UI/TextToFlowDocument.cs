/*
 * Markup extension that passes its constructor text to FlowDocumentGenerator.TextWithLinks each
 * time XAML requests the value, and returns that result.
 */
using System;
using System.Windows.Markup;

namespace InstallerUX.UI
{
    class TextToFlowDocument : MarkupExtension
    {
        private string mText;

        public TextToFlowDocument(string text)
        {
            mText = text;
        }

        public string Text
        {
            get { return mText; }
        }


        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return FlowDocumentGenerator.TextWithLinks(Text);
        }
    }
}
