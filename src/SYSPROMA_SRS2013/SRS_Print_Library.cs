// Our own implementation of the maker's SYSPROMA_SRS2013 library (namespace SYSPROMA_SRS):
// prints a report by the PDF route: exported to a PDF file and handed to the CUPS queue with lp.
using System;
using System.Diagnostics;
using System.Drawing.Printing;
using System.IO;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.ReportAppServer.ClientDoc;
using CrystalDecisions.Shared;

namespace SYSPROMA_SRS
{
    /// <summary>
    /// Exports the report to a uniquely named PDF in the temp folder and submits that file to lp.
    /// Printer name, copy count and collate flag come from printerSettings. A non-zero lp exit code
    /// becomes an exception carrying lp's error text.
    /// </summary>
    public class SRS_Print_Library
    {
        #region Public methods

        public void PrintToPDFprinter(PrinterSettings printerSettings, ReportDocument report, ISCDReportClientDocument reportClientDocument)
        {
            // A new GUID on each call gives each print job its own file name.
            string pdfFile = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString() + ".pdf");

            try
            {
                report.ExportToDisk(ExportFormatType.PortableDocFormat, pdfFile);

                // The printer name and file path are quoted so that spaces stay inside one
                // argument; for example, printer Office with 2 copies and collate on gives -d
                // "Office" -n 2 -o collate=true "<temp>/<guid>.pdf".
                ProcessStartInfo psi = new ProcessStartInfo("lp", String.Format("-d \"{0}\" -n {1} -o collate={2} \"{3}\"", printerSettings.PrinterName,
                                                                                printerSettings.Copies, printerSettings.Collate ? "true" : "false", pdfFile));
                psi.UseShellExecute = false;
                psi.CreateNoWindow = true;
                psi.RedirectStandardOutput = true;
                psi.RedirectStandardError = true;

                using (Process lp = Process.Start(psi))
                {
                    // Both redirected streams are read to the end before WaitForExit, and the
                    // error text is kept for the exception message.
                    string error = lp.StandardError.ReadToEnd();
                    lp.StandardOutput.ReadToEnd();
                    lp.WaitForExit();
                    if (lp.ExitCode != 0)
                    {
                        throw new Exception(String.Format("lp failed ({0}): {1}", lp.ExitCode, error.Trim()));
                    }
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // This runs after success or failure, so the temporary PDF is removed either way;
                // File.Exists covers an export that failed before the file was written.
                if (File.Exists(pdfFile)) { File.Delete(pdfFile); }
            }
        }

        #endregion
    }
}
