/*
 * Hosts a Crystal Reports viewer, a web browser and a two-tab container, and exposes string-in,
 * string-out entry points that build, preview, print, email, fax and archive-view report
 * documents. Each entry point returns an empty string or a file path on success, or "Exception: "
 * plus the message on failure, and most save the working directory first and restore it in a
 * finally block. CreateDocument, NewDocument and PreviewFromArchive read an XML request file
 * through ParseXml, which fills instance fields and static settings on Helper, PdfEncrypt and
 * CloudEmail, and then deletes that file. A working ReportDocument is copied from a template,
 * bound to XML or SQL data, used for printing and export, and closed at the end of each call. A
 * separate preview ReportDocument stays attached to the viewer, so the later print and email calls
 * act on whatever the viewer shows or on the archived PDF.
 */
using System;
using System.IO;
using System.Xml;
using System.Text;
using System.Drawing.Printing;
using System.Windows.Forms;
using System.Diagnostics;
using System.Reflection;
using System.Collections.Generic;

using CrystalDecisions.Shared;
using CrystalDecisions.Windows.Forms;
using CrystalDecisions.CrystalReports;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.ReportAppServer.Controllers;
using CrystalDecisions.ReportAppServer.DataDefModel;
using CrystalDecisions.ReportAppServer.ClientDoc;

using SYSPROMA_SRS;
  
namespace DraroVik
{
    public partial class PreviewControl : UserControl
    {
        #region Destructors

        /// <summary>
        /// Builds the designer controls, then subscribes Helper.currentDomain_AssemblyResolve to
        /// assembly resolution on Helper.currentDomain so the report libraries can be located when
        /// the runtime asks for them.
        /// </summary>
        public PreviewControl()
        {
            this.InitializeComponent();

            //AssemblyResolve
            Helper.WriteLogMessage("Creating AssemblyResolve callback");
            // Removing the handler before adding it keeps a single subscription on that domain
            // when several instances are constructed, because removing a handler that is not
            // attached does nothing; without it every new control would add one more call to each
            // resolve event.
            Helper.currentDomain.AssemblyResolve -= new ResolveEventHandler(Helper.currentDomain_AssemblyResolve);
            Helper.currentDomain.AssemblyResolve += new ResolveEventHandler(Helper.currentDomain_AssemblyResolve);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Printer targets parsed from the request's Printers node; ParseXml replaces the list on
        /// each parse, and PrintDocument() prints the working document to every entry in it.
        /// </summary>
        private List<sPrinter> Printers; 
        /// <summary>
        /// Snapshot of Printers taken by ShowReportInPreview, so that print() on the displayed
        /// preview keeps the targets of the request that produced it even after a later parse
        /// replaces Printers; it stays null until a preview has been shown.
        /// </summary>
        private List<sPrinter> PreviewPrinters;

        /// <summary>
        /// Working document that CreateDocumentFile loads from the template copy and binds to data;
        /// printing, PDF export and saving act on it, and CloseReportDocument disposes it at the
        /// end of every CreateDocument and NewDocument call.
        /// </summary>
        private ReportDocument _ReportDocument;
        /// <summary>
        /// Document attached to the viewer; it outlives the call that loaded it so the user can
        /// page, print and email it, and it is only disposed when another preview loads or the
        /// control is unloaded.
        /// </summary>
        private ReportDocument _PreviewReportDocument;

        /// <summary>
        /// Actions requested in ProcessOptions; they are assigned only on the CreateDocument branch
        /// of ParseXml, so other call types leave them at the values of the last CreateDocument
        /// request.
        /// </summary>
        private bool ProcessPrint = false;
        private bool ProcessPreview = false;
        private bool ProcessEmail = false;
        private bool ProcessFax = false;
        private bool EmailUsingCrystal = false;
        private bool EmailUsingOther = false;
        private bool PreviewOnly = false;
        
        /// <summary>
        /// Cache for CheckRuntime: once RunTimeCheckDone is set the checks are not repeated, and
        /// RunTimeValid alone decides whether later calls continue or throw.
        /// </summary>
        private bool RunTimeCheckDone = false;
        private bool RunTimeValid = false;
        private bool CR2013Valid = false;
        private bool JavaValid = false;
        /// <summary>
        /// 1 selects an archived RPT only, 2 a PDF only and 3 both; PreviewFromArchive throws for
        /// any other value, including the 0 left by a value that does not parse.
        /// </summary>
        private int ArchiveType = 0;
        /// <summary>
        /// Permissions read from an archive request: AllowPrint and AllowExport drive the viewer's
        /// toolbar buttons, and AllowPreviewPDF decides whether the PDF is built, checked and
        /// shown.
        /// </summary>
        private bool AllowPrint = false;
        private bool AllowEmail = false;
        private bool AllowExport = false;
        private bool AllowPreviewPDF = false;
        private bool AllowChangeAttachType = false;

        /// <summary>
        /// Folder and base name of the archived document; the RPT and PDF paths are built from them
        /// by appending ".rpt" and ".pdf".
        /// </summary>
        private string ArchiveFolder = String.Empty;
        private string ArchiveFile = String.Empty;
        private string ArchiveRPTFileName = String.Empty;
        private string ArchivePDFFileName = String.Empty;

        /// <summary>
        /// Working directory captured by StoreCurrentLocation and reinstated by
        /// RestoreCurrentLocation; while it is empty the restore does nothing.
        /// </summary>
        private string CurrentPath = String.Empty;
        private string DocumentType = String.Empty;
        private string DocumentName = String.Empty;
        private string DocumentKey = String.Empty;
        /// <summary>
        /// Folder from the request's Folder element on non-archive requests; schema, data and
        /// template names are resolved against it, and DeleteTempFolder removes it recursively.
        /// </summary>
        private string TempFolder = String.Empty;
        private string ReportFile = String.Empty;
        private string TemplateFile = String.Empty;
        private string SchemaFile = String.Empty;
        private string SqlUser = String.Empty;
        private string SqlPassword = String.Empty;
        private string XmlFile = String.Empty;
        /// <summary>
        /// Full path of the per-document RPT copy, set by CreateDocumentFile or NewDocument; the
        /// PDF export derives its name from it and the preview loads it after the data is bound.
        /// </summary>
        private string ClientTemplate = String.Empty;
        private string DefaultPrinterName = String.Empty;
        private string EmailAddress = String.Empty;
        private string EmailSubject = String.Empty;
        private string OtherApplication = String.Empty;
        private string FaxContact = String.Empty;
        private string FaxNumber = String.Empty;

        /// <summary>
        /// Printer choice used by the dialog path in CreateDocument and by print() when no preview
        /// printers were captured; a dialog result below one copy is forced back to one.
        /// </summary>
        private short DefaultCopies = 1;
        private bool DefaultCollate = true;

        private string DefaultEmailAddress = String.Empty;
        private string SubjectString = String.Empty;
        /// <summary>
        /// Custom print file name from CustomPrintFile; when non-empty it replaces the type-and-key
        /// name of the RPT copy and is handed to the email routines.
        /// </summary>
        private string PrintFileString = String.Empty;

        /// <summary>
        /// SQL driver options, read only when the request sets UseSqlDriver; the server, SRS
        /// database name, user, password and security flag are also what DeleteSQlTables uses to
        /// drop the per-document tables.
        /// </summary>
        private bool UseSQLDriver = false;
        private bool ReportSavedForSql = false;
        private int SQLConnectionMethod = 0;
        private int SQLAuthenticationMethod = 0;

        private string SQLServerName = String.Empty;
        private string DatabaseName = String.Empty;
        private string SRSDatabaseName = String.Empty;
        private string ConnectionString = String.Empty;
        private string SQLDSNName = String.Empty;
        private string SQLUserName = String.Empty;
        private string SQLPassword = String.Empty;

        /// <summary>
        /// Page size code passed to the report data source setup; each parse resets it to 2, and
        /// only report printing reads it from ReportPageSize.
        /// </summary>
        private int ReportPaperSize = 2;

        /// <summary>
        /// XML text containing a TableJoins element; when present it is parsed and attached to the
        /// ODBC setup on the SQL routes.
        /// </summary>
        private string TableJoins = String.Empty;

        /// <summary>
        /// Size of the data XML file in whole kilobytes, compared with 25600 (25 MB) to decide
        /// whether a document uses the SQL route.
        /// </summary>
        private double XmlFileSize = 0;
        private bool SQLWindowIntergratedSecurity = false;
        private bool SqlTablesCreated = false;

        /// <summary>
        /// Document parsed from the ReportCOMPRF element on report requests and passed to
        /// SRS_COMPRF.InitializeObject on the XML route; it is left empty when that element is
        /// blank.
        /// </summary>
        private XmlDocument XmlCOMPRF;

        /// <summary>
        /// One stopwatch shared by every timing log; each Stop, log, Reset, Start sequence reports
        /// only the time since the previous log line.
        /// </summary>
        private System.Diagnostics.Stopwatch watch = new System.Diagnostics.Stopwatch();

        /// <summary>
        /// File that determines if PDF printing is bypassed
        /// </summary>
        private const string bypassPDFPrinterconst = "SYSPROMA_NoPdfDocumentPrinting.txt";

        /// <summary>
        /// Name that keys the per-document SQL tables; CreateDocument makes a new one each call,
        /// and DeleteSQlTables does nothing while it is empty.
        /// </summary>
        private string DocumentGuidName = String.Empty;

        #endregion

        #region Methods

        /// <summary>
        /// Generates a document from the XML request file named by XmlInput and then runs the
        /// requested print, email, fax and preview steps; Parameters is optional XML with User and
        /// Password elements. It returns an empty string, the PDF path from a built-in email or a
        /// fax export, or "Exception: " plus the message, and its finally block always restores the
        /// directory, disposes the working document and, unless a preview is showing, drops the SQL
        /// tables.
        /// </summary>
        public string CreateDocument(string XmlInput, string Parameters)
        {
            string ReturnVal = String.Empty;

            try
            {
                // Toolbar defaults are set before parsing so an earlier call's choices do not
                // carry over; the parsed request adjusts them just below.
                this.crvPreview.ShowLogo = false;
                this.crvPreview.ShowPrintButton = false;
                this.crvPreview.ShowExportButton = true;

                // Saved before any work so the finally block can return here; printing looks for
                // its bypass file relative to the current directory.
                this.StoreCurrentLocation();

                this.CheckRuntime();

                // ParseXml branches on Helper.callType, so it must be set first; only the
                // CreateDocument branch reads processing, printer, email, encryption and SQL
                // options.
                Helper.callType = Helper.CallType.CreateDocument;
                ParseXml(XmlInput);

                // The print button appears only for report printing, and a PreviewOnly request
                // removes the export button.
                if (Helper.PrintReport) { this.crvPreview.ShowPrintButton = true; }
                if (this.PreviewOnly)   { this.crvPreview.ShowExportButton = false; }

                Helper.WriteLogMessage("DraroVik.PreviewControl.CreateDocument");
                this.ParseParameters(Parameters);

                // PreviewFromArchive may have removed the viewer or parented it on a tab page;
                // adding it here re-parents it directly on this control, and the archive tabs and
                // browser are hidden.
                if (!this.Controls.Contains(this.crvPreview)) { this.Controls.Add(this.crvPreview); }
                this.crvPreview.Visible = true;
                this.tabPreview.Visible = this.webPreview.Visible = false;

                // Clears archive settings left by an earlier PreviewFromArchive call, so email()
                // treats this as a non-archived document.
                this.InitializeArchiveFields();

                // Must run before the new name is assigned: the drop is keyed on DocumentGuidName,
                // so it removes the previous call's tables using the SQL settings parsed just
                // above.
                this.DeleteSQlTables(); //in case previous guid did not process...

                // New key for this call's SQL tables; with a preview these tables stay until the
                // next drop.
                this.DocumentGuidName = Guid.NewGuid().ToString();

                // Clears the viewer and snapshots the printer list before the working document is
                // rebuilt; the data-bound copy is loaded into the viewer at the end.
                if (this.ProcessPreview)
                    this.ShowReportInPreview(String.Empty);

                // Copies the template, loads it and binds data; when previewing it also saves the
                // bound report over ClientTemplate for the final preview step.
                this.CreateDocumentFile();

                if (this.ProcessPrint)
                {
                    if (Helper.PrintReport)
                    {
                        Helper.WriteLogMessage("Printing Report");

                        // With AskForPrinter the dialog choice replaces the request's printer list
                        // for this print only, and cancelling skips printing altogether.
                        if (Helper.AskForPrinter)
                        {
                            Helper.WriteLogMessage("Prompting for printer");
                            PrintDialog dlg = new PrintDialog();
                            dlg.UseEXDialog = true;
                            if (dlg.ShowDialog() != DialogResult.Cancel)
                            {
                                this.DefaultPrinterName = dlg.PrinterSettings.PrinterName;

                                // A copy count of zero or less from the dialog becomes one.
                                this.DefaultCopies = dlg.PrinterSettings.Copies;
                                if (this.DefaultCopies <= 0) { this.DefaultCopies = 1; }
                                
                                this.DefaultCollate = dlg.PrinterSettings.Collate;                                

                                this.PrintDocument(this.DefaultPrinterName, this.DefaultCopies, this.DefaultCollate);
                            }
                        }
                        else
                        {
                            // Without the prompt, the working document goes to every printer
                            // listed in the request.
                            this.PrintDocument();
                        }
                    }
                    else
                    {
                        Helper.WriteLogMessage("Printing Document");
                        this.PrintDocument();
                    }
                }

                // Email and fax both assign ReturnVal, so when both are requested the fax export's
                // path is returned; because ExportDocumentToPdf encrypts whenever ProcessEmail is
                // set, that fax PDF is encrypted as well.
                if (this.ProcessEmail)
                    ReturnVal = this.EmailDocument();

                if (this.ProcessFax)
                {
                    Helper.WriteLogMessage("Faxing document");
                    // The fax step only exports the PDF and returns its path to the caller.
                    ReturnVal = this.ExportDocumentToPdf();
                }

                // Loads the RPT that CreateDocumentFile saved with its data into the separate
                // preview document, which survives the CloseReportDocument call in finally.
                if (this.ProcessPreview)
                {
                    Helper.WriteLogMessage("Previewing document");
                    ShowReportInPreview(this.ClientTemplate);
                }

                Helper.WriteLogMessage("Leaving CreateDocument");
                Helper.WriteLogMessage("ReturnVal = " + ReturnVal);
                return ReturnVal;
            }
            catch (Exception ex)
            {
                // Errors are logged and returned as text, so the host always receives a string
                // rather than an exception.
                Helper.WriteLogMessage("Exception:".PadRight(Helper.paddCnt, ' ') + ex.Message);
                return "Exception: " + ex.Message;
            }
            finally
            {
                this.RestoreCurrentLocation();

                // The working document is disposed on every path; the viewer holds its own
                // document.
                this.CloseReportDocument();

                // With a preview showing, the tables stay until the next CreateDocument,
                // UnLoadSrsControl or UserControlDestroyed call drops them.
                if (!this.ProcessPreview)
                    this.DeleteSQlTables();
                
                GC.Collect();
            }
        }

        /// <summary>
        /// Creates an empty RPT whose only table, "Documents", reads the request's XML data and
        /// schema files, saves it next to the schema file and returns its full path. The data and
        /// schema files are deleted after a successful save; Parameters is not read, and failures
        /// return "Exception: " plus the message.
        /// </summary>
        public string NewDocument(string XmlInput, string Parameters)
        {
            string ReturnVal = String.Empty;

            // Missing.Value fills the optional second argument of DatabaseController.AddTable.
            System.Reflection.Missing optional = System.Reflection.Missing.Value;

            try
            {
                this.StoreCurrentLocation();

                this.CheckRuntime();
                
                Helper.callType = Helper.CallType.NewDocument;
                ParseXml(XmlInput);

                Helper.WriteLogMessage("DraroVik.PreviewControl.NewDocument");
              
                this.InitializeArchiveFields();

                this.DocumentKey = "new";
                // e.g. DocumentType "Sales Order/Invoice" becomes "Sales Order_Invoice_new.rpt",
                // then "Sales_Order_Invoice_new.rpt" and finally "sales_order_invoice_new.rpt",
                // placed in the schema file's folder.
                string WorkFile = DocumentType.Replace('/', '_') + "_new.rpt";

                WorkFile = WorkFile.Replace(' ', '_');
                WorkFile = WorkFile.ToLower();
                this.ClientTemplate = Path.Combine(Path.GetDirectoryName(this.SchemaFile), WorkFile);

                Helper.WriteLogMessage("New Document file name: " + WorkFile);
                Helper.WriteLogMessage("Full file name: " + this.ClientTemplate);

                // A fresh ReportDocument supplies the ReportClientDocument that New() turns into a
                // blank report.
                this.CreateReportDocument();
                
                ISCDReportClientDocument ReportClientDocument = this._ReportDocument.ReportClientDocument;
                ReportClientDocument.New();
                ReportClientDocument.AutoClose = true;
                
                Helper.WriteLogMessage("Created new document");

                // Inner bag: logon properties pointing the XML driver at the local data file and
                // schema file.
                PropertyBag fieldsPropertyBag = new PropertyBagClass();
                fieldsPropertyBag.Add("Local XML File", this.XmlFile);
                fieldsPropertyBag.Add("Local Schema File", this.SchemaFile);
                
                Helper.WriteLogMessage("Added the logon information");

                // Outer bag: Crystal connection attributes for the XML and Web Services driver in
                // crdb_xml.dll, with the logon bag nested under QE_LogonProperties; the server
                // description joins the two file names, e.g. "data.xml data.xsd".
                PropertyBag propertyBag = new PropertyBagClass();
                
                propertyBag.Add("Database DLL", "crdb_xml.dll");
                propertyBag.Add("QE_DatabaseName", string.Empty);
                propertyBag.Add("QE_DatabaseType", "XML and Web Services");
                propertyBag.Add("QE_LogonProperties", fieldsPropertyBag);
                propertyBag.Add("QE_ServerDescription", Path.GetFileName(this.XmlFile) + " " + Path.GetFileName(this.SchemaFile));
                propertyBag.Add("QE_SQLDB", false);
                propertyBag.Add("SSO Enabled", false);

                Helper.WriteLogMessage("Added the logon attributes");

                ConnectionInfoClass connectionInfo = new ConnectionInfoClass();

                connectionInfo.Attributes = propertyBag;
                connectionInfo.Kind = CrConnectionInfoKindEnum.crConnectionInfoKindCRQE;

                // Name, qualified name and alias are all "Documents", and the table carries the
                // connection above, so the saved report reads its rows from the XML file.
                CrystalDecisions.ReportAppServer.DataDefModel.Table table = new CrystalDecisions.ReportAppServer.DataDefModel.TableClass();

                table.Name = "Documents";
                table.QualifiedName = "Documents";
                table.Alias = "Documents";
                table.ConnectionInfo = connectionInfo;
                
                ReportClientDocument.DatabaseController.AddTable(table, optional);

                Helper.WriteLogMessage("Added the data source table");

                // Saved before the client document is closed and before the data files are
                // removed.
                this._ReportDocument.SaveAs(this.ClientTemplate);

                ReportClientDocument.Close();

                Helper.WriteLogMessage("Saved and closed the new report");

                // The data files are deleted only after a successful save; if any earlier step
                // throws they are left in place.
                File.Delete(this.SchemaFile);
                File.Delete(this.XmlFile);
                
                Helper.WriteLogMessage("Removed the schema and xml files");

                ReturnVal = this.ClientTemplate;
                Helper.WriteLogMessage("Returning new document name: " + this.ClientTemplate);
                return ReturnVal;
            }
            catch (Exception ex)
            {
                Helper.WriteLogMessage("Exception:".PadRight(Helper.paddCnt, ' ') + ex.Message);
                return "Exception: " + ex.Message;
            }
            finally
            {
                this.RestoreCurrentLocation();

                this.CloseReportDocument();
                
                GC.Collect();
            }
        }

        /// <summary>
        /// Loads an existing RPT file into the viewer with the group tree button shown; unlike
        /// CreateDocument it reads no request XML and ignores Parameters. A missing file or failed
        /// runtime check returns "Exception: " plus the message.
        /// </summary>
        public string PreviewReport(string ReportPath, string Parameters)
        {
            string ReturnVal = String.Empty;

            try
            {
                // Same viewer reset as CreateDocument, undoing any archive layout.
                if (!this.Controls.Contains(this.crvPreview)) { this.Controls.Add(this.crvPreview); }
                this.crvPreview.Visible = true;
                this.tabPreview.Visible = this.webPreview.Visible = false;

                this.crvPreview.ShowLogo = false;

                this.CheckRuntime();

                // Archive fields are cleared so a later email() call treats this report as
                // non-archived.
                this.InitializeArchiveFields();

                // Stored after the runtime check, so if that check throws the finally block
                // restores the directory saved by an earlier call instead.
                this.StoreCurrentLocation();

                if (!File.Exists(ReportPath))
                {
                    throw new Exception(String.Format("The file '{0}' does not exist", ReportPath));
                }

                // This is the only entry point that turns the group tree button on, and none turns
                // it back off.
                this.crvPreview.ShowGroupTreeButton = true;

                Helper.WriteLogMessage("Previewing report");
                ShowReportInPreview(ReportPath);

                return ReturnVal;
            }
            catch (Exception ex)
            {
                return "Exception: " + ex.Message;
            }
            finally
            {
                this.RestoreCurrentLocation();
            }
        }

        /// <summary>
        /// Prints the document currently in the viewer. When the last preview captured printer
        /// targets each one is used; otherwise the default printer, asking once with a dialog when
        /// none is known. The parameters are not read, and cancelling the dialog returns an empty
        /// string without printing.
        /// </summary>
        public string print(string Param1, string Param2)
        {
            string ReturnVal = String.Empty;

            try
            {
                Helper.WriteLogMessage("DraroVik.PreviewControl.print");
                this.StoreCurrentLocation();

                // The viewer's source is only ever set by ShowReportInPreview, to a ReportDocument
                // or null.
                ReportDocument printDocument = (ReportDocument)this.crvPreview.ReportSource;

                int PreviewPrinterCount = 0;
                // PreviewPrinters is null until a preview has been shown, so a missing list counts
                // as zero targets.
                if (this.PreviewPrinters != null) { PreviewPrinterCount = this.PreviewPrinters.Count; }
                if (PreviewPrinterCount > 0)
                {
                    this.PrintDocument(printDocument, this.PreviewPrinters);
                }
                else
                {
                    if (String.IsNullOrEmpty(this.DefaultPrinterName))
                    {
                        Helper.WriteLogMessage("Prompting for printer");
                        PrintDialog dlg = new PrintDialog();
                        dlg.UseEXDialog = true;
                        // The chosen printer is kept in DefaultPrinterName, so later print() calls
                        // reuse it without asking again.
                        if (dlg.ShowDialog() == DialogResult.Cancel) { return ReturnVal; }

                        this.DefaultPrinterName = dlg.PrinterSettings.PrinterName;

                        this.DefaultCopies = dlg.PrinterSettings.Copies;
                        if (this.DefaultCopies <= 0) { this.DefaultCopies = 1; }
                        
                        this.DefaultCollate = dlg.PrinterSettings.Collate;
                        
                    }

                    Helper.WriteLogMessage("Printing to printer: " + this.DefaultPrinterName);

                    // The default settings are wrapped in a one-entry list so the same printing
                    // routine serves both cases.
                    List<sPrinter> UseDefaultPrinters = new List<sPrinter>();
                    UseDefaultPrinters.Add(new sPrinter(this.DefaultPrinterName, this.DefaultCopies, this.DefaultCollate));

                    this.PrintDocument(printDocument, UseDefaultPrinters);
                }

                return ReturnVal;
            }
            catch (Exception ex)
            {
                Helper.WriteLogMessage("Exception:".PadRight(Helper.paddCnt, ' ') + ex.Message);
                return "Exception: " + ex.Message;
            }
            finally
            {
                this.RestoreCurrentLocation();
                GC.Collect();
            }
        }

        /// <summary>
        /// Sends the previewed document or its archived PDF. Helper.CoUsesEmailClient chooses
        /// between Helper.SendEmail and a formEmail window; an empty ArchiveFile means the document
        /// came from CreateDocument or PreviewReport, and ArchiveType 1 means only an RPT exists,
        /// so the report object is sent. The windows are shown modeless over the parent form, and
        /// the parameters are not read.
        /// </summary>
        public string email(string Param1, string Param2)
        {
            string ReturnVal = String.Empty;

            try
            {
                Helper.WriteLogMessage("DraroVik.PreviewControl.email");

                this.StoreCurrentLocation();

                ReportDocument printDocument = (ReportDocument)this.crvPreview.ReportSource;

                //use default email
                if (Helper.CoUsesEmailClient)
                {
                    if (string.IsNullOrEmpty(this.ArchiveFile))
                    {
                        //use default email
                        if (this.AllowChangeAttachType)
                        {
                            new formEmailLight(printDocument, this.DefaultEmailAddress, DocumentType, this.DocumentKey, this.PrintFileString, this.SubjectString).Show(this.ParentForm);
                        }
                        else
                        {
                            Helper.SendEmail(printDocument, this.DefaultEmailAddress, this.DocumentType, this.DocumentKey, this.PrintFileString, this.SubjectString);
                        }
                    }
                    else
                    {
                        // Types 2 and 3 have an archived PDF, which is sent as a file instead of
                        // the report object.
                        if (this.ArchiveType != 1)  ////non RPT file
                        {
                            //use default email
                            Helper.SendEmail(String.Empty, this.ArchivePDFFileName, this.SubjectString, this.PrintFileString);
                        }
                        else
                        {
                            //use default email
                            Helper.SendEmail(printDocument, this.DefaultEmailAddress, this.DocumentType, this.DocumentKey, this.PrintFileString, this.SubjectString);
                        }
                    }
                }
                else
                {
                    if (string.IsNullOrEmpty(this.ArchiveFile))
                    {
                        // formEmail receives the report object with the default address, type,
                        // key, print file name and subject.
                        new formEmail(printDocument, this.DefaultEmailAddress, this.DocumentType, this.DocumentKey, this.PrintFileString, this.SubjectString).Show(this.ParentForm);
                    }
                    else
                    {
                        if (this.ArchiveType != 1)  ////non RPT file
                        {
                            new formEmail(this.ArchivePDFFileName, this.DocumentType, this.PrintFileString, this.SubjectString).Show(this.ParentForm);
                        }
                        else
                        {
                            // For an RPT-only archive the window gets an empty address instead of
                            // the default one.
                            new formEmail(printDocument, String.Empty, DocumentType, this.DocumentKey, this.PrintFileString, this.SubjectString).Show(this.ParentForm);
                        }
                    }
                }

                return ReturnVal;
            }
            catch (Exception ex)
            {
                Helper.WriteLogMessage("Exception:".PadRight(Helper.paddCnt, ' ') + ex.Message);
                return "Exception: " + ex.Message;
            }
            finally
            {
                this.RestoreCurrentLocation();
            }
        }

        /// <summary>
        /// Runs the runtime check and creates an empty working ReportDocument, replacing any
        /// existing one; a missing Crystal or Java runtime returns "Exception: " plus the message.
        /// The parameters are not read.
        /// </summary>
        public string LoadEnv(string Param1, string Param2)
        {
            string ReturnVal = String.Empty;

            try
            {
                Helper.WriteLogMessage("DraroVik.PreviewControl.Load");

                this.CheckRuntime();

                CreateReportDocument();

                return ReturnVal;
            }
            catch (Exception ex)
            {
                Helper.WriteLogMessage("Exception:".PadRight(Helper.paddCnt, ' ') + ex.Message);
                return "Exception: " + ex.Message;
            }
        }

        /// <summary>
        /// Returns an empty string; its finally block still restores the directory saved by the
        /// last StoreCurrentLocation call.
        /// </summary>
        public String PreviewFromSetup(string Param1, string Param2)
        {
            String ReturnVal = string.Empty;

            try
            {
                return ReturnVal;
            }
            catch (Exception ex)
            {
                return "Exception: " + ex.Message;
            }
            finally
            {
                this.RestoreCurrentLocation();
            }
        }

        /// <summary>
        /// Recursively deletes the folder named by the last parsed request's Folder element; any
        /// failure is ignored and the result is always an empty string.
        /// </summary>
        public String DeleteTempFolder(String Parameter1, String Parameter2)
        {
            String ReturnVal = string.Empty;

            try
            {
                if (Directory.Exists(this.TempFolder))
                {
                    Directory.Delete(this.TempFolder, true);
                }
            }
            catch
            {
            }

            return ReturnVal;
        }
        
        /// <summary>
        /// Disposes both report documents and drops the current SQL tables, ignoring every error so
        /// it can be called at any point; always returns an empty string.
        /// </summary>
        public String UnLoadSrsControl(String Parameter1, String Parameter2)
        {
            String ReturnVal = string.Empty;

            try
            {
                Helper.WriteLogMessage("DraroVik.PreviewControl.UnLoadSrsControl");
                this.CloseReportDocument();
                this.ClosePreviewReportDocument();
                this.DeleteSQlTables();
                GC.Collect();
            }
            catch
            {
            }

            return ReturnVal;
        }

        /// <summary>
        /// Performs the same release as UnLoadSrsControl; Dispose calls it when disposing, so the
        /// report documents and SQL tables are released even if the host never calls it directly.
        /// </summary>
        public String UserControlDestroyed(String Parameter1, String Parameter2)
        {
            String ReturnVal = string.Empty;

            try
            {
                Helper.WriteLogMessage("DraroVik.PreviewControl.UserControlDestroyed");
                this.CloseReportDocument();
                this.ClosePreviewReportDocument();
                this.DeleteSQlTables();
                GC.Collect();
            }
            catch
            {
            }

            return ReturnVal;
        }

        /// <summary>
        /// Shows an archived document described by an XML request: an RPT in the viewer, a PDF in
        /// the browser, or both on two tabs. It detaches both viewers, reads the archive settings
        /// through ParseXml, builds and checks the file names, then places each viewer directly on
        /// the control or on its tab page. It returns an empty string or "Exception: " plus the
        /// message.
        /// </summary>
        public string PreviewFromArchive(string XmlInput, string Parameters)
        {
            string ReturnVal = String.Empty;

            try
            {
                Helper.WriteLogMessage("DraroVik.PreviewControl.PreviewFromArchive");
                // Must precede ParseXml so the archive branch there reads the type, permissions,
                // folder and printer defaults.
                Helper.callType = Helper.CallType.PreviewFromArchive;

                this.crvPreview.ShowLogo = false;

                // Both viewers are detached from the control and from the tab pages, so each ends
                // up with exactly one parent chosen below whatever layout the previous call left.
                this.crvPreview.Visible = this.tabPreview.Visible = this.webPreview.Visible = false;

                Helper.WriteLogMessage("Removing controls");
                if (this.Controls.Contains(this.crvPreview))
                {
                    this.Controls.Remove(this.crvPreview);
                }
                if (this.Controls.Contains(this.webPreview))
                {
                    this.Controls.Remove(this.webPreview);
                }

                if (this.tpRPT.Controls.Contains(this.crvPreview))
                {
                    this.tpRPT.Controls.Remove(this.crvPreview);
                }
                if (this.tpPDF.Controls.Contains(this.webPreview))
                {
                    this.tpPDF.Controls.Remove(this.webPreview);
                }

                Helper.WriteLogMessage("Storing current location");
                this.StoreCurrentLocation();

                Helper.WriteLogMessage("Parsing XML input");
                ParseXml(XmlInput);

                Helper.WriteLogMessage("Setting print and export button status");
                // Toolbar buttons follow the archive permissions just parsed.
                this.crvPreview.ShowPrintButton = this.AllowPrint;
                this.crvPreview.ShowExportButton = this.AllowExport;


                Helper.WriteLogMessage("Setting up archive file names");
                // Names are cleared first so a type that does not use one leaves it empty; e.g.
                // type 3 with folder C:\Arch and file INV1 gives C:\Arch\INV1.rpt and, when
                // AllowPreviewPDF is set, C:\Arch\INV1.pdf.
                this.ArchiveRPTFileName = this.ArchivePDFFileName = String.Empty;
                switch (this.ArchiveType)
                {
                    case 1:
                        this.ArchiveRPTFileName = Path.Combine(this.ArchiveFolder, this.ArchiveFile + ".rpt");
                        break;
                    case 2:
                        // Without PDF permission the PDF name stays empty, and the display switch
                        // below then refuses type 2.
                        if (!this.AllowPreviewPDF) { break; }
                        this.ArchivePDFFileName = Path.Combine(this.ArchiveFolder, this.ArchiveFile + ".pdf");
                        break;
                    case 3:
                        this.ArchiveRPTFileName = Path.Combine(this.ArchiveFolder, this.ArchiveFile + ".rpt");
                        if (!this.AllowPreviewPDF) { break; }
                        this.ArchivePDFFileName = Path.Combine(this.ArchiveFolder, this.ArchiveFile + ".pdf");
                        break;
                    default:
                        throw new System.Exception(String.Format("An invalid archive type  '{0}' was received", this.ArchiveType));
                }

                Helper.WriteLogMessage("RPT file name: " + this.ArchiveRPTFileName);
                Helper.WriteLogMessage("PDF file name: " + this.ArchivePDFFileName);

                // Both existence checks run before any viewer is shown, so a missing file leaves
                // the control blank rather than half filled.
                if (this.ArchiveType == 1 || this.ArchiveType == 3)
                {
                    if (!File.Exists(this.ArchiveRPTFileName))
                    {
                        throw new System.Exception(String.Format("The file '{0}' does not exist", this.ArchiveRPTFileName));
                    }
                }

                if (this.AllowPreviewPDF)
                {
                    if (this.ArchiveType == 2 || this.ArchiveType == 3)
                    {
                        if (!File.Exists(this.ArchivePDFFileName))
                        {
                            throw new System.Exception(String.Format("The file '{0}' does not exist", this.ArchivePDFFileName));
                        }
                    }
                }

                Helper.WriteLogMessage("Showing document in viewer");
                // For type 3 with PDF allowed, both viewers go on tab pages and the tab control is
                // shown; otherwise the chosen viewer is parented directly on the control.
                switch (this.ArchiveType)
                {
                    case 1:
                        Helper.WriteLogMessage("Show Crystal viewer");
                        this.SetArchiveViewerRPT(false);
                        break;
                    case 2:
                        if (!this.AllowPreviewPDF)
                        {
                            // Type 2 without PDF permission reaches here with an empty PDF name,
                            // since its existence check was skipped.
                            throw new System.Exception("You have been denied access to PDF documents in the archive viewer.");
                        }

                        Helper.WriteLogMessage("Show Portable document viewer");
                        this.SetArchiveViewerPDF(false);
                        break;
                    case 3:
                        Helper.WriteLogMessage("Show Crystal viewer");
                        if (this.AllowPreviewPDF)
                        {
                            this.SetArchiveViewerRPT(true);
                            this.SetArchiveViewerPDF(true);
                            this.tabPreview.Visible = true;
                        }
                        else
                        {
                            this.SetArchiveViewerRPT(false);
                        }
                        break;
                    default:
                        throw new System.Exception(String.Format("An invalid archive type  '{0}' was received", this.ArchiveType));
                }
            }
            catch (Exception ex)
            {
                Helper.WriteLogMessage("Exception:".PadRight(Helper.paddCnt, ' ') + ex.Message);
                ReturnVal = "Exception: " + ex.Message;
            }
            finally
            {
                this.RestoreCurrentLocation();
            }

            // Returned after finally, so the directory is restored whether or not an error was
            // recorded.
            return ReturnVal;
        }

        /// <summary>
        /// Clears the browser and viewer, then tries to delete TempPath recursively. It returns an
        /// empty string when the folder is gone or never existed, TempPath itself when it still
        /// exists after the retries, or "Exception: " plus the message after also showing it in a
        /// message box.
        /// </summary>
        public String CleanupArchive(string TempPath, string Parameters)
        {
            string ReturnVal = String.Empty;

            try
            {
                this.StoreCurrentLocation();

                // The browser and viewer are cleared before deleting, so nothing shown still
                // refers to the files being removed.
                this.webPreview.Navigate("");
                // Refresh is only called once the browser has been initialized.
                if (this.webPreview.ReadyState != WebBrowserReadyState.Uninitialized)
                {
                    this.webPreview.Refresh();
                }
                
                this.crvPreview.ReportSource = null;
                this.crvPreview.Refresh();
                this.tabPreview.Visible = this.webPreview.Visible = false;

                try
                {
                    // Up to ten attempts, sleeping 250 ms after each one that leaves the folder in
                    // place, so at most about 2.5 seconds of waiting; an empty TempPath ends the
                    // loop on the first pass because Directory.Exists returns false for it.
                    for (int tries = 0; tries < 10; tries++)
                    {
                        if (!string.IsNullOrEmpty(TempPath))
                        {
                            if (Directory.Exists(TempPath))
                            {
                                DirectoryInfo FolderToDel = new DirectoryInfo(TempPath);
                                try
                                {
                                    FolderToDel.Delete(true);
                                }
                                catch
                                {
                                }
                            }
                        }

                        if (!Directory.Exists(TempPath)) { break; }

                        System.Threading.Thread.Sleep(250);
                    }
                }
                catch
                {
                }

                // A non-empty result tells the caller the folder could not be removed.
                if (Directory.Exists(TempPath))
                {
                    ReturnVal = TempPath;
                }
                
                return ReturnVal;
            }
            catch (Exception ex)
            {
                System.Windows.Forms.MessageBox.Show(ex.Message);
                Helper.WriteLogMessage("Exception:".PadRight(Helper.paddCnt, ' ') + ex.Message);
                return "Exception: " + ex.Message;
            }
            finally
            {
                this.RestoreCurrentLocation();
            }
        }

        #endregion

        #region Private methods

        /// <summary>
        /// Drops the SQL tables keyed by DocumentGuidName through SRS_DB_Manager.DropReportTables,
        /// using the parsed server, SRS database and credentials. It does nothing when the SQL
        /// driver is off or no name has been assigned, and ignores every error, so callers in
        /// finally blocks and unload paths are not interrupted by it.
        /// </summary>
        private void DeleteSQlTables()
        {
            try
            {
                if (!this.UseSQLDriver) { return; }

                if (String.IsNullOrEmpty(this.DocumentGuidName)) { return; }

                SYSPROMA_SRS.SRS_DB_Manager.DropReportTables(this.DocumentGuidName, this.SQLServerName, this.SRSDatabaseName,
                                                             this.SQLUserName, this.SQLPassword, this.SQLWindowIntergratedSecurity);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Closes, disposes and clears the working document; a null field makes it do nothing, so
        /// repeated calls are harmless, while errors from Close or Dispose propagate.
        /// </summary>
        private void CloseReportDocument()
        {
            try
            {
                if (this._ReportDocument != null)
                {
                    this._ReportDocument.Close();
                    this._ReportDocument.Dispose();
                    this._ReportDocument = null;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Same release for the preview document; clearing the field keeps a second call from
        /// disposing it again.
        /// </summary>
        private void ClosePreviewReportDocument()
        {
            try
            {
                if (this._PreviewReportDocument != null)
                {
                    this._PreviewReportDocument.Close();
                    this._PreviewReportDocument.Dispose();
                    this._PreviewReportDocument = null;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Builds the data-bound working document. It derives a file name, copies the template to
        /// ClientTemplate, loads it, then attaches data by one of four routes: report printing with
        /// the SQL driver, report printing with XML, a document with the SQL driver when the data
        /// file exceeds 25600 KB, or a document with XML. Each SQL route falls back to reloading
        /// the template and using XML if any step throws, and with a preview requested the bound
        /// report is finally saved over ClientTemplate.
        /// </summary>
        private void CreateDocumentFile()
        {
            sysproreportingservices.sysproreportingservices oSPR = null;

            try
            {
                Helper.WriteLogMessage("DraroVik.PreviewControl.CreateDocumentFile");

                // Restarted here so the first timing covers the document creation and load.
                this.watch = Stopwatch.StartNew();

                this.CreateReportDocument();

                string WorkFile = String.Empty;

                // e.g. type "Invoice" and key "123" give "Invoice_123.rpt"; a custom print file
                // "INV-123" gives "INV-123.rpt" instead.
                WorkFile = String.Concat(DocumentType, "_", DocumentKey, ".rpt");
                if (!String.IsNullOrEmpty(PrintFileString)) { WorkFile = String.Concat(PrintFileString, ".rpt"); }

                // GetInvalidFileNameChars includes the path separators, so a slash in the type or
                // key is stripped here too.
                string invalids = new String(Path.GetInvalidFileNameChars());
                for (int i = 0; i < invalids.Length; i++)
                {
                    char badchar = invalids[i];
                    WorkFile = WorkFile.Replace(badchar.ToString(), "");
                }

                // Report printing rebuilds the name from the template file, replacing the cleaned
                // name: with a SQL user name a leading "tem_" is dropped, and the type with spaces
                // as underscores is prefixed, so type "AR Report" and template "tem_aging.rpt"
                // give "AR_Report_aging.rpt".
                if (Helper.PrintReport)
                {
                    WorkFile = Path.GetFileName(this.TemplateFile);
                    if (!String.IsNullOrEmpty(this.SQLUserName))
                    {
                        if (WorkFile.Substring(0, 4) == "tem_")
                        {
                            WorkFile = WorkFile.Substring(4);
                        }
                    }
                    WorkFile = String.Concat(DocumentType.Replace(' ', '_'), "_", WorkFile);
                }
                // Slashes left in the document type on the report path become spaces.
                WorkFile = WorkFile.Replace('/', ' ');
                this.ClientTemplate = Path.Combine(Path.GetDirectoryName(this.TemplateFile), WorkFile);

                // File.Copy without overwrite throws when the target exists, so a copy left by an
                // earlier run is removed first.
                if (File.Exists(this.ClientTemplate))
                    File.Delete(this.ClientTemplate);
                File.Copy(this.TemplateFile, this.ClientTemplate);
                
                Helper.WriteLogMessage(String.Format("Loading '{0}' report file", this.ClientTemplate));
                this._ReportDocument.Load(this.ClientTemplate, OpenReportMethod.OpenReportByDefault);

                this.watch.Stop();
                Helper.WriteLogMessage("New document loaded (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                this.watch.Reset();
                this.watch.Start();

                Helper.WriteLogMessage("Before set data source");

                if (Helper.PrintReport)
                {
                    // oSPR is created only for report printing; the document routes never pass it.
                    oSPR = new sysproreportingservices.sysproreportingservices();
                    
                    if (this.UseSQLDriver)
                    {
                        try
                        {
                            Helper.WriteLogMessage("Report - Using SQL driver");
                            // The connection string returned for the SRS database gets an
                            // Application Name keyword appended before it is used.
                            this.ConnectionString = SRS_DB_Manager.CheckIfTheDBExist(this.SQLServerName, this.DatabaseName, this.SQLUserName, this.SQLPassword,
                                                                                     this.SQLWindowIntergratedSecurity, this.SRSDatabaseName, null);
                            this.ConnectionString += ";Application Name=BELMEVEL SRS Document Client";

                            // SQL route order: create tables from the schema, bulk-copy the XML
                            // rows into them, then point the report at them through ODBC; the
                            // tables are keyed by DocumentGuidName so DeleteSQlTables can drop
                            // them later.
                            SRS_SQL_Utilities srs_SQL = new SRS_SQL_Utilities(ref this._ReportDocument, this.ConnectionString, this.XmlFile, this.DocumentGuidName, Helper.UserCode);

                            this.watch.Stop();
                            Helper.WriteLogMessage("Report - Utlities object created (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                            this.watch.Reset();
                            this.watch.Start();

                            srs_SQL.CreateSQLTablesFromXSD(this.SchemaFile, new List<string>());

                            this.watch.Stop();
                            Helper.WriteLogMessage("Report - SQL tables created (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                            this.watch.Reset();
                            this.watch.Start();

                            srs_SQL.PeformSQLBulkCopy(this.XmlFile, this.SchemaFile);

                            this.watch.Stop();
                            Helper.WriteLogMessage("Report - SQL bulk copy completed (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                            this.watch.Reset();
                            this.watch.Start();

                            SRS_Setup_ODBC_DataSource OdbcStuff = new SRS_Setup_ODBC_DataSource(this.ConnectionString, ref this._ReportDocument,
                                this.XmlFile, this.DocumentGuidName, SQLDSNName, "1", this.ConnectionString, oSPR, Helper.PrintCoverSheet, null, this.ReportPaperSize);

                            this.watch.Stop();
                            Helper.WriteLogMessage("Report - SQL data source created (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                            this.watch.Reset();
                            this.watch.Start();

                            // Joins are applied only if the text parses and contains a TableJoins
                            // element; malformed XML throws here and sends control to the XML
                            // fallback.
                            if (!String.IsNullOrEmpty(this.TableJoins))
                            {
                                XmlDocument xdSqlLinks = new XmlDocument();
                                xdSqlLinks.LoadXml(this.TableJoins);
                                if (xdSqlLinks.SelectSingleNode("//TableJoins") != null)
                                {
                                    OdbcStuff.xnTableLinks = xdSqlLinks.SelectSingleNode("//TableJoins");

                                    this.watch.Stop();
                                    Helper.WriteLogMessage("Report - SQL table joins set (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                                    this.watch.Reset();
                                    this.watch.Start();
                                }
                            }

                            // The joins are assigned before the ODBC setup runs, so the setup sees
                            // them.
                            OdbcStuff.SetupReportODBCDataSource();

                            this.watch.Stop();
                            Helper.WriteLogMessage("Report - Generated with SQL driver (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                            this.watch.Reset();
                            this.watch.Start();

                            OdbcStuff = null;
                        }
                        catch (System.Exception sysEx)
                        {
                            // The working document is recreated and reloaded from ClientTemplate,
                            // which still holds the unmodified template copy, so no partial SQL
                            // binding remains; tables created before the failure are left for
                            // DeleteSQlTables.
                            Helper.WriteLogMessage(String.Format("Report - Error using SQL driver: {0}./n Switching to XML driver", sysEx.Message));
                            this.CreateReportDocument();
                            this._ReportDocument.Load(this.ClientTemplate, OpenReportMethod.OpenReportByDefault);

                            this.watch.Stop();
                            Helper.WriteLogMessage("Report - Created report object (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                            this.watch.Reset();
                            this.watch.Start();

                            // The report XML route initializes SRS_COMPRF with the document parsed
                            // from ReportCOMPRF before setting the data source.
                            SRS_COMPRF.InitializeObject(this.XmlCOMPRF);

                            this.watch.Stop();
                            Helper.WriteLogMessage("Report - InitializeObject done (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                            this.watch.Reset();
                            this.watch.Start();

                            SRS_XML_DSSetup XmlStuff = new SRS_XML_DSSetup(this.XmlFile, this.SchemaFile, ref this._ReportDocument);
                            // Report routes set isDocument to false; the document routes below set
                            // it to true.
                            XmlStuff.isDocument = false;

                            this.watch.Stop();
                            Helper.WriteLogMessage("Report - Setting XML data source (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                            this.watch.Reset();
                            this.watch.Start();

                            XmlStuff.UseLegacyReporting(oSPR, Helper.PrintCoverSheet, null, this.ReportPaperSize);

                            this.watch.Stop();
                            Helper.WriteLogMessage("Report - Generated with XML driver (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                            this.watch.Reset();
                            this.watch.Start();
                        }
                    }
                    else
                    {
                        Helper.WriteLogMessage("Report - Using XML driver");
                        SRS_COMPRF.InitializeObject(this.XmlCOMPRF);

                        this.watch.Stop();
                        Helper.WriteLogMessage("Report - InitializeObject done (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                        this.watch.Reset();
                        this.watch.Start();

                        SRS_XML_DSSetup XmlStuff = new SRS_XML_DSSetup(this.XmlFile, this.SchemaFile, ref this._ReportDocument);
                        XmlStuff.isDocument = false;

                        this.watch.Stop();
                        Helper.WriteLogMessage("Report - Setting XML data source (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                        this.watch.Reset();
                        this.watch.Start();

                        XmlStuff.UseLegacyReporting(oSPR, Helper.PrintCoverSheet, null, this.ReportPaperSize);

                        this.watch.Stop();
                        Helper.WriteLogMessage("Report - Generated with XML driver (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                        this.watch.Reset();
                        this.watch.Start();
                    }
                }
                else
                {
                    if (this.UseSQLDriver)
                    {
                        // Integer division gives whole kilobytes: 26,214,400 bytes is 25600 KB and
                        // stays on XML, while 26,215,424 bytes is 25601 KB and takes the SQL
                        // route.
                        this.XmlFileSize = new System.IO.FileInfo(this.XmlFile).Length / 1024;
                        if (this.XmlFileSize > 25600) //25 Mb
                        {
                            try
                            {
                                Helper.WriteLogMessage("Document - Using SQL driver");
                                this.ConnectionString = SRS_DB_Manager.CheckIfTheDBExist(this.SQLServerName, this.DatabaseName, this.SQLUserName, this.SQLPassword,
                                                                                         this.SQLWindowIntergratedSecurity, this.SRSDatabaseName, null);
                                this.ConnectionString += ";Application Name=BELMEVEL SRS Document Client";

                                SRS_SQL_Utilities srs_SQL = new SRS_SQL_Utilities(ref this._ReportDocument, this.ConnectionString, this.XmlFile, this.DocumentGuidName, Helper.UserCode);

                                this.watch.Stop();
                                Helper.WriteLogMessage("Document - Utlities object created (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                                this.watch.Reset();
                                this.watch.Start();


                                srs_SQL.CreateSQLTablesFromXSD(this.SchemaFile, new List<string>());
                                // Set as soon as the tables exist, before the bulk copy, on the
                                // document route only.
                                this.SqlTablesCreated = true;

                                this.watch.Stop();
                                Helper.WriteLogMessage("Document - SQL tables created (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                                this.watch.Reset();
                                this.watch.Start();

                                srs_SQL.PeformSQLBulkCopy(this.XmlFile, this.SchemaFile);

                                this.watch.Stop();
                                Helper.WriteLogMessage("Document - SQL bulk copy completed (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                                this.watch.Reset();
                                this.watch.Start();

                                // The document route builds the ODBC setup without the report-only
                                // arguments passed on the report route.
                                SRS_Setup_ODBC_DataSource OdbcStuff = new SRS_Setup_ODBC_DataSource(this.ConnectionString, ref this._ReportDocument, this.XmlFile, this.DocumentGuidName, SQLDSNName, "1", this.ConnectionString);

                                this.watch.Stop();
                                Helper.WriteLogMessage("Document - SQL data source created (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                                this.watch.Reset();
                                this.watch.Start();

                                if (!String.IsNullOrEmpty(this.TableJoins))
                                {
                                    XmlDocument xdSqlLinks = new XmlDocument();
                                    xdSqlLinks.LoadXml(this.TableJoins);
                                    if (xdSqlLinks.SelectSingleNode("//TableJoins") != null)
                                    {
                                        OdbcStuff.xnTableLinks = xdSqlLinks.SelectSingleNode("//TableJoins");

                                        this.watch.Stop();
                                        Helper.WriteLogMessage("Document - SQL table joins set (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                                        this.watch.Reset();
                                        this.watch.Start();
                                    }
                                }

                                OdbcStuff.SetupDocumentODBCDataSource();

                                this.watch.Stop();
                                Helper.WriteLogMessage("Document - Generated with SQL driver (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                                this.watch.Reset();
                                this.watch.Start();

                                OdbcStuff = null;
                            }
                            catch (System.Exception sysEx)
                            {
                                // Same recovery as on the report route, but the XML setup uses
                                // SetupLegacyReportingXmlAndWebService rather than
                                // UseLegacyReporting.
                                Helper.WriteLogMessage(String.Format("Document - Error using SQL driver: {0}./n Switching to XML driver", sysEx.Message));
                                this.CreateReportDocument();
                                this._ReportDocument.Load(this.ClientTemplate, OpenReportMethod.OpenReportByDefault);

                                this.watch.Stop();
                                Helper.WriteLogMessage("Opened document (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms): " + WorkFile);
                                this.watch.Reset();
                                this.watch.Start();

                                SRS_XML_DSSetup XmlStuff = new SRS_XML_DSSetup(this.XmlFile, this.SchemaFile, ref this._ReportDocument);
                                XmlStuff.isDocument = true;

                                this.watch.Stop();
                                Helper.WriteLogMessage("Setting XML data source (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                                this.watch.Reset();
                                this.watch.Start();

                                XmlStuff.SetupLegacyReportingXmlAndWebService();

                                this.watch.Stop();
                                Helper.WriteLogMessage("Generated with XML driver (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                                this.watch.Reset();
                                this.watch.Start();
                            }
                        }
                        else
                        {
                            Helper.WriteLogMessage("Document - Using XML driver");

                            SRS_XML_DSSetup XmlStuff = new SRS_XML_DSSetup(this.XmlFile, this.SchemaFile, ref this._ReportDocument);
                            XmlStuff.isDocument = true;

                            this.watch.Stop();
                            Helper.WriteLogMessage("Setting XML data source (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                            this.watch.Reset();
                            this.watch.Start();

                            XmlStuff.SetupLegacyReportingXmlAndWebService();

                            this.watch.Stop();
                            Helper.WriteLogMessage("Generated with XML driver (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                            this.watch.Reset();
                            this.watch.Start();
                        }
                    }
                    else
                    {
                        // Without the SQL driver every document uses the XML data source, whatever
                        // the file size.
                        Helper.WriteLogMessage("Document - Using XML driver");

                        SRS_XML_DSSetup XmlStuff = new SRS_XML_DSSetup(this.XmlFile, this.SchemaFile, ref this._ReportDocument);
                        XmlStuff.isDocument = true;

                        this.watch.Stop();
                        Helper.WriteLogMessage("Setting XML data source (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                        this.watch.Reset();
                        this.watch.Start();

                        XmlStuff.SetupLegacyReportingXmlAndWebService();

                        this.watch.Stop();
                        Helper.WriteLogMessage("Generated with XML driver (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                        this.watch.Reset();
                        this.watch.Start();
                    }
                }

                // The bound report is written over ClientTemplate so ShowReportInPreview can load
                // it with its data after the working document is disposed.
                if (this.ProcessPreview)
                {
                    Helper.WriteLogMessage("Exporting to RPT on disk: " + this.ClientTemplate);
                    this._ReportDocument.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.CrystalReport, this.ClientTemplate);

                    this.watch.Stop();
                    Helper.WriteLogMessage("Report saved to disk (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Replaces the working document with a new empty ReportDocument, closing and disposing any
        /// old one and ignoring errors from that release.
        /// </summary>
        private void CreateReportDocument()
        {
            try
            {
                Helper.WriteLogMessage("DraroVik.PreviewControl.CreateReportDocument");

                try
                {
                    if (this._ReportDocument != null)
                    {
                        this._ReportDocument.Close();
                        this._ReportDocument.Dispose();
                        this._ReportDocument = null;
                    }
                }
                catch
                {
                }

                // Stopped before the constructor, so the logged time covers the work since the
                // last start but not the creation itself.
                this.watch.Stop();

                this._ReportDocument = new ReportDocument();
                Helper.WriteLogMessage("Report object created (Elapsed time: " + this.watch.ElapsedMilliseconds + " ms)");
                this.watch.Reset();
                this.watch.Start();
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// With EmailUsingOther set, writes an XML request holding the address, subject and a
        /// freshly exported PDF path to a temporary file, starts OtherApplication with that path as
        /// its argument and returns an empty string. Otherwise it exports the PDF and returns its
        /// path for the caller.
        /// </summary>
        private string EmailDocument()
        {
            try
            {
                string returnVal = String.Empty;
                
                Helper.WriteLogMessage("DraroVik.PreviewControl.EmailDocument");
                if (this.EmailUsingOther)
                {
                    Helper.WriteLogMessage("Emailing using 3rd Party application");
                    StringBuilder sb = new StringBuilder();
                    sb.Append("<BELMEVELEmail>");
                    sb.Append(String.Format("<EmailTo><![CDATA[{0}]]></EmailTo>", this.EmailAddress));
                    sb.Append(String.Format("<EmailSubject><![CDATA[{0}]]></EmailSubject>", this.EmailSubject));
                    sb.Append("<Attachments>");
                    // The PDF is exported while the text is assembled, so the attachment exists
                    // before the application starts.
                    sb.Append(String.Format("<Attachment><![CDATA[{0}]]></Attachment>", this.ExportDocumentToPdf()));
                    sb.Append("</Attachments>");
                    sb.Append("</BELMEVELEmail>");
                    Helper.WriteLogMessage("Created XML input string");
      
                    // GetTempFileName creates an empty file; it is deleted and rewritten with the
                    // request text.
                    String TempInputFile = Path.GetTempFileName();
                    if (File.Exists(TempInputFile)) { File.Delete(TempInputFile); }
                    File.WriteAllText(TempInputFile, sb.ToString());

                    // A path containing spaces is quoted so the application receives it as a
                    // single argument.
                    if (TempInputFile.Contains(" "))
			        {
				        TempInputFile = "\"" + TempInputFile + "\"";
			        }
                    
                    Helper.WriteLogMessage("Wrote XML input to disk");

                    Process P1 = new Process();
                    P1.StartInfo.FileName = this.OtherApplication;
                    P1.StartInfo.Arguments = TempInputFile;
                    // The process is started without waiting for it to finish; Dispose only
                    // releases this process handle.
                    P1.Start();
                    P1.Dispose();
                    Helper.WriteLogMessage("Called 3rd party application");
                }
                else
                {
                    Helper.WriteLogMessage("Emailing using IMPEMLWN");
                    returnVal = this.ExportDocumentToPdf();
                }
                
                Helper.WriteLogMessage("Document Email complete");
                return returnVal;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Exports the working document as a PDF next to ClientTemplate with the extension
        /// replaced, e.g. C:\Temp\Invoice_123.rpt gives C:\Temp\Invoice_123.pdf, and returns that
        /// path. When an email was requested the file is then passed to
        /// PdfEncrypt.EncryptPDFDocument, which uses the level and passwords parsed from
        /// PrintFlags.
        /// </summary>
        private string ExportDocumentToPdf()
        {
            try
            {
                Helper.WriteLogMessage("DraroVik.PreviewControl.ExportDocumentToPdf");
                string FileName = this.ClientTemplate;
                string FileExt = Path.GetExtension(FileName);
                FileName = FileName.Replace(FileExt, ".pdf");

                Helper.WriteLogMessage("PDF filename: " + FileName);

                this._ReportDocument.ExportToDisk(CrystalDecisions.Shared.ExportFormatType.PortableDocFormat, FileName);

                Helper.WriteLogMessage("Exported document");

                if (this.ProcessEmail)
                {
                    PdfEncrypt.EncryptPDFDocument(FileName);
                }
                Helper.WriteLogMessage("Document export complete");

                return FileName;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Resets archive type, names and permissions so non-archive calls do not inherit them from
        /// an earlier PreviewFromArchive.
        /// </summary>
        private void InitializeArchiveFields()
        {
            try
            {
                this.ArchiveType = 0;
                this.ArchiveFolder = this.ArchiveFile = String.Empty;
                this.ArchiveRPTFileName = this.ArchivePDFFileName = String.Empty;

                this.AllowPrint = this.AllowEmail = this.AllowExport = this.AllowPreviewPDF = false;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Reads optional User and Password elements under Parameters into SqlUser and SqlPassword,
        /// clearing both first; an empty input leaves them empty and malformed XML throws.
        /// </summary>
        private void ParseParameters(string XmlParams)
        {
            try
            {
                Helper.WriteLogMessage("DraroVik.PreviewControl.ParseParameters");

                this.SqlUser = String.Empty;
                this.SqlPassword = String.Empty;
                
                if (!String.IsNullOrEmpty(XmlParams))
                {
                    XmlDocument xmlDoc = new XmlDocument();

                    xmlDoc.LoadXml(XmlParams);

                    if (xmlDoc.SelectSingleNode("//Parameters/User") != null)
                    {
                        this.SqlUser = xmlDoc.SelectSingleNode("//Parameters/User").InnerText;
                    }

                    if (xmlDoc.SelectSingleNode("//Parameters/Password") != null)
                    {
                        this.SqlPassword = xmlDoc.SelectSingleNode("//Parameters/Password").InnerText;
                    }

                    xmlDoc = null;
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Loads the XML request file and sets fields for the current Helper.callType. It resets
        /// static settings on Helper, PdfEncrypt and CloudEmail and the SQL fields, reads
        /// DocumentDetails, takes the archive branch for PreviewFromArchive and the file branch
        /// otherwise, and for CreateDocument also reads credentials, process options, printers,
        /// email, fax, encryption flags and SQL options. The request file is deleted in every case,
        /// even when parsing fails.
        /// </summary>
        private void ParseXml(string XmlInput)
        {
            XmlDocument xmlDoc = null;

            try
            {
                Helper.WriteLogMessage("DraroVik.PreviewControl.ParseXml");

                //Validate XML file
                if (String.IsNullOrEmpty(XmlInput))
                {
                    throw new System.Exception("Input XML Parameter not supplied");
                }

                Helper.WriteLogMessage("Call type: ".PadRight(Helper.paddCnt, ' ') + Helper.callType);
                Helper.WriteLogMessage("File name: ".PadRight(Helper.paddCnt, ' ') + XmlInput);
                if (!File.Exists(XmlInput))
                {

                    Helper.WriteLogMessage(String.Format("   File name '{0}' does not exist ", XmlInput));
                    throw new System.Exception("XML Input file does not exist");
                }

                //Intitialize Variables
                this.Printers = new List<sPrinter>();
                Helper.AskForPrinter = Helper.CoUsesEmailClient = Helper.ClientServer = false;
                Helper.LogFile = this.ReportFile = this.DocumentType = this.SchemaFile = this.XmlFile = Helper.WrkFile =
                                 Helper.IpAddress = Helper.PortNumber = Helper.LanguageCode = Helper.CompanyId = Helper.UserCode = Helper.UserLoginCode =
                                 Helper.IniFile = Helper.Server = String.Empty;

                PdfEncrypt.EncryptLevel = 0;
                PdfEncrypt.MasterPassword = PdfEncrypt.UserPassword = string.Empty;
                DraroVik.EmailExport.CloudEmail.IsOffice365 = DraroVik.EmailExport.CloudEmail.IsGoogleDocs = false;

                this.UseSQLDriver = false;
                this.ReportSavedForSql = false;
                this.SQLConnectionMethod = this.SQLAuthenticationMethod = 0;
                this.ReportPaperSize = 2;

                this.SQLServerName = this.SQLDSNName = this.ConnectionString = this.SQLUserName = this.SQLPassword = this.TableJoins
                    = String.Empty;

                //Load XML file for parsing
                Helper.WriteLogMessage("Loading XML file");
                xmlDoc = new XmlDocument();
                xmlDoc.Load(XmlInput);
                Helper.WriteLogMessage("XML file loaded");

                //Process the DocumentDetails node
                XmlNode DocumentDetailsNode = Helper.GetXmlNode(xmlDoc, "//DocumentServices/DocumentDetails", "DocumentDetails", true);
                Helper.WriteLogMessage("Retrieved DocumentDetails node");

                Helper.LogFile = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("LogFile"), "LogFile", false, string.Empty);

                switch (Helper.callType)
                {
                    case Helper.CallType.PreviewReport:
                        ReportFile = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("ReportFile"), "ReportFile", true, string.Empty);
                        Helper.WriteLogMessage("Report Type: ".PadRight(Helper.paddCnt, ' ') + ReportFile);
                        break;

                    case Helper.CallType.PreviewFromArchive:
                        DocumentType = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("Type"), "Type", true, string.Empty);
                        Helper.WriteLogMessage("Document Type: ".PadRight(Helper.paddCnt, ' ') + DocumentType);

                        // int.TryParse writes 0 when the text does not parse, so a non-numeric
                        // ArchiveType becomes 0 and PreviewFromArchive rejects it.
                        this.ArchiveType = 0;
                        int.TryParse(Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("ArchiveType"), "ArchiveType", true, "1"), out this.ArchiveType);
                        Helper.WriteLogMessage("ArchiveType: ".PadRight(Helper.paddCnt, ' ') + this.ArchiveType);

                        this.AllowPrint = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("AllowPrint"), "AllowPrint", false, false);
                        Helper.WriteLogMessage("AllowPrint: ".PadRight(Helper.paddCnt, ' ') + this.AllowPrint.ToString());

                        this.AllowEmail = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("AllowEmail"), "AllowEmail", false, false);
                        Helper.WriteLogMessage("AllowEmail: ".PadRight(Helper.paddCnt, ' ') + this.AllowEmail.ToString());

                        this.AllowExport = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("AllowExport"), "AllowExport", false, false);
                        Helper.WriteLogMessage("AllowExport: ".PadRight(Helper.paddCnt, ' ') + this.AllowExport.ToString());

                        this.AllowPreviewPDF = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("AllowPreviewPDF"), "AllowPreviewPDF", false, false);
                        Helper.WriteLogMessage("AllowPreviewPDF: ".PadRight(Helper.paddCnt, ' ') + this.AllowPreviewPDF.ToString());

                        this.ArchiveFile = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("ArchiveFile"), "ArchiveFile", true, string.Empty);
                        Helper.WriteLogMessage("ArchiveFile: ".PadRight(Helper.paddCnt, ' ') + this.ArchiveFile);

                        this.ArchiveFolder = String.Empty;
                        this.ArchiveFolder = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("Folder"), "Folder", true, string.Empty);
                        Helper.WriteLogMessage("ArchiveFolder: ".PadRight(Helper.paddCnt, ' ') + this.ArchiveFolder);

                        this.DefaultPrinterName = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("DefaultPrinter"), "DefaultPrinter", false, string.Empty);
                        Helper.WriteLogMessage("Default Printer Name: ".PadRight(Helper.paddCnt, ' ') + this.DefaultPrinterName);

                        // short.Parse throws on non-numeric text, so a bad DefaultCopies value
                        // fails the whole request.
                        this.DefaultCopies = short.Parse(Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("DefaultCopies"), "DefaultCopies", false, "1"));
                        Helper.WriteLogMessage("Default Print Copies: ".PadRight(Helper.paddCnt, ' ') + this.DefaultCopies);

                        this.DefaultCollate = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("DefaultCollate"), "DefaultCollate", false, true);
                        Helper.WriteLogMessage("Default Print Collate: ".PadRight(Helper.paddCnt, ' ') + this.DefaultCollate);
                        
                        // Archive requests also read the company's UseEmailClient flag and the
                        // custom subject and print file name, which email() uses.
                        XmlNode CompanyNode = Helper.GetXmlNode(xmlDoc, "//DocumentServices/Credentials/Company", "Company", true);
                        Helper.WriteLogMessage("Retrieved CompanyNode node");

                        Helper.CoUsesEmailClient = Helper.GetXmlAttrValue(CompanyNode, "UseEmailClient", false, true);
                        Helper.WriteLogMessage("Use Email Client: ".PadRight(Helper.paddCnt, ' ') + Helper.CoUsesEmailClient.ToString());

                        //Process the ProcessOptions node
                        XmlNode ProcessOptionsNode = Helper.GetXmlNode(xmlDoc, "//DocumentServices/DocumentDetails/ProcessOptions", "ProcessOptions", true);

                        this.SubjectString = Helper.GetXmlNodeValue(ProcessOptionsNode.SelectSingleNode("CustomSubject"), "CustomSubject", false, string.Empty);
                        Helper.WriteLogMessage("CustomSubject: ".PadRight(Helper.paddCnt, ' ') + this.SubjectString);

                        this.PrintFileString = Helper.GetXmlNodeValue(ProcessOptionsNode.SelectSingleNode("CustomPrintFile"), "CustomPrintFile", false, string.Empty);
                        Helper.WriteLogMessage("CustomPrintFile: ".PadRight(Helper.paddCnt, ' ') + this.PrintFileString);

                        break;

                    default:
                        DocumentType = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("Type"), "Type", true, string.Empty);
                        Helper.WriteLogMessage("Document Type: ".PadRight(Helper.paddCnt, ' ') + DocumentType);

                        // Schema, data and template names are resolved against this folder;
                        // Path.Combine returns the second path unchanged when it is rooted.
                        this.TempFolder = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("Folder"), "Folder", true, string.Empty);
                        Helper.WriteLogMessage("Temporary Folder: ".PadRight(Helper.paddCnt, ' ') + this.TempFolder);

                        SchemaFile = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("SchemaFile"), "SchemaFile", true, string.Empty);
                        this.SchemaFile = Path.Combine(TempFolder, SchemaFile);
                        Helper.WriteLogMessage("Schema File: ".PadRight(Helper.paddCnt, ' ') + this.SchemaFile);

                        XmlFile = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("XmlFile"), "XmlFile", true, string.Empty);
                        this.XmlFile = Path.Combine(this.TempFolder, XmlFile);
                        Helper.WriteLogMessage("Xml File: ".PadRight(Helper.paddCnt, ' ') + this.XmlFile);
                        break;
                }

                // Only CreateDocument requests carry the options below; other call types keep the
                // earlier values of these instance fields.
                if (Helper.callType == Helper.CallType.CreateDocument)
                {
                    Helper.PrintReport = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("PrintReport"), "PrintReport", false, false);
                    Helper.WriteLogMessage("Print Report: ".PadRight(Helper.paddCnt, ' ') + Helper.PrintReport.ToString());

                    Helper.AskForPrinter = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("AskForPrinter"), "AskForPrinter", false, false);
                    Helper.WriteLogMessage("Ask For Printer: ".PadRight(Helper.paddCnt, ' ') + Helper.AskForPrinter.ToString());

                    string TemplateFile = String.Empty;
                    TemplateFile = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("TemplateFile"), "TemplateFile", true, string.Empty);
                    this.TemplateFile = Path.Combine(this.TempFolder, TemplateFile);
                    Helper.WriteLogMessage("Template File: ".PadRight(Helper.paddCnt, ' ') + this.TemplateFile);

                    this.DocumentKey = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("DocumentKey"), "DocumentKey", true, string.Empty);
                    Helper.WriteLogMessage("Document Key: ".PadRight(Helper.paddCnt, ' ') + this.DocumentKey);

                    this.DefaultEmailAddress = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("DefEmailTo"), "DefEmailTo", false, string.Empty);
                    Helper.WriteLogMessage("Default Email: ".PadRight(Helper.paddCnt, ' ') + this.DefaultEmailAddress);

                    this.DefaultPrinterName = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("DefaultPrinter"), "DefaultPrinter", false, string.Empty);
                    Helper.WriteLogMessage("Default Printer Name: ".PadRight(Helper.paddCnt, ' ') + this.DefaultPrinterName);

                    this.DefaultCopies = short.Parse(Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("DefaultCopies"), "DefaultCopies", false, "1"));
                    Helper.WriteLogMessage("Default Print Copies: ".PadRight(Helper.paddCnt, ' ') + this.DefaultCopies);

                    this.DefaultCollate = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("DefaultCollate"), "DefaultCollate", false, true);
                    Helper.WriteLogMessage("Default Print Collate: ".PadRight(Helper.paddCnt, ' ') + this.DefaultCollate);
                    
                    //Process the Operator node
                    XmlNode OperatorNode = Helper.GetXmlNode(xmlDoc, "//DocumentServices/Credentials/Operator", "Operator", true);
                    Helper.WriteLogMessage("Retrieved OperatorNode node");

                    Helper.UserLoginCode = Helper.GetXmlNodeValue(OperatorNode, "Operator", true, string.Empty);
                    Helper.WriteLogMessage("User login code: ".PadRight(Helper.paddCnt, ' ') + Helper.UserLoginCode);

                    Helper.UserCode = Helper.GetXmlAttrValue(OperatorNode, "OperCode", true, string.Empty);
                    Helper.WriteLogMessage("User code: ".PadRight(Helper.paddCnt, ' ') + Helper.UserCode);

                    //Process the Company node
                    XmlNode CompanyNode = Helper.GetXmlNode(xmlDoc, "//DocumentServices/Credentials/Company", "Company", true);
                    Helper.WriteLogMessage("Retrieved CompanyNode node");

                    Helper.CompanyId = Helper.GetXmlNodeValue(CompanyNode, "Company", true, string.Empty);
                    Helper.WriteLogMessage("Company code: ".PadRight(Helper.paddCnt, ' ') + Helper.CompanyId);

                    Helper.LanguageCode = Helper.GetXmlAttrValue(CompanyNode, "LanguageCode", false, "EN").ToUpper();
                    Helper.WriteLogMessage("Language code: ".PadRight(Helper.paddCnt, ' ') + Helper.LanguageCode);

                    Helper.PrintCoverSheet = Helper.GetXmlAttrValue(CompanyNode, "PrintCoverSheet", false, true);
                    Helper.WriteLogMessage("Print Cover Sheet: ".PadRight(Helper.paddCnt, ' ') + Helper.PrintCoverSheet);

                    Helper.CoUsesEmailClient = Helper.GetXmlAttrValue(CompanyNode, "UseEmailClient", false, true);
                    Helper.WriteLogMessage("Use Email Client: ".PadRight(Helper.paddCnt, ' ') + Helper.CoUsesEmailClient);

                    //Process the Credentials node
                    XmlNode CredentialsNode = Helper.GetXmlNode(xmlDoc, "//DocumentServices/Credentials", "Credentials", true);
                    Helper.WriteLogMessage("Retrieved CredentialsNode node");

                    Helper.ClientServer = Helper.GetXmlNodeValue(CredentialsNode.SelectSingleNode("ClientServer"), "ClientServer", true, false);
                    Helper.WriteLogMessage("Client/Server: ".PadRight(Helper.paddCnt, ' ') + Helper.ClientServer.ToString());

                    Helper.PortNumber = Helper.GetXmlNodeValue(CredentialsNode.SelectSingleNode("PortNumber"), "PortNumber", true, string.Empty);
                    Helper.WriteLogMessage("Port variable: ".PadRight(Helper.paddCnt, ' ') + Helper.PortNumber);

                    Helper.IpAddress = Helper.GetXmlNodeValue(CredentialsNode.SelectSingleNode("ipAddress"), "ipAddress", true, string.Empty);
                    Helper.WriteLogMessage("IP variable: ".PadRight(Helper.paddCnt, ' ') + Helper.IpAddress);

                    Helper.Server = Helper.GetXmlNodeValue(CredentialsNode.SelectSingleNode("Server"), "Server", true, string.Empty);
                    Helper.WriteLogMessage("Server variable: ".PadRight(Helper.paddCnt, ' ') + Helper.Server);

                    Helper.IniFile = Helper.GetXmlNodeValue(CredentialsNode.SelectSingleNode("IniFile"), "IniFile", true, string.Empty);
                    Helper.WriteLogMessage("INI variable: ".PadRight(Helper.paddCnt, ' ') + Helper.IniFile);

                    Helper.WrkFile = Helper.GetXmlNodeValue(CredentialsNode.SelectSingleNode("WrkFile"), "WrkFile", true, string.Empty);
                    Helper.WriteLogMessage("WRK variable: ".PadRight(Helper.paddCnt, ' ') + Helper.WrkFile);

                    //Process the ProcessOptions node
                    XmlNode ProcessOptionsNode = Helper.GetXmlNode(xmlDoc, "//DocumentServices/DocumentDetails/ProcessOptions", "ProcessOptions", true);
                    Helper.WriteLogMessage("Retrieved ProcessOptionsNode node");

                    this.ProcessPrint = Helper.GetXmlNodeValue(ProcessOptionsNode.SelectSingleNode("Print"), "Print", false, false);
                    Helper.WriteLogMessage("Print: ".PadRight(Helper.paddCnt, ' ') + this.ProcessPrint);

                    this.ProcessPreview = Helper.GetXmlNodeValue(ProcessOptionsNode.SelectSingleNode("Preview"), "Preview", false, false);
                    Helper.WriteLogMessage("Preview: ".PadRight(Helper.paddCnt, ' ') + this.ProcessPreview.ToString());

                    this.PreviewOnly = Helper.GetXmlNodeValue(ProcessOptionsNode.SelectSingleNode("PreviewOnly"), "PreviewOnly", false, false);
                    Helper.WriteLogMessage("PreviewOnly: ".PadRight(Helper.paddCnt, ' ') + this.PreviewOnly);

                    // Printers are read only when printing or previewing; otherwise the list stays
                    // empty.
                    if (this.ProcessPrint || this.ProcessPreview)
                    {
                        //Process the Printers node
                        XmlNode PrintersNode = Helper.GetXmlNode(xmlDoc, "//DocumentServices/DocumentDetails/ProcessOptions/Printers", "Printers", true);
                        Helper.WriteLogMessage("Retrieved PrintersNode node");

                        XmlNodeList xmlNodes = PrintersNode.SelectNodes("Printer");
                        Helper.WriteLogMessage("Printers count: ".PadRight(Helper.paddCnt, ' ') + xmlNodes.Count);

                        foreach (XmlNode Node in xmlNodes)
                        {
                            string PrinterName = Node.InnerText;

                            // TryParse sets its out value to 0 or false on failure, so the
                            // defaults of one copy and collation on are reapplied explicitly.
                            short Copies = 1;
                            if (Node.Attributes.GetNamedItem("Copies") != null)
                            {
                                if (!Int16.TryParse(Node.Attributes.GetNamedItem("Copies").Value, out Copies))
                                {
                                    Copies = 1;
                                }
                            }

                            bool Collate = true;
                            if (Node.Attributes.GetNamedItem("Collate") != null)
                            {
                                if (!bool.TryParse(Node.Attributes.GetNamedItem("Collate").Value, out Collate))
                                {
                                    Collate = true;
                                }
                            }
                            
                            this.Printers.Add(new sPrinter(PrinterName, Copies, Collate));
                            Helper.WriteLogMessage(String.Format("Print {0} copies to {1} with collation '{2}'", Copies, PrinterName, Collate));
                        }
                    }

                    this.ProcessEmail = Helper.GetXmlNodeValue(ProcessOptionsNode.SelectSingleNode("Email"), "Email", false, false);
                    Helper.WriteLogMessage("Email: ".PadRight(Helper.paddCnt, ' ') + this.ProcessEmail.ToString());
                    if (this.ProcessEmail)
                    {
                        this.EmailUsingCrystal = Helper.GetXmlNodeValue(ProcessOptionsNode.SelectSingleNode("EmailUsingCrystal"), "EmailUsingCrystal", false, false);
                        Helper.WriteLogMessage("Email using Crystal: ".PadRight(Helper.paddCnt, ' ') + this.EmailUsingCrystal.ToString());

                        this.EmailAddress = Helper.GetXmlNodeValue(ProcessOptionsNode.SelectSingleNode("EmailAddress"), "EmailAddress", this.ProcessEmail, string.Empty);
                        Helper.WriteLogMessage("Email address: ".PadRight(Helper.paddCnt, ' ') + this.EmailAddress);

                        this.EmailSubject = Helper.GetXmlNodeValue(ProcessOptionsNode.SelectSingleNode("EmailSubject"), "EmailSubject", false, string.Empty);
                        Helper.WriteLogMessage("Email subject: ".PadRight(Helper.paddCnt, ' ') + this.EmailSubject);

                        this.EmailUsingOther = Helper.GetXmlNodeValue(ProcessOptionsNode.SelectSingleNode("EmailUsingOther"), "EmailUsingOther", false, false);
                        Helper.WriteLogMessage("Email using 3rd party app: ".PadRight(Helper.paddCnt, ' ') + this.EmailUsingOther.ToString());

                        this.OtherApplication = Helper.GetXmlNodeValue(ProcessOptionsNode.SelectSingleNode("OtherApplication"), "OtherApplication", this.EmailUsingOther, string.Empty);
                        Helper.WriteLogMessage("3rd party application: ".PadRight(Helper.paddCnt, ' ') + this.OtherApplication);
                    }

                    this.ProcessFax = Helper.GetXmlNodeValue(ProcessOptionsNode.SelectSingleNode("Fax"), "Fax", false, false);
                    Helper.WriteLogMessage("Fax: ".PadRight(Helper.paddCnt, ' ') + this.ProcessFax.ToString());
                    if (this.ProcessFax)
                    {
                        this.FaxContact = Helper.GetXmlNodeValue(ProcessOptionsNode.SelectSingleNode("FaxContact"), "FaxContact", false, string.Empty);
                        Helper.WriteLogMessage("FaxContact: ".PadRight(Helper.paddCnt, ' ') + this.FaxContact);

                        this.FaxNumber = Helper.GetXmlNodeValue(ProcessOptionsNode.SelectSingleNode("FaxNumber"), "FaxNumber", false, string.Empty);
                        Helper.WriteLogMessage("FaxNumber: ".PadRight(Helper.paddCnt, ' ') + this.FaxNumber);
                    }

                    this.SubjectString = Helper.GetXmlNodeValue(ProcessOptionsNode.SelectSingleNode("CustomSubject"), "CustomSubject", false, string.Empty);
                    Helper.WriteLogMessage("CustomSubject: ".PadRight(Helper.paddCnt, ' ') + this.SubjectString);

                    this.PrintFileString = Helper.GetXmlNodeValue(ProcessOptionsNode.SelectSingleNode("CustomPrintFile"), "CustomPrintFile", false, string.Empty);
                    Helper.WriteLogMessage("CustomPrintFile: ".PadRight(Helper.paddCnt, ' ') + this.PrintFileString);

                    //Process the PrintFlagsNode node
                    string PrintFlags = Helper.GetXmlNodeValue(xmlDoc, "//DocumentServices/PrintFlags", "PrintFlags", false, string.Empty);
                    Helper.WriteLogMessage("Retrieved PrintFlagsNode node");

                    // Each pair of hex digits becomes one character, so a 12-digit value yields 6
                    // characters and an odd trailing digit is ignored. The text is split on
                    // semicolons with empty entries removed, giving encryption level, master
                    // password and user password in that order; because empties are dropped,
                    // decoded text "3;;B" yields two entries and B becomes the master password.
                    string PrintFlagString = String.Empty;
                    if (!String.IsNullOrEmpty(PrintFlags))
                    {
                        byte byteSpot;
                        int x = 0;
                        for (int i = 0; i < PrintFlags.Length / 2; i++)
                        {
                            byteSpot = byte.Parse(new String(new char[] { PrintFlags[x], PrintFlags[x + 1] }), System.Globalization.NumberStyles.HexNumber);
                            PrintFlagString += ((char)byteSpot).ToString();
                            x += 2;
                        }
                    }

                    char[] charSeparators = new char[] { ';' };
                    string[] aPrintFlags = PrintFlagString.Split(charSeparators, StringSplitOptions.RemoveEmptyEntries);

                    if (aPrintFlags.Length != 0)
                    {
                        // A non-numeric level leaves EncryptLevel at 0, since TryParse writes 0 on
                        // failure.
                        Int32.TryParse(aPrintFlags[0], out PdfEncrypt.EncryptLevel);

                        if (aPrintFlags.Length > 1)
                        {
                            PdfEncrypt.MasterPassword = aPrintFlags[1];
                        }
                        else
                        {
                            PdfEncrypt.MasterPassword = String.Empty;
                        }

                        if (aPrintFlags.Length > 2)
                        {
                            PdfEncrypt.UserPassword = aPrintFlags[2];
                        }
                        else
                        {
                            PdfEncrypt.UserPassword = String.Empty;
                        }
                    }

                    Helper.WriteLogMessage("PDF Encryption Level: ".PadRight(Helper.paddCnt, ' ') + PdfEncrypt.EncryptLevel);
                    // Only the presence of a password is logged, never its value.
                    if (!String.IsNullOrEmpty(PdfEncrypt.MasterPassword))
                    {
                        Helper.WriteLogMessage("PDF Encryption password supplied");
                    }

                    this.AllowChangeAttachType = Helper.GetXmlNodeValue(ProcessOptionsNode.SelectSingleNode("AllowChangeAttachFormat"), "AllowChangeAttachFormat", false, false);
                    Helper.WriteLogMessage("AllowChangeAttachFormat: ".PadRight(Helper.paddCnt, ' ') + this.AllowChangeAttachType.ToString());


                    this.UseSQLDriver = Helper.GetXmlNodeValue(xmlDoc, "//DocumentServices/UseSqlDriver", "UseSqlDriver", false, false);
                    Helper.WriteLogMessage("UseSQLDriver: ".PadRight(Helper.paddCnt, ' ') + this.UseSQLDriver.ToString());
                    if (this.UseSQLDriver)
                    {
                        this.ReportSavedForSql = Helper.GetXmlNodeValue(xmlDoc, "//DocumentServices/ReportSavedForSql", "ReportSavedForSql", false, false);
                        Helper.WriteLogMessage("ReportSavedForSql: ".PadRight(Helper.paddCnt, ' ') + this.ReportSavedForSql.ToString());

                        XmlNode SrsOptimization = Helper.GetXmlNode(xmlDoc, "//DocumentServices/SRSOptimization", "SRSOptimization", false);
                        this.SQLConnectionMethod = Helper.GetXmlNodeValue(SrsOptimization.SelectSingleNode("ConnnectionMethod"), "ConnnectionMethod", false, 0);
                        this.SQLAuthenticationMethod = Helper.GetXmlNodeValue(SrsOptimization.SelectSingleNode("Authentication"), "Authentication", false, 0);

                        // Authentication code 2 selects integrated security for the SQL calls.
                        this.SQLWindowIntergratedSecurity = (this.SQLAuthenticationMethod == 2);

                        this.SQLServerName = Helper.GetXmlNodeValue(SrsOptimization.SelectSingleNode("SQLServerName"), "SQLServerName", false, string.Empty);
                        this.SRSDatabaseName = Helper.GetXmlNodeValue(SrsOptimization.SelectSingleNode("DatabaseName"), "DatabaseName", false, string.Empty);
                        this.ConnectionString = Helper.GetXmlNodeValue(SrsOptimization.SelectSingleNode("ConnectionString"), "ConnectionString", false, string.Empty);
                        this.SQLDSNName = Helper.GetXmlNodeValue(SrsOptimization.SelectSingleNode("DSNName"), "DSNName", false, string.Empty);
                        this.SQLUserName = Helper.GetXmlNodeValue(SrsOptimization.SelectSingleNode("UserId"), "UserId", false, string.Empty);
                        this.SQLPassword = Helper.GetXmlNodeValue(SrsOptimization.SelectSingleNode("Password"), "Password", false, string.Empty);

                        // e.g. "Company1_SRS" gives "Company1"; every occurrence of "_SRS" is
                        // removed.
                        this.DatabaseName = this.SRSDatabaseName.Replace("_SRS", "");

                        // Document requests take joins from SqlTableJoins; report requests take
                        // them from ReportControlFile below.
                        if (!Helper.PrintReport)
                            this.TableJoins = Helper.GetXmlNodeValue(xmlDoc.SelectSingleNode("//DocumentServices/SqlTableJoins"), "SqlTableJoins", false, String.Empty);

                    }

                    if (Helper.PrintReport)
                    {
                        this.ReportPaperSize = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("ReportPageSize"), "ReportPageSize", false, 2);

                        // ReportControlFile holds XML text rather than a path, so it is loaded
                        // with LoadXml.
                        string ReportControlFile = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("ReportControlFile"), "ReportControlFile", false, string.Empty);
                        if (!String.IsNullOrEmpty(ReportControlFile))
                        {
                            XmlDocument xdReportControl = new XmlDocument();
                            xdReportControl.LoadXml(ReportControlFile);
                            if (xdReportControl.SelectSingleNode("//ReportControl/TableJoins") != null)
                            {
                                // OuterXml keeps the TableJoins element itself, which
                                // CreateDocumentFile later finds with //TableJoins.
                                this.TableJoins = Helper.GetXmlNode(xdReportControl, "//ReportControl/TableJoins", "TableJoins", false).OuterXml;
                            }
                        }


                        // A new document is made on every report request and left empty when
                        // ReportCOMPRF is blank.
                        this.XmlCOMPRF = new XmlDocument();
                        string COMPRFDoc = Helper.GetXmlNodeValue(DocumentDetailsNode.SelectSingleNode("ReportCOMPRF"), "ReportCOMPRF", false, string.Empty);
                        if (!String.IsNullOrEmpty(COMPRFDoc))
                        {
                            this.XmlCOMPRF.LoadXml(COMPRFDoc);
                        }
                    }
                }

                // Cloud email settings are taken only when an MSOffice365 node exists; the
                // GoogleDocs flag is checked inside this test, so it needs that node as well.
                XmlNode OfficeIntegration = Helper.GetXmlNode(xmlDoc, "//DocumentServices/BELMEVELOfficeIntegration/MSOffice365", "MSOffice365", false);
                if (OfficeIntegration != null)
                {
                    DraroVik.EmailExport.CloudEmail.xnCloudSettings = Helper.GetXmlNode(xmlDoc, "//DocumentServices/BELMEVELOfficeIntegration", "BELMEVELOfficeIntegration", false);
                    if (xmlDoc.DocumentElement.SelectSingleNode("BELMEVELOfficeIntegration/MSOffice365") != null)
                    {
                        DraroVik.EmailExport.CloudEmail.IsOffice365 = true;
                    }
                    if (xmlDoc.DocumentElement.SelectSingleNode("BELMEVELOfficeIntegration/BELMEVELGoogleDocs") != null)
                    {
                        DraroVik.EmailExport.CloudEmail.IsGoogleDocs = true;
                    }
                }

            }
            catch
            {
                throw;
            }
            finally
            {
                // Deleting the request file in finally consumes it even when parsing throws, so
                // each request file can be processed only once.
                xmlDoc = null;
                File.Delete(XmlInput);
            }
        }

        /// <summary>
        /// Prints the working document to every printer from the request.
        /// </summary>
        private void PrintDocument()
        {
            try
            {
                this.PrintDocument(this._ReportDocument, this.Printers);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Prints the working document to the single printer, copy count and collation chosen in a
        /// dialog.
        /// </summary>
        private void PrintDocument(string _PrinterName, short _Copies, bool _Collate)
        {
            try
            {
                List<sPrinter> PrintToPrinter = new List<sPrinter>();
                PrintToPrinter.Add(new sPrinter(_PrinterName, _Copies, _Collate));
                this.PrintDocument(this._ReportDocument, PrintToPrinter);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Prints to each printer entry in order: blank names and "{No Printer}" (any case) are
        /// skipped, "{Crystal printer}" prints to the report's own printer, and any other name goes
        /// through SRS_Print_Library.PrintToPDFprinter with matching PrinterSettings, falling back
        /// to ReportDocument.PrintToPrinter if that throws. When the file named by
        /// bypassPDFPrinterconst exists in the current directory the direct print is used and its
        /// errors propagate.
        /// </summary>
        private void PrintDocument(ReportDocument printDocument, List<sPrinter> PrintersToUse)
        {
            bool NoPdfPrinting = false;

            try
            {
                if (File.Exists(Path.Combine(Environment.CurrentDirectory, bypassPDFPrinterconst)))
                {
                    NoPdfPrinting = true;
                }

                Helper.WriteLogMessage("DraroVik.PreviewControl.PrintDocument");
                for (int x = 0; x < PrintersToUse.Count; x++)
                {
                    if (!String.IsNullOrEmpty(PrintersToUse[x].Name))
                    {
                        if (String.Compare(PrintersToUse[x].Name, "{No Printer}", true) == 0)
                        {
                            Helper.WriteLogMessage("  Ignoring printer: " + PrintersToUse[x].Name);
                            continue;
                        }

                        Helper.WriteLogMessage("   Printing to printer: " + PrintersToUse[x].Name);
                        Helper.WriteLogMessage("   Printing copies    : " + PrintersToUse[x].Copies);
                        Helper.WriteLogMessage("   Printing collated  : " + PrintersToUse[x].Collate.ToString());

                        // Fresh page and printer settings for each entry, so one printer's choices
                        // never carry into the next.
                        PageSettings ps = new PageSettings();
                        PrinterSettings prs = new PrinterSettings();

                        {
                            if (String.Compare(PrintersToUse[x].Name, "{Crystal printer}", true) == 0)
                            {
                                // Start and end page 0 print all pages, with collation off and the
                                // entry's copy count.
                                printDocument.PrintToPrinter(PrintersToUse[x].Copies, false, 0, 0);
                            }
                            else
                            {
                                prs.PrinterName = PrintersToUse[x].Name;
                                prs.Copies = PrintersToUse[x].Copies;
                                prs.Collate = PrintersToUse[x].Collate;
                                prs.PrintRange = PrintRange.AllPages;

                                try
                                {
                                    ISCDReportClientDocument rptClientDoc = printDocument.ReportClientDocument;

                                    Helper.WriteLogMessage("   PS.PrinterNam: " + prs.PrinterName);
                                    Helper.WriteLogMessage("   PS.Copies    : " + prs.Copies);
                                    Helper.WriteLogMessage("   PS.Collate   : " + prs.Collate.ToString());

                                    if (NoPdfPrinting)
                                    {
                                        Helper.WriteLogMessage("'SYSPROMA_NoPdfDocumentPrinting.txt' found, printToPdfprinter bypassed.");
                                        printDocument.PrintToPrinter(prs, ps, false);
                                    }
                                    else
                                    {
                                        SRS_Print_Library oSrsPrt = new SRS_Print_Library();
                                        oSrsPrt.PrintToPDFprinter(prs, printDocument, rptClientDoc);
                                    }
                                }
                                catch (System.Exception ex)
                                {
                                    // The direct print is the retry after PrintToPDFprinter fails;
                                    // when the bypass file caused the direct print, its error is
                                    // rethrown instead.
                                    if (!NoPdfPrinting)
                                    {
                                        Helper.WriteLogMessage("   Printing to PrintToPDFprinter failed with: " + ex.Message);
                                        printDocument.PrintToPrinter(prs, ps, false);
                                    }
                                    else
                                    {
                                        throw;
                                    }
                                }
                            }
                        }
                    }
                }

                Helper.WriteLogMessage("   Document print complete");
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Sets the working directory back to CurrentPath when it differs, logging the directory
        /// before and after; it does nothing before any StoreCurrentLocation call. The comparison
        /// is ordinal and case-sensitive, so "C:\App" and "c:\app" count as different and cause a
        /// reset.
        /// </summary>
        private void RestoreCurrentLocation()
        {
            try
            {

                Helper.WriteLogMessage("Restoring location");
                string CurrentPath = Environment.CurrentDirectory;
                Helper.WriteLogMessage("CurrentPath:  " + CurrentPath);

                if (String.IsNullOrEmpty(this.CurrentPath)) { return; }

                if (String.Compare(CurrentPath, this.CurrentPath) != 0)
                {
                    Directory.SetCurrentDirectory(this.CurrentPath);
                    CurrentPath = Environment.CurrentDirectory;
                    Helper.WriteLogMessage("CurrentPath:  " + CurrentPath);
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Parents the viewer on the RPT tab page or directly on the control, fills and shows it,
        /// then loads ArchiveRPTFileName into a new preview document.
        /// </summary>
        private void SetArchiveViewerRPT(bool AddToTabControl)
        {
            try
            {
                Helper.WriteLogMessage("DraroVik.PreviewControl.SetArchiveViewerRPT");
                if (AddToTabControl)
                {
                    this.tpRPT.Controls.Add(this.crvPreview);
                }
                else
                {
                    this.Controls.Add(this.crvPreview);
                }

                this.crvPreview.Dock = DockStyle.Fill;
                this.crvPreview.Visible = true;

                Helper.WriteLogMessage("Previewing archived document");
                this.ShowReportInPreview(this.ArchiveRPTFileName);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Parents the browser on the PDF tab page or directly on the control, fills and shows it,
        /// and navigates it to ArchivePDFFileName.
        /// </summary>
        private void SetArchiveViewerPDF(bool AddToTabControl)
        {
            try
            {
                Helper.WriteLogMessage("DraroVik.PreviewControl.SetArchiveViewerPDF");
                if (AddToTabControl)
                {
                    this.tpPDF.Controls.Add(this.webPreview);
                }
                else
                {
                    this.Controls.Add(this.webPreview);
                }

                this.webPreview.Dock = DockStyle.Fill;
                this.webPreview.Visible = true;

                this.webPreview.Navigate(this.ArchivePDFFileName);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Copies Printers into a new PreviewPrinters list, then either clears the viewer for an
        /// empty path or closes any previous preview document and shows the report loaded from
        /// ReportPath. The elements are structs, so the copy is independent of later changes to
        /// Printers.
        /// </summary>
        private void ShowReportInPreview(string ReportPath)
        {
            try
            {
                Helper.WriteLogMessage("DraroVik.PreviewControl.ShowReportInPreview");
                
                this.PreviewPrinters = new List<sPrinter>();
                if (this.Printers != null)
                {
                    for (int x = 0; x < this.Printers.Count; x++)
                    {
                        this.PreviewPrinters.Add(this.Printers[x]);
                    }
                }

                // An empty path only detaches the viewer; an open preview document stays open
                // until the next load or unload.
                if (String.IsNullOrEmpty(ReportPath))
                {
                    this.crvPreview.ReportSource = null;
                }
                else
                {
                    // The previous preview document is released before its replacement is created,
                    // so only one stays open.
                    this.ClosePreviewReportDocument();
                    this._PreviewReportDocument = new ReportDocument();
                    this._PreviewReportDocument.Load(ReportPath, OpenReportMethod.OpenReportByDefault);
                    this.crvPreview.ReportSource = this._PreviewReportDocument;
                }

                Helper.WriteLogMessage("Report source set to: " + (String.IsNullOrEmpty(ReportPath) ? "Nothing" : ReportPath));
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Records the current working directory in CurrentPath, overwriting any earlier value.
        /// </summary>
        private void StoreCurrentLocation()
        {
            try
            {
                Helper.WriteLogMessage("Storing current location");
                this.CurrentPath = Environment.CurrentDirectory;
                Helper.WriteLogMessage("CurrentPath:  " + this.CurrentPath);
            }
            catch (System.Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Runs the Crystal and Java checks once per instance. RunTimeCheckDone is set before the
        /// checks, so if one throws, RunTimeValid stays false and every later call throws the
        /// runtime-missing error without checking again.
        /// </summary>
        private void CheckRuntime()
        {
            try
            {
                if (this.RunTimeCheckDone)
                {
                    if (!this.RunTimeValid)
                    {
                        throw new InvalidProgramException("The Crystal Runtime for BELMEVEL Reporting Services has not been installed. Please ensure BELMEVEL Reporting Services has been installed.");
                    }
                    return;
                }

                this.RunTimeCheckDone = true;

                this.CheckIfCR2013RuntimeIsInstalled();
                this.CheckJavaRuntimeInstalled();
                // Both runtimes must be present for later calls to proceed.
                this.RunTimeValid = this.CR2013Valid && this.JavaValid;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Loads the strong-named Crystal Reports engine assembly; only a FileNotFoundException
        /// becomes the runtime-missing error, other load errors propagate unchanged, and
        /// CR2013Valid turns true only after a successful load.
        /// </summary>
        private void CheckIfCR2013RuntimeIsInstalled()
        {
            this.CR2013Valid = false;
            try
            {
                System.Reflection.Assembly.Load("CrystalDecisions.CrystalReports.Engine, Version=13.0.2000.0, Culture=neutral,PublicKeyToken=692fbea5521e1304");
                this.CR2013Valid = true;
            }
            catch (FileNotFoundException)
            {
                throw new InvalidProgramException("The Crystal Runtime for BELMEVEL Reporting Services has not been installed. Please ensure BELMEVEL Reporting Services has been installed.");
            }
        }

        /// <summary>
        /// Treats Java as present when either JavaSoft registry key exists under
        /// HKEY_LOCAL_MACHINE; the key found is closed at once, since only its existence matters.
        /// </summary>
        private void CheckJavaRuntimeInstalled()
        {
            this.JavaValid = false;

            try
            {
                Microsoft.Win32.RegistryKey rKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\JavaSoft\Java Web Start");
                if (rKey == null)
                {
                    rKey = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(@"Software\JavaSoft\Prefs");
                }

                if (rKey == null)
                {
                    throw new InvalidProgramException("The Java Runtime for BELMEVEL Reporting Services has not been installed. Please ensure BELMEVEL Reporting Services has been installed.");
                }

                rKey.Close();
                this.JavaValid = true;
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region Types

        /// <summary>
        /// Printer target holding name, copy count and collation; as a struct it is copied by value
        /// into each list that holds it.
        /// </summary>
        private struct sPrinter
        {
            internal string Name;
            internal short Copies;
            internal bool Collate;

            internal sPrinter(string name, short copies, bool collate)
            {
                Name = name;
                Copies = copies;
                Collate = collate;
            }
        }

        #endregion
    }

}
