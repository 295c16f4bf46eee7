// Stand-in for NReco.PdfGenerator, handing on to Debian's wkhtmltopdf.
using System;
using System.Diagnostics;
using System.IO;

namespace NReco.PdfGenerator
{
    public class HtmlToPdfConverter
    {
        /// <summary>
        /// The cover HTML argument is ignored here, while NReco's converter adds it as a cover
        /// page.
        /// </summary>
        public void GeneratePdfFromFile(string htmlPath, string coverHtml, string pdfPath)
        {
            htmlPath = htmlPath.Replace('\\', Path.DirectorySeparatorChar);
            pdfPath = pdfPath.Replace('\\', Path.DirectorySeparatorChar);
            Run("wkhtmltopdf", "--quiet \"" + htmlPath + "\" \"" + pdfPath + "\"");
        }

        // Runs a program without a window and throws when it fails.
        internal static void Run(string program, string arguments)
        {
            ProcessStartInfo startInfo = new ProcessStartInfo(program, arguments);
            startInfo.UseShellExecute = false;
            startInfo.RedirectStandardError = true;
            startInfo.EnvironmentVariables["QT_QPA_PLATFORM"] = "offscreen";
            using (Process process = Process.Start(startInfo))
            {
                string errors = process.StandardError.ReadToEnd();
                process.WaitForExit();
                if (process.ExitCode != 0)
                    throw new InvalidOperationException(program + ": " + errors);
            }
        }
    }
}
