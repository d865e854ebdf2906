/*
 * Runs the PreviewControl document jobs the way the host calls them, each through its own Sample.
 * The Sample supplies the control, a folder of input files, the viewer text and the log. Results
 * are checked on disk, in the log, and in a PostgreSQL database reached over ODBC. CreateDocument
 * and PreviewReport return an empty string after a preview and an "Exception: ..." text on
 * failure, while the email and fax routes return the path of the PDF they wrote. The SQL-driver
 * tests read the control's private DocumentGuidName field, and Tables lists the tables carrying
 * that GUID to show whether they still exist.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using Xunit;

namespace DraroVik.Tests
{
    /// <summary>CreateDocument, NewDocument, PreviewReport and the control's housekeeping, called as the ERP host calls them.</summary>
    public class DocumentJobsTests
    {
        /// <summary>
        /// Replaced in the SQL report input by a Preview element and an empty Printers list, so
        /// CreateDocument shows the report instead of returning a PDF.
        /// </summary>
        private const string PreviewInsteadOfEmail = "<Email>true</Email>";

        [Fact]
        public void CreateDocument_DocumentPreview_ShowsTheSavedDocumentWithItsData()
        {
            Sample s = new Sample();
            // An empty return means the preview was shown, so the viewer text then holds a row of
            // the saved document's data.
            Assert.Equal("", s.Control.CreateDocument(s.FileIn("document-preview.xml"), ""));

            Assert.Contains("000123 | 1 | A100 | Mountain bike frame | 2 | 450.00", s.Viewer());
            // The saved report is named from the document type and key, and its file carries the
            // customer's name among its data.
            Assert.Contains("Bayside Bikes", File.ReadAllText(s.FileIn("Sales Order_000123.rpt")));
            Assert.Contains("Document - Using XML driver", s.Log);
            // The input XML is gone once the job has used it.
            Assert.False(File.Exists(s.FileIn("document-preview.xml")));
        }

        [Fact]
        public void CreateDocument_ReportPreview_ShowsDataWithCompanyProfileAndCoverSheet()
        {
            Sample s = new Sample();
            Assert.Equal("", s.Control.CreateDocument(s.FileIn("report-preview.xml"), ""));

            Assert.Contains("Outdoor Bikes Ltd", s.Viewer());
            Assert.Contains("PrintCoverSheet: True", s.Viewer());
            Assert.Contains("Alloy wheel set", s.Viewer());
            // The report is saved under a name built from its template, beside the input.
            Assert.True(File.Exists(s.FileIn("Sales_Order_tem_SalesReport.rpt")));
            Assert.Contains("Report - Using XML driver", s.Log);
        }

        [Theory]
        [InlineData("document-email.xml")]
        [InlineData("document-fax.xml")]
        public void CreateDocument_EmailOrFax_ReturnsThePdfHoldingTheData_CompanyWithoutAttributesTakesTheDefaults(string input)
        {
            Sample s = new Sample();
            // The Company element is stripped of its three attributes, so the job has to run on
            // whatever the control uses when they are absent; the result is the PDF's path, not an
            // empty string.
            string pdf = s.Control.CreateDocument(s.Input(input, "<Company LanguageCode=\"EN\" PrintCoverSheet=\"false\" UseEmailClient=\"true\">", "<Company>"), "");

            Assert.Equal(s.FileIn("Sales Order_000123.pdf"), pdf);
            Assert.Contains("Bayside Bikes", Sample.PdfText(pdf));
        }

        [Fact]
        public void CreateDocument_ReportThroughSqlDriver_LoadsTheTablesAndDropsThemAtTheEnd()
        {
            Sample s = new Sample();
            string pdf = s.Control.CreateDocument(s.FileIn("report-sql.xml"), "");

            Assert.Contains("Alloy wheel set", Sample.PdfText(pdf));
            Assert.Contains("Report - Generated with SQL driver", s.Log);
            // The GUID is read after the job, so an empty list means every table ending in that
            // GUID was dropped when the job ended.
            Assert.Empty(Tables(s.Field<string>("DocumentGuidName")));
        }

        [Fact]
        public void CreateDocument_LargeDocumentThroughSqlDriver_LoadsTheTables()
        {
            Sample s = new Sample();
            // Builds 270 detail lines with a 100,000-character description each, about 27,000,000
            // characters, far more data than the fixture's order; finding C270 in the PDF shows
            // the last line got through.
            StringBuilder xml = new StringBuilder("<SalesOrders>");
            string description = new string('x', 100000);
            for (int line = 1; line <= 270; line++)
                xml.Append("<SorDetail><SalesOrder>000123</SalesOrder><Line>" + line + "</Line><StockCode>C" + line + "</StockCode><Description>" + description + "</Description><Quantity>1</Quantity><Price>1</Price></SorDetail>");
            File.WriteAllText(s.FileIn("SalesOrder.xml"), xml + "</SalesOrders>");
            // SqlOptions is inserted after DocumentDetails, which moves this fax input onto the
            // SQL driver.
            string input = s.Input("document-fax.xml", "</DocumentDetails>", "</DocumentDetails>" + SqlOptions);

            Assert.Contains("C270", Sample.PdfText(s.Control.CreateDocument(input, "")));
            Assert.Contains("Document - Generated with SQL driver", s.Log);
            Assert.Empty(Tables(s.Field<string>("DocumentGuidName")));
        }

        [Theory]
        [InlineData("UnLoadSrsControl")]
        [InlineData("UserControlDestroyed")]
        public void PreviewThroughSqlDriver_KeepsTheGuidsTablesUntilTheControlIsUnloaded(string unload)
        {
            Sample s = new Sample();
            string input = s.Input("report-sql.xml", PreviewInsteadOfEmail, "<Preview>true</Preview><Printers />");
            Assert.Equal("", s.Control.CreateDocument(input, ""));
            string guid = s.Field<string>("DocumentGuidName");
            // While the preview is open, the master and detail tables both exist with the GUID as
            // suffix; ordering by name puts SorDetail first.
            Assert.Equal(new[] { "SorDetail_" + guid, "SorMaster_" + guid }, Tables(guid));
            // The saved report records the parent and child relation between the two tables.
            Assert.Contains("msdata:parent=\"SorMaster\" msdata:child=\"SorDetail\"", File.ReadAllText(s.FileIn("Sales_Order_SalesReport.rpt")));

            // Each unload method is called by reflection with two empty strings and must return
            // empty and drop the preview's tables.
            Assert.Equal("", typeof(PreviewControl).GetMethod(unload).Invoke(s.Control, new object[] { "", "" }));
            Assert.Empty(Tables(guid));
        }

        [Fact]
        public void CreateDocument_DatabaseRefusesTheLogin_FallsBackToTheXmlDriver()
        {
            Sample s = new Sample();
            // A wrong password makes the SQL login fail, and the log shows the job switched to the
            // XML driver and still produced the data.
            string pdf = s.Control.CreateDocument(s.Input("report-sql.xml", "<Password>srs</Password>", "<Password>wrong</Password>"), "");

            Assert.Contains("Alloy wheel set", Sample.PdfText(pdf));
            Assert.Contains("Switching to XML driver", s.Log);
            Assert.Contains("Report - Generated with XML driver", s.Log);
        }

        [Fact]
        public void CreateDocument_PasswordWithASemicolon_LoadsTheTablesThroughTheSqlDriver()
        {
            Sample s = new Sample();
            string input = s.Input("report-sql.xml", "<Password>srs</Password>", "<Password>srs;x</Password>");
            // The role's real password is changed to one holding a semicolon, so the control has
            // to get it through its connection string intact; the finally block sets it back
            // because Tables and other tests log in with srs.
            ChangePassword("srs", "srs;x");
            try
            {
                Assert.Contains("Alloy wheel set", Sample.PdfText(s.Control.CreateDocument(input, "")));
                Assert.Contains("Report - Generated with SQL driver", s.Log);
            }
            finally
            {
                ChangePassword("srs;x", "srs");
            }
        }

        [Fact]
        public void CreateDocument_InputMissingOrIncomplete_ReturnsTheException()
        {
            Sample s = new Sample();
            // A path that does not exist gives an exception text rather than a thrown exception.
            Assert.Equal("Exception: XML Input file does not exist", s.Control.CreateDocument(s.FileIn("none.xml"), ""));

            // Each case removes one required value from otherwise valid input, and the message
            // names the missing element or attribute.
            string input = s.Input("document-preview.xml", "<DocumentKey>000123</DocumentKey>", "");
            Assert.Equal("Exception: Invalid XML document.  'DocumentKey' value is missing.", s.Control.CreateDocument(input, ""));
            input = s.Input("document-fax.xml", "<Operator OperCode=\"ADMIN\">ADMIN</Operator>", "");
            Assert.Equal("Exception: Invalid XML document.  'Operator' value is missing.", s.Control.CreateDocument(input, ""));
            input = s.Input("document-email.xml", " OperCode=\"ADMIN\"", "");
            Assert.Equal("Exception: Invalid XML document.  'OperCode' value is missing.", s.Control.CreateDocument(input, ""));
        }

        [Fact]
        public void NewDocument_SavesAReportBoundToTheXmlBesideTheSchema()
        {
            Sample s = new Sample();
            // NewDocument returns the path of the report it saved.
            string report = s.Control.NewDocument(s.FileIn("new-document.xml"), "");

            Assert.Equal(s.FileIn("sales_order_new.rpt"), report);
            Assert.Contains("Local Schema File", File.ReadAllText(report));
            // The report points at a local schema file, yet neither the sample XML nor its schema
            // is left in the folder.
            Assert.False(File.Exists(s.FileIn("SalesOrder.xml")) || File.Exists(s.FileIn("SalesOrder.xsd")));
            // Previewing the saved report still shows the customer, so the data reached the
            // report.
            Assert.Equal("", s.Control.PreviewReport(report, ""));
            Assert.Contains("Bayside Bikes", s.Viewer());
        }

        [Fact]
        public void PreviewReport_MissingFile_ReturnsTheException()
        {
            Sample s = new Sample();
            // The message quotes the full path that was asked for.
            Assert.Equal("Exception: The file '" + s.FileIn("none.rpt") + "' does not exist", s.Control.PreviewReport(s.FileIn("none.rpt"), ""));
        }

        [Fact]
        public void LoadEnvAndDeleteTempFolder_CheckTheRuntimeAndRemoveTheDocumentsFolder()
        {
            Sample s = new Sample();
            // LoadEnv returns empty when the runtime checks pass, after which a job still produces
            // its PDF.
            Assert.Equal("", s.Control.LoadEnv("", ""));
            Assert.EndsWith(".pdf", s.Control.CreateDocument(s.FileIn("document-fax.xml"), ""));

            Assert.Equal("", s.Control.DeleteTempFolder("", ""));
            // DeleteTempFolder removes the whole sample folder the documents were made in.
            Assert.False(Directory.Exists(s.Folder));
        }

        [Fact]
        public void NewControls_LeaveOneAssemblyResolveHandler()
        {
            Sample s = new Sample();
            Assert.EndsWith(".pdf", s.Control.CreateDocument(s.FileIn("document-fax.xml"), ""));
            // A second control is created after the first has handled a job; counting log text
            // only from this point, a missing assembly must start the resolve handler once, so no
            // second handler was added.
            new PreviewControl();
            int logged = s.Log.Length;
            Assert.Throws<FileNotFoundException>(() => Assembly.Load("DraroVikMissing"));
            Assert.Single(Regex.Matches(s.Log.Substring(logged), "currentDomain_AssemblyResolve start"));
        }

        /// <summary>
        /// Switches a job onto the SQL driver and names the server, database, DSN and login that
        /// Tables and ChangePassword also use.
        /// </summary>
        private const string SqlOptions = "<UseSqlDriver>true</UseSqlDriver><SRSOptimization><Authentication>1</Authentication><SQLServerName>localhost</SQLServerName>"
            + "<DatabaseName>DraroVikDemo_SRS</DatabaseName><DSNName>SRSDocuments</DSNName><UserId>srs</UserId><Password>srs</Password></SRSOptimization>";

        private static void ChangePassword(string password, string newPassword)
        {
            // Braces around the value let an ODBC connection string hold a semicolon in the
            // password.
            using (OdbcConnection connection = new OdbcConnection("Driver={PostgreSQL Unicode};Server=localhost;Database=DraroVikDemo_SRS;Uid=srs;Pwd={" + password + "}"))
            {
                connection.Open();
                // ALTER ROLE changes the password on the server, so it holds for every later
                // connection until set back.
                new OdbcCommand("ALTER ROLE srs PASSWORD '" + newPassword + "'", connection).ExecuteNonQuery();
            }
        }

        private static List<string> Tables(string guid)
        {
            List<string> tables = new List<string>();
            using (OdbcConnection connection = new OdbcConnection("Driver={PostgreSQL Unicode};Server=localhost;Database=DraroVikDemo_SRS;Uid=srs;Pwd=srs"))
            {
                connection.Open();
                // The pattern matches every table whose name ends in the GUID, whatever its
                // prefix, and ordering by name makes the list comparable.
                OdbcCommand command = new OdbcCommand("SELECT table_name FROM information_schema.tables WHERE table_name LIKE '%" + guid + "' ORDER BY 1", connection);
                using (OdbcDataReader reader = command.ExecuteReader())
                    while (reader.Read())
                        tables.Add(reader.GetString(0));
            }
            return tables;
        }
    }
}
