// Our own implementation of the maker's SYSPROMA_SRS2013 library (namespace SYSPROMA_SRS):
// binds a document or report to its tables (<table>_<guid>) read back through the ODBC DSN (the SQL driver).
using System;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.Xml;
using CrystalDecisions.CrystalReports.Engine;

namespace SYSPROMA_SRS
{
    /// <summary>
    /// Holds a report and the settings needed to find a document's tables. Each Setup method calls
    /// ReadTables and hands the DataSet on: straight to the report, or through SRS_XML_DSSetup with
    /// the cover-sheet and paper-size settings. Set xnTableLinks before calling either method if
    /// the tables need relations.
    /// </summary>
    public class SRS_Setup_ODBC_DataSource
    {
        #region Private properties

        /// <summary>
        /// ReadTables parses this string for its Database key and for Uid and Pwd, the form
        /// BuildConnectionString produces.
        /// </summary>
        private string ConnectionString = String.Empty;
        private ReportDocument Report = null;
        private string DocumentGuid = String.Empty;
        private string DSNName = String.Empty;
        private bool PrintCoverSheet = false;
        private int PaperSize = 2;

        #endregion

        #region Public properties

        /// <summary>The joins: &lt;TableJoins&gt;&lt;Join ParentTable="" ParentColumn="" ChildTable="" ChildColumn="" /&gt;&lt;/TableJoins&gt;</summary>
        public XmlNode xnTableLinks = null;

        #endregion

        #region Constructors

        public SRS_Setup_ODBC_DataSource(string connectionString, ref ReportDocument report, string xmlFile, string documentGuid, string dsnName,
                                         string connectionMethod, string sqlConnectionString)
        {
            this.ConnectionString = connectionString;
            this.Report = report;
            this.DocumentGuid = documentGuid;
            this.DSNName = dsnName;
        }

        /// <summary>
        /// This constructor chains to the first one and then stores the two settings that only
        /// SetupReportODBCDataSource passes on.
        /// </summary>
        public SRS_Setup_ODBC_DataSource(string connectionString, ref ReportDocument report, string xmlFile, string documentGuid, string dsnName,
                                         string connectionMethod, string sqlConnectionString, sysproreportingservices.sysproreportingservices oSPR,
                                         bool printCoverSheet, object reserved, int paperSize)
            : this(connectionString, ref report, xmlFile, documentGuid, dsnName, connectionMethod, sqlConnectionString)
        {
            this.PrintCoverSheet = printCoverSheet;
            this.PaperSize = paperSize;
        }

        #endregion

        #region Public methods

        public void SetupDocumentODBCDataSource()
        {
            try
            {
                // The DataSet goes to the report as it is, with no cover sheet or paper size.
                this.Report.SetDataSource(this.ReadTables());
            }
            catch
            {
                throw;
            }
        }

        public void SetupReportODBCDataSource()
        {
            try
            {
                SRS_XML_DSSetup.SetReportDataSource(this.Report, this.ReadTables(), this.PrintCoverSheet, this.PaperSize);
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region Private methods

        /// <summary>Reads the document's tables through the DSN, each named by its schema name, and adds the joins.</summary>
        private DataSet ReadTables()
        {
            try
            {
                // The true argument makes the builder parse ODBC syntax, such as braced values.
                // Key lookup ignores case, and reading a key that is absent, such as "Database",
                // throws.
                DbConnectionStringBuilder builder = new DbConnectionStringBuilder(true);
                builder.ConnectionString = this.ConnectionString;

                // The DSN takes the place of the Driver, Server and Port settings; only the
                // database and the login are carried over. BoolsAsChar=0 asks the PostgreSQL
                // driver to return booleans as bits rather than as characters.
                string dsnConnStr = String.Format("DSN={0};Database={1};BoolsAsChar=0", this.DSNName, builder["Database"]);
                if (builder.ContainsKey("Uid"))
                {
                    // For example, "…;Database=srs;Uid=u;Pwd=p" becomes
                    // "DSN=X;Database=srs;BoolsAsChar=0;Uid=u;Pwd=p". A Uid without a Pwd gives an
                    // empty Pwd.
                    dsnConnStr += String.Format(";Uid={0};Pwd={1}", builder["Uid"], builder.ContainsKey("Pwd") ? builder["Pwd"] : String.Empty);
                }

                DataSet ds = new DataSet();
                using (OdbcConnection conn = new OdbcConnection(dsnConnStr))
                {
                    conn.Open();

                    foreach (string table in SRS_DB_Manager.GetReportTables(conn, this.DocumentGuid))
                    {
                        // Removes the "_" plus GUID suffix. For "SorDetail_ab12" with GUID "ab12",
                        // the length is 14 − 4 − 1 = 9, which gives "SorDetail".
                        string schemaName = table.Substring(0, table.Length - this.DocumentGuid.Length - 1);
                        // Fill creates a DataTable under the stripped name, with the columns of
                        // the SELECT. The report and the joins refer to tables by these names.
                        new OdbcDataAdapter("SELECT * FROM " + SRS_DB_Manager.QuoteName(table), conn).Fill(ds, schemaName);
                    }
                }

                // An empty result is an error, so the report never receives a DataSet with no
                // tables.
                if (ds.Tables.Count == 0)
                {
                    throw new Exception("No SQL tables found for document " + this.DocumentGuid);
                }

                if (this.xnTableLinks != null)
                {
                    // The Join attributes must use the stripped table names. A table or column
                    // name that matches nothing ends in an exception, which is rethrown to the
                    // caller.
                    foreach (XmlElement join in this.xnTableLinks.SelectNodes("Join"))
                    {
                        DataColumn parent = ds.Tables[join.GetAttribute("ParentTable")].Columns[join.GetAttribute("ParentColumn")];
                        DataColumn child = ds.Tables[join.GetAttribute("ChildTable")].Columns[join.GetAttribute("ChildColumn")];
                        // With createConstraints false, no unique or foreign-key constraints are
                        // added, so orphan child rows and repeated parent keys still load. The
                        // empty name lets the DataSet name the relation itself.
                        ds.Relations.Add(String.Empty, parent, child, false);
                    }
                }

                return ds;
            }
            catch
            {
                throw;
            }
        }

        #endregion
    }
}
