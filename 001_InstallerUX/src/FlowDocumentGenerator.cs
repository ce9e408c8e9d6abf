/*
 * Builds a WPF FlowDocument from plain text and turns http and https addresses into clickable
 * hyperlinks. The text is split into paragraphs at blank lines, and each paragraph into lines
 * joined by LineBreak elements. Each line is split just before every address. A link runs up to
 * the first space, and the rest of that piece becomes plain text. Clicking a link passes its URI
 * string to the supplied opener.
 */
using System.Collections.Generic;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows;
using System;

namespace InstallerUX
{
    public static class FlowDocumentGenerator
    {
        public static FlowDocument TextWithLinks(string content)
        {
            // The default opener hands the link to Process.Start, so the shell opens it with its
            // default handler.
            return TextWithLinks(content, (link) => System.Diagnostics.Process.Start(link));
        }

        public static FlowDocument TextWithLinks(string content, Action<string> linkOpener)
        {
            var doc = new FlowDocument();
            var paragraphs = SplitParagraphs(content);

            foreach (var par in paragraphs)
            {
                var p = new Paragraph();
                p.Inlines.AddRange(SplitInElements(par, linkOpener));
                doc.Blocks.Add(p);
            }

            return doc;
        }

        private static List<FrameworkContentElement> SplitInElements(string content, Action<string> linkOpener)
        {
            var elements = new List<FrameworkContentElement>();
            // No LineBreak is placed before the first line, and one is placed before each later
            // line. Empty lines still add their break but no text.
            bool newline = true;

            foreach (var oneLine in SplitLines(content))
            {
                if (!newline)
                    elements.Add(new LineBreak());
                else
                    newline = false;

                if (string.IsNullOrEmpty(oneLine))
                    continue;

                var elts = System.Text.RegularExpressions.Regex.Split(oneLine, "(?=https:\\/\\/)|(?=http:\\/\\/)");
                foreach (var t in elts)
                {
                    if (string.IsNullOrEmpty(t))
                        continue;

                    if (t.StartsWith("http://") || t.StartsWith("https://"))
                    {
                        var parts = t.Split(new char[] { ' ' }, 2);
                        if (parts.Length == 0)
                            continue;

                        var hyperlink = new Hyperlink(new Run(parts[0]));
                        // A malformed address makes the Uri constructor throw, and the exception
                        // propagates out of TextWithLinks.
                        hyperlink.NavigateUri = new Uri(parts[0]);
                        hyperlink.RequestNavigate += NewClickHandler(linkOpener);
                        elements.Add(hyperlink);
                        if (parts.Length == 2)
                            elements.Add(new Run(parts[1]));
                    }
                    else
                        elements.Add(new Run(t));
                }
            }

            return elements;
        }

        private static string[] SplitLines(string text)
        {
            // Only Environment.NewLine separates lines, which is "\r\n" on Windows. A lone "\n"
            // stays inside the line.
            return text.Split(new string[] { Environment.NewLine }, StringSplitOptions.None);
        }

        private static string[] SplitParagraphs(string content)
        {
            return content.Split(new string[] { Environment.NewLine + Environment.NewLine }, StringSplitOptions.None);
        }

        private static RequestNavigateEventHandler NewClickHandler(Action<string> linkOpener)
        {
            // Each link gets a handler that closes over the opener and forwards the clicked URI as
            // a string.
            return (_, e) => { linkOpener(e.Uri.ToString()); };
        }
    }

}
