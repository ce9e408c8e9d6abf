using System.Drawing;
using System.Drawing.Printing;

namespace InstallerUX
{
    /// <summary>
    /// TextPrinter class object prints the contents of a string passed to its constructor
    /// </summary>
    public class TextPrinter
    {
        PrintDocument _printDocument = new PrintDocument();
        /// <summary>
        /// This is the default font, used by every constructor except the one that takes PrintFont.
        /// </summary>
        System.Drawing.Font _pdfont = new System.Drawing.Font("Microsoft Sans Serif", 8.25f);
        string _PrintString = "";
        string _Name = "";
        bool _Landscape;
        /// <summary>
        /// TextPrinter class object prints the contents of a string passed to its constructor
        /// </summary>
        /// <param name="PrintString">String to print</param>
        /// <param name="Landscape">is this print Landscape</param>
        public TextPrinter(string PrintString, bool Landscape = false)
        {
            _PrintString = PrintString;
            _Landscape = Landscape;
        }
        /// <summary>
        /// TextPrinter class object prints the contents of a string passed to its constructor
        /// </summary>
        /// <param name="PrintString">String to print</param>
        /// <param name="DocName">Document name</param>
        public TextPrinter(string PrintString, string DocName, bool Landscape = false)
        {
            _PrintString = PrintString;
            _Name = DocName;
            _Landscape = Landscape;
        }
        /// <summary>
        /// TextPrinter class object prints the contents of a string passed to its constructor
        /// </summary>
        /// <param name="PrintString">String to print</param>
        /// <param name="DocName">Document name</param>
        /// <param name="PrintFont">Font use to print the document</param>
        public TextPrinter(string PrintString, string DocName, System.Drawing.Font PrintFont, bool Landscape = false)
        {
            _PrintString = PrintString;
            _Name = DocName;
            _pdfont = PrintFont;
            _Landscape = Landscape;
        }
        /// <summary>
        /// Print the document.
        /// </summary>
        public void Print()
        {
            _printDocument.DefaultPageSettings.Landscape = _Landscape;
            _printDocument.PrintPage += new PrintPageEventHandler(OnPrintPage);
            // The heading is added before printing starts because the page handler uses up
            // _PrintString as it prints.
            if(_Name != "")
            {
               _PrintString = _Name + "\n\n" + _PrintString; 
            }
            _printDocument.Print();
        }

        /// <summary>
        /// This method is called when the printer is ready to print a page.
        /// This method uses the Graphis.MeasureString() method to calculate how
        /// large a chunk of the string fits comfortably on a page. It passes
        /// the characters it measures on to Grapics.DrawString() to draw on the
        /// page. It then sets the PrintString member to a new value that contains all
        /// the text that has not yet been printed.
        /// </summary>
        private void OnPrintPage(object sender, PrintPageEventArgs e)
        {
            int charsOnPage = 0;
            int linesPerPage = 0;

            // Measuring with the same bounds and format that DrawString uses below keeps
            // charsOnPage equal to the amount of text actually drawn on this page.
            e.Graphics.MeasureString(_PrintString, _pdfont, e.MarginBounds.Size,
                            StringFormat.GenericTypographic,
                            out charsOnPage, out linesPerPage);

            // Draws the remaining text from its start, limited to the page margins; the part that
            // does not fit is printed on later pages.
            e.Graphics.DrawString(_PrintString, _pdfont, System.Drawing.Brushes.Black,
                                        e.MarginBounds, StringFormat.GenericTypographic);

            // Drops the text just printed, so the next page starts where this one stopped.
            _PrintString = _PrintString.Substring(charsOnPage);

            // The print job ends once all the text has been used up.
            e.HasMorePages = _PrintString.Length > 0;

        }


    }
}
