// Our own implementation of the maker's SYSPROMA_SRS2013 library (namespace SYSPROMA_SRS):
// binds a document or report to its XML data (the XML driver).
using System;
using System.Data;
using System.Xml;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;

namespace SYSPROMA_SRS
{
    /// <summary>
    /// Holds one XML file, its schema and the report. Both public methods read the file anew on
    /// each call and hand the resulting data set to the report.
    /// </summary>
    public class SRS_XML_DSSetup
    {
        #region Private properties

        private string XmlFile = String.Empty;
        private string SchemaFile = String.Empty;
        private ReportDocument Report = null;

        #endregion

        #region Public properties

        public bool isDocument = false;

        #endregion

        #region Constructors

        public SRS_XML_DSSetup(string xmlFile, string schemaFile, ref ReportDocument report)
        {
            this.XmlFile = xmlFile;
            this.SchemaFile = schemaFile;
            this.Report = report;
        }

        #endregion

        #region Public methods

        /// <summary>
        /// Binds the data alone; the company profile, the cover sheet parameter and the paper size
        /// stay as the report already had them.
        /// </summary>
        public void SetupLegacyReportingXmlAndWebService()
        {
            try
            {
                this.Report.SetDataSource(SRS_XML_DSSetup.ReadXmlData(this.XmlFile, this.SchemaFile));
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Unlike SetupLegacyReportingXmlAndWebService, this also merges the company profile, sets
        /// PrintCoverSheet and chooses the paper size.
        /// </summary>
        public void UseLegacyReporting(sysproreportingservices.sysproreportingservices oSPR, bool printCoverSheet, object reserved, int paperSize)
        {
            try
            {
                SRS_XML_DSSetup.SetReportDataSource(this.Report, SRS_XML_DSSetup.ReadXmlData(this.XmlFile, this.SchemaFile), printCoverSheet, paperSize);
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region Internal methods

        /// <summary>Reads the XML file with its schema into a data set.</summary>
        internal static DataSet ReadXmlData(string xmlFile, string schemaFile)
        {
            try
            {
                DataSet ds = new DataSet();
                // The schema is read first so that ReadXml fills typed tables and columns instead
                // of inferring them from the XML.
                ds.ReadXmlSchema(schemaFile);
                ds.ReadXml(xmlFile);
                return ds;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>Report data source: the data plus the company profile, the cover sheet parameter and the paper size
        /// (SYSPRO's ReportPageSize: 1 = Letter, 2 = A4).</summary>
        internal static void SetReportDataSource(ReportDocument report, DataSet ds, bool printCoverSheet, int paperSize)
        {
            try
            {
                XmlDocument profile = SRS_COMPRF.CompanyProfile;
                // The profile is optional; with none set through SRS_COMPRF.InitializeObject, or
                // with an empty document, only the report data is bound.
                if (profile != null && profile.DocumentElement != null)
                {
                    DataSet dsProfile = new DataSet();
                    // The profile's schema is inferred from its XML, and Merge adds its tables to
                    // ds; a profile table whose name matches one in ds has its rows merged into
                    // that table.
                    dsProfile.ReadXml(new XmlNodeReader(profile), XmlReadMode.InferSchema);
                    ds.Merge(dsProfile);
                }

                report.SetDataSource(ds);
                report.SetParameterValue("PrintCoverSheet", printCoverSheet);

                // For example, paperSize 2 gives A4, while 0 or any value other than 1 and 2
                // leaves the default paper size.
                report.PrintOptions.PaperSize = (paperSize == 1) ? PaperSize.PaperLetter
                                              : (paperSize == 2) ? PaperSize.PaperA4 : PaperSize.DefaultPaperSize;
            }
            catch
            {
                throw;
            }
        }

        #endregion
    }
}
