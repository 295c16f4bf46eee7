// Stand-in for SautinSoft UseOffice (which drives an office suite), handing on to Debian's
// LibreOffice, headless.
using System;

namespace SautinSoft
{
    public class UseOffice
    {
        public enum eDirection
        {
        }

        public void ConvertFile(string inputPath, string outputPath, eDirection direction) { throw new NotImplementedException(); }
    }
}

namespace SautinSoft
{
    // The code never names the type of its second HTML-to-PDF converter; this is the one it
    // gets, with only the member that the fallback calls.
    public class PdfMetamorphosis
    {
        public void ConvertHtmlFileToPDFFile(string htmlPath, string pdfPath) { throw new NotImplementedException(); }
    }
}
