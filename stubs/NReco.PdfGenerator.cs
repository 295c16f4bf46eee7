// Stand-in for NReco.PdfGenerator, handing on to Debian's wkhtmltopdf.
using System;

namespace NReco.PdfGenerator
{
    public class HtmlToPdfConverter
    {
        public void GeneratePdfFromFile(string htmlPath, string coverHtml, string pdfPath) { throw new NotImplementedException(); }
    }
}
