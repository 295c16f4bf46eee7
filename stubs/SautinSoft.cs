// Stand-in for SautinSoft UseOffice (which drives an office suite), handing on to Debian's
// LibreOffice, headless.
using System;
using System.IO;

namespace SautinSoft
{
    public class UseOffice
    {
        public enum eDirection
        {
            HTML_to_RTF = 19,
            HTML_to_DOC = 21,
            HTML_to_ODT = 24
        }

        public void ConvertFile(string inputPath, string outputPath, eDirection direction)
        {
            inputPath = inputPath.Replace('\\', Path.DirectorySeparatorChar);
            outputPath = outputPath.Replace('\\', Path.DirectorySeparatorChar);
            string format = direction == eDirection.HTML_to_DOC ? "doc:\"MS Word 97\"" : direction == eDirection.HTML_to_RTF ? "rtf:\"Rich Text Format\"" : "odt:writer8";
            string workFolder = Path.Combine(Path.GetTempPath(), "useoffice-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(workFolder);
            try
            {
                NReco.PdfGenerator.HtmlToPdfConverter.Run("soffice", "--headless \"-env:UserInstallation=" + new Uri(Path.Combine(workFolder, "profile")).AbsoluteUri
                    + "\" --infilter=\"HTML (StarWriter)\" --convert-to " + format + " --outdir \"" + workFolder + "\" \"" + inputPath + "\"");
                string written = Path.Combine(workFolder, Path.GetFileNameWithoutExtension(inputPath) + "." + format.Substring(0, format.IndexOf(':')));
                if (File.Exists(outputPath))
                    File.Delete(outputPath);
                File.Move(written, outputPath);
            }
            finally
            {
                Directory.Delete(workFolder, true);
            }
        }
    }
}

namespace SautinSoft
{
    // The code never names the type of its second HTML-to-PDF converter; this is the one it
    // gets, with only the member that the fallback calls. It hands on to wkhtmltopdf too.
    public class PdfMetamorphosis
    {
        public void ConvertHtmlFileToPDFFile(string htmlPath, string pdfPath)
        {
            new NReco.PdfGenerator.HtmlToPdfConverter().GeneratePdfFromFile(htmlPath, null, pdfPath);
        }
    }
}
