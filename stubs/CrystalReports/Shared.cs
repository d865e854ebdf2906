// Stand-in for the SAP Crystal Reports runtime (CrystalDecisions.Shared): the enumerations that the control and
// SYSPROMA_SRS use, written from their callers.
namespace CrystalDecisions.Shared
{
    public enum ExportFormatType { NoFormat = 0, CrystalReport = 1, RichText = 2, Excel = 4, PortableDocFormat = 5, HTML32 = 6 }

    public enum OpenReportMethod { OpenReportByDefault = 0 }

    public enum PaperSize { DefaultPaperSize = 0, PaperLetter = 1, PaperA4 = 9 }
}
