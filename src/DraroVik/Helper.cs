/*
 * Collects shared state and static helpers for the document-printing program: logging to Trace and
 * an optional log file, typed reads of XML node text and attributes, export of a Crystal Reports
 * document to a temp file, and hand-off of email requests. An email starts from a ReportDocument,
 * goes through ExportPreviewDocument, which writes the file into the temp folder, and then into
 * the nine-argument SendEmail. That method wraps recipients, subject and attachments in an XML
 * request and either passes it to the cloud sender or saves it as Email.xml and starts the client
 * chosen by getEmailClientName. Static fields hold settings for the whole process.
 * currentDomain_AssemblyResolve can serve the domain's AssemblyResolve event to load one library
 * from a subfolder.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;
using System.Reflection;
using System.Xml;
using System.IO;
using System.Text;
using System.Data.SqlClient;
using System.Diagnostics;
using Microsoft.Win32;
using System.Data;
using CrystalDecisions.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;
using SYSPROMA_SRS;

namespace DraroVik
{
    static class Helper
    {
        #region Private Properties
        /// <summary>
        /// Explicit values start at 1, so a default CallType of 0 matches no member.
        /// </summary>
        internal enum CallType { CreateDocument = 1, NewDocument = 2, PreviewReport = 3, PreviewFromArchive = 4 };
        #endregion


        #region Internal Properties

        internal static bool ClientServer;
        internal static bool PrintReport;
        internal static bool PrintCoverSheet;
        internal static string CompanyId;
        internal static string IniFile;
        internal static string IpAddress;
        internal static string LanguageCode;
        internal static string PortNumber;
        internal static string Server;
        internal static string UserCode;
        internal static string UserLoginCode;
        internal static string WrkFile;
        internal static bool CoUsesEmailClient;

        internal static bool AskForPrinter = false;

        /// <summary>
        /// Width that log labels are padded to with PadRight so the values after them line up;
        /// "Saved current folder: " has 22 characters and gets 13 spaces.
        /// </summary>
        internal static readonly int paddCnt = 35;
        /// <summary>
        /// When empty, WriteLogMessage sends messages only to Trace and writes no file.
        /// </summary>
        internal static string LogFile = string.Empty;
        internal static string[] ReportSubreports = null;

        internal static CallType callType;
        /// <summary>
        /// Captured at type initialisation; currentDomain_AssemblyResolve matches the
        /// ResolveEventHandler signature, so it can be attached to this domain's AssemblyResolve
        /// event.
        /// </summary>
        internal static AppDomain currentDomain = AppDomain.CurrentDomain;

        internal const string extRpt = ".rpt";
        internal const string extPdf = ".pdf";
        internal const string extHtm = ".html";
        internal const string extXls = ".xls";
        internal const string extRtf = ".rtf";


        #endregion

        #region Internal Methods

        /// <summary>
        /// Writes each message to Trace with a fixed prefix and, when LogFile is set, appends a
        /// line to that file; every failure, such as a locked or missing log file folder, is
        /// swallowed so logging never stops the caller.
        /// </summary>
        internal static void WriteLogMessage(string LogMessage)
        {
            try
            {
                Trace.WriteLine("SYSPROMA_DocumentPrinting -  " + LogMessage);

                if (string.IsNullOrEmpty(LogFile) == false)
                {
                    // A line holds the day/month/year and 24-hour time, then " - " and the message
                    // with trailing whitespace removed; an empty message leaves only the timestamp
                    // and spaces, and a null one throws at TrimEnd, so nothing reaches the file
                    // after the Trace line.
                    string logDetail = DateTime.Now.ToString("dd/MM/yyyy - HH:mm:ss") + " "
                        + (string.IsNullOrEmpty(LogMessage) ? string.Empty : "-")
                        + " " + LogMessage.TrimEnd();

                    // Opening and disposing the writer on each call keeps the log file closed
                    // between messages.
                    using (StreamWriter fileStream = new StreamWriter(LogFile, true)) // append to log file
                    {
                        fileStream.WriteLine(logDetail);
                    }
                }
            }
            catch (Exception) { }   // just ignore
        }

        /// <summary>
        /// Returns the text as given; the email form passes its captions and error messages through
        /// it.
        /// </summary>
        internal static string GetTranslation(string StringToTranslate, bool StripAmpersand)
        {
            try
            {
                return StringToTranslate;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Returns the first node matching the XPath NodePath; a missing node throws with NodeName
        /// in the message when FailIfNull is set, and otherwise yields null. The query runs twice,
        /// once to test and once to return.
        /// </summary>
        internal static XmlNode GetXmlNode(XmlDocument xmlDoc, string NodePath, string NodeName, bool FailIfNull)
        {
            try
            {
                if (xmlDoc.SelectSingleNode(NodePath) == null)
                {
                    if (FailIfNull)
                        throw new Exception(string.Format("Invalid XML document.  '{0}' value is missing.", NodeName));
                    else
                        return null;
                }

                return xmlDoc.SelectSingleNode(NodePath);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Reads the trimmed inner text of the first node at NodePath and removes a CDATA wrapper;
        /// a missing node throws when FailIfNull is set, else returns DefaultValue. A present but
        /// empty node yields an empty string, not the default.
        /// </summary>
        internal static string GetXmlNodeValue(XmlDocument xmlDoc, string NodePath, string NodeName, bool FailIfNull, string DefaultValue)
        {
            string retValue = string.Empty;

            try
            {
                XmlNode aNode = xmlDoc.SelectSingleNode(NodePath);

                if (aNode == null && FailIfNull)
                    throw new Exception(string.Format("Invalid XML document.  '{0}' value is missing.", NodeName));

                // Example: text " <![CDATA[abc]]> " is trimmed to 15 characters, and StripCDATA
                // keeps the 3 between the markers, giving "abc".
                retValue = (aNode == null) ? DefaultValue : StripCDATA(aNode.InnerText.Trim());
            }
            catch (Exception)
            {
                throw;
            }

            return retValue;
        }

        /// <summary>
        /// Boolean form of the read: empty text counts as false, and other text must be accepted by
        /// bool.Parse, so "True" or "false" work but "1" or "yes" throw FormatException.
        /// </summary>
        internal static bool GetXmlNodeValue(XmlDocument xmlDoc, string NodePath, string NodeName, bool FailIfNull, bool DefaultValue)
        {
            bool retValue = false;
            string work = string.Empty;

            try
            {
                XmlNode aNode = xmlDoc.SelectSingleNode(NodePath);

                if (aNode == null)
                {
                    if (FailIfNull)
                        throw new Exception(string.Format("Invalid XML document.  '{0}' value is missing.", NodeName));
                    else
                        retValue = DefaultValue;
                }
                else
                {
                    work = StripCDATA(aNode.InnerText.Trim());
                    retValue = bool.Parse(string.IsNullOrEmpty(work) ? "false" : work);
                }

            }
            catch (Exception)
            {
                throw;
            }

            return retValue;
        }

        /// <summary>
        /// Same as the string read by path, but on a node the caller has already selected; a null
        /// node is treated as missing.
        /// </summary>
        internal static string GetXmlNodeValue(XmlNode aNode, string NodeName, bool FailIfNull, string DefaultValue)
        {
            string retValue = string.Empty;

            try
            {
                if (aNode == null && FailIfNull)
                    throw new Exception(string.Format("Invalid XML document.  '{0}' value is missing.", NodeName));

                retValue = (aNode == null) ? DefaultValue : StripCDATA(aNode.InnerText.Trim());
            }
            catch (Exception)
            {
                throw;
            }

            return retValue;
        }

        /// <summary>
        /// Boolean read on an already selected node; a null node gives DefaultValue or throws, and
        /// empty text gives false.
        /// </summary>
        internal static bool GetXmlNodeValue(XmlNode aNode, string NodeName, bool FailIfNull, bool DefaultValue)
        {
            bool retValue = false;
            string work = string.Empty;

            try
            {
                if (aNode == null)
                {
                    if (FailIfNull)
                        throw new Exception(string.Format("Invalid XML document.  '{0}' value is missing.", NodeName));
                }
                else
                    work = StripCDATA(aNode.InnerText.Trim());

                retValue = (aNode == null) ? DefaultValue : bool.Parse(string.IsNullOrEmpty(work) ? "false" : work);
            }
            catch (Exception)
            {
                throw;
            }

            return retValue;
        }

        /// <summary>
        /// Integer read on a selected node; unlike the boolean reads, empty or non-numeric text has
        /// no fallback and int.Parse throws FormatException, and a value beyond the Int32 range
        /// throws OverflowException.
        /// </summary>
        internal static int GetXmlNodeValue(XmlNode aNode, string NodeName, bool FailIfNull, int DefaultValue)
        {
            int retValue = 0;
            string work = string.Empty;

            try
            {
                if (aNode == null)
                {
                    if (FailIfNull)
                        throw new Exception(string.Format("Invalid XML document.  '{0}' value is missing.", NodeName));
                }
                else
                    work = StripCDATA(aNode.InnerText.Trim());

                retValue = (aNode == null) ? DefaultValue : int.Parse(work);
            }
            catch (Exception)
            {
                throw;
            }

            return retValue;
        }

        /// <summary>
        /// Integer attribute read: a null node or an absent attribute counts as missing and the
        /// error names AttrName; the trimmed value goes to int.Parse, so " 42 " gives 42 and an
        /// empty value throws.
        /// </summary>
        internal static int GetXmlAttrValue(XmlNode aNode, string AttrName, bool FailIfNull, int DefaultValue)
        {
            int retValue = 0;

            try
            {
                XmlNode attrNode = (aNode == null) ? null : aNode.Attributes.GetNamedItem(AttrName);
                if (attrNode == null && FailIfNull)
                    throw new Exception(string.Format("Invalid XML document.  '{0}' value is missing.", AttrName));

                retValue = (attrNode == null) ? DefaultValue : int.Parse(attrNode.Value.Trim());
            }
            catch (Exception)
            {
                throw;
            }

            return retValue;
        }

        /// <summary>
        /// String attribute read; the value is trimmed, but unlike node text no CDATA wrapper is
        /// removed. An attribute present with an empty value returns an empty string rather than
        /// DefaultValue.
        /// </summary>
        internal static string GetXmlAttrValue(XmlNode aNode, string AttrName, bool FailIfNull, string DefaultValue)
        {
            string retValue = string.Empty;

            try
            {
                XmlNode attrNode = (aNode == null) ? null : aNode.Attributes.GetNamedItem(AttrName);
                if (attrNode == null && FailIfNull)
                    throw new Exception(string.Format("Invalid XML document.  '{0}' value is missing.", AttrName));

                retValue = (attrNode == null) ? DefaultValue : attrNode.Value.Trim();
            }
            catch (Exception)
            {
                throw;
            }

            return retValue;
        }

        /// <summary>
        /// Boolean attribute read with the same empty-means-false rule as the node reads.
        /// </summary>
        internal static bool GetXmlAttrValue(XmlNode aNode, string AttrName, bool FailIfNull, bool DefaultValue)
        {
            string work = string.Empty;
            bool retValue = false;

            try
            {
                XmlNode attrNode = (aNode == null) ? null : aNode.Attributes.GetNamedItem(AttrName);
                if (attrNode == null)
                {
                    if (FailIfNull)
                        throw new Exception(string.Format("Invalid XML document.  '{0}' value is missing.", AttrName));
                }
                else
                    work = attrNode.Value.Trim();

                retValue = (attrNode == null) ? DefaultValue : bool.Parse(string.IsNullOrEmpty(work) ? "false" : work);
            }
            catch (Exception)
            {
                throw;
            }

            return retValue;
        }

        /// <summary>
        /// Chooses the executable that receives the email request: a UserEmailClient.exe in the
        /// startup folder wins; otherwise the bundled client is used, in its 64-bit build when the
        /// registry reports x64 bitness. Only the first file's existence is checked.
        /// </summary>
        internal static string getEmailClientName()
        {
            RegistryKey outlookKey = null;
            try
            {
                string appDir = Application.StartupPath;

                string filename = Path.Combine(appDir, "UserEmailClient.exe");
                if (File.Exists(filename) == false)
                {
                    filename = Path.Combine(appDir, "BELMEVELEmailClient.exe");

                    // MS Outlook 2010
                    outlookKey = Registry.LocalMachine.OpenSubKey("Software\\Microsoft\\Office\\14.0\\Outlook");
                    // A missing key leaves the 32-bit client; a value whose name starts with
                    // "bitness", ignoring case, and whose data is "x64" switches to the 64-bit
                    // file.
                    if (outlookKey != null)
                    {
                        foreach (string name in outlookKey.GetValueNames())
                        {
                            if (name.Length >= 7 && string.Compare(name.Substring(0, 7), "bitness", true) == 0 && string.Compare(outlookKey.GetValue(name).ToString(), "x64", true) == 0)
                            {
                                filename = Path.Combine(appDir, "BELMEVELEmailClient64.exe");
                            }
                        }
                    }

                }
                return filename;
            }
            catch (Exception)
            {
                throw;
            }
            finally
            {
                // Closes the registry key on both success and failure.
                if (outlookKey != null)
                {
                    outlookKey.Close();
                    outlookKey = null;
                }
            }
        }

        /// <summary>
        /// Copies an existing file into the temp folder, under its own name or under CustomFileName
        /// with invalid characters replaced and the source extension kept, then requests a shown
        /// email with that copy attached. Example: "Inv:01" with C:\out\doc.pdf becomes Inv_01.pdf
        /// in the temp folder, overwriting any older file of that name.
        /// </summary>
        internal static void SendEmail(string msgTo, string msgAttachment, string msgSubject, string CustomFileName)
        {
            try
            {
                string destinationExport = string.Empty;
                if (string.IsNullOrEmpty(CustomFileName) == true)
                    destinationExport = Path.Combine(Path.GetTempPath(), Path.GetFileName(msgAttachment));
                else
                {
                    CustomFileName = GetValidFileName(CustomFileName);
                    destinationExport = Path.Combine(Path.GetTempPath(), CustomFileName + Path.GetExtension(msgAttachment));
                }

                File.Copy(msgAttachment, destinationExport, true);
                SendEmail(string.Empty, msgTo, string.Empty, string.Empty, msgSubject, string.Empty, new[] { destinationExport }, false, true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Exports EmailDoc as PDF through ExportPreviewDocument (index 1, so the file also passes
        /// through PdfEncrypt), optionally renames it to the cleaned custom name, and requests a
        /// shown email to EmailTo with CustomSubject.
        /// </summary>
        internal static void SendEmail(ReportDocument EmailDoc, string EmailTo, string DocumentType, string DocumentKey, string CustomFile, string CustomSubject)
        {
            try
            {
                string exportFile = ExportPreviewDocument(DocumentKey, DocumentType, 1, EmailDoc);

                if (string.IsNullOrEmpty(CustomFile) == false)
                {
                    CustomFile = GetValidFileName(CustomFile);

                    string directory = Path.GetDirectoryName(exportFile);
                    string extension = Path.GetExtension(exportFile);

                    string newName = Path.Combine(directory, CustomFile + extension);
                    // File.Move fails when the target exists, so a file left by an earlier send
                    // with the same name is deleted first.
                    if (File.Exists(newName))
                        File.Delete(newName);

                    File.Move(exportFile, newName);
                    exportFile = newName;
                }

                WriteLogMessage("Export filename: " + exportFile);
                SendEmail(string.Empty, EmailTo, string.Empty, string.Empty, CustomSubject, string.Empty, new[] { exportFile }, true, true);
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Builds an XML request holding To, CC, subject, body and attachment paths, then either
        /// hands the text to EmailExport.CloudEmail or saves it and starts the client program,
        /// which is not waited for.
        /// </summary>
        internal static void SendEmail(string msgFrom, string msgTo, string msgCC, string mdgBcc, string msgSubject, string msgBody, string[] msgAttachments, bool attachByVal, bool ShowMailItem)
        {
            string currentDir = string.Empty;
            StringBuilder builder = null;
            try
            {
                Helper.WriteLogMessage("DraroVik.Helper.SendMail");

                // Ensure that we don't have trailing ; at the end of email addresses
                string correctTo = string.Empty;
                // Only one trailing semicolon is removed: "a;b;" becomes "a;b", while "a;b;;"
                // becomes "a;b;".
                if (msgTo.EndsWith(";"))
                    correctTo = msgTo.Substring(0, msgTo.LastIndexOf(';'));
                else
                    correctTo = msgTo;

                string correctCC = string.Empty;
                if (msgCC.EndsWith(";"))
                    correctCC = msgCC.Substring(0, msgCC.LastIndexOf(';'));
                else
                    correctCC = msgCC;

                // Every value goes inside a CDATA section, so characters such as & and < in
                // addresses, subjects or paths need no escaping; Show is written as "True" or
                // "False".
                builder = new StringBuilder();
                builder.Append("<?xml version=\"1.0\" encoding=\"Windows-1252\"?>");
                builder.Append("<OutLook><EmailItems><EmailItem Show='" + ShowMailItem.ToString() + "'>");
                builder.Append("<To><![CDATA[" + correctTo + "]]></To>");
                builder.Append("<CC><![CDATA[" + correctCC + "]]></CC>");
                builder.Append("<Bcc />");
                builder.Append("<Subject><![CDATA[" + msgSubject + "]]></Subject>");
                builder.Append("<Body><![CDATA[" + msgBody + "]]></Body>");
                builder.Append("<Attachments>");
                foreach (string attachment in msgAttachments)
                    builder.Append("<Attachment><![CDATA[" + attachment + "]]></Attachment>");
                builder.Append("</Attachments>");
                builder.Append("</EmailItem></EmailItems></OutLook>");

                // Captured only once the request is built; the finally that restores it belongs to
                // the sending block, so a failure while building leaves the directory untouched.
                currentDir = Directory.GetCurrentDirectory();
            }
            catch (Exception)
            {
                throw;
            }

            try
            {
                // Cloud mode receives the raw XML text; otherwise LoadXml parses it, which rejects
                // a malformed request before anything is saved.
                if (EmailExport.CloudEmail.IsOffice365 || EmailExport.CloudEmail.IsGoogleDocs)
                {
                    EmailExport.CloudEmail.SendEmailViaCloud(builder.ToString());
                }
                else
                {
                    XmlDocument xmldoc = new XmlDocument();
                    xmldoc.LoadXml(builder.ToString());
                    // The file name is fixed, so each request overwrites the previous Email.xml in
                    // the temp folder.
                    xmldoc.Save(Path.GetTempPath() + @"Email.xml");

                    // The path is quoted because the temp folder path can contain spaces.
                    Process.Start(new ProcessStartInfo(Helper.getEmailClientName(), "\"" + Path.GetTempPath() + @"Email.xml" + "\""));
                }
            }
            catch
            {
                throw;
            }
            finally
            {
                // Restores the working directory captured before sending, whether or not sending
                // failed.
                Directory.SetCurrentDirectory(currentDir);
                currentDir = null;
            }
        }


        /// <summary>
        /// Passes EmailingPDF as false, so the report document is always exported rather than an
        /// existing file copied.
        /// </summary>
        internal static string ExportPreviewDocument(string DocumentKey, string DocumentType, int SelectedIndex, ReportDocument emailDoc)
        {
            string emailDocFile = string.Empty;
            try
            {
                emailDocFile = ExportPreviewDocument(false, DocumentKey, DocumentType, string.Empty, SelectedIndex, emailDoc);
            }
            catch
            {
                throw;
            }

            return emailDocFile;
        }

        /// <summary>
        /// Returns the path of a file in the temp folder ready to attach. With EmailingPDF set, the
        /// existing emailDocFile is copied there under a cleaned name and the report arguments are
        /// not read; otherwise emailDoc is exported in the format chosen by SelectedIndex.
        /// </summary>
        internal static string ExportPreviewDocument(bool EmailingPDF, string DocumentKey, string DocumentType, string emailDocFile, int SelectedIndex, ReportDocument emailDoc)
        {
            try
            {
                string destinationExport = string.Empty;
                if (EmailingPDF)
                {
                    destinationExport = Path.Combine(Path.GetTempPath(), GetValidFileName(Path.GetFileName(emailDocFile)));
                    File.Copy(emailDocFile, destinationExport, true);
                }
                else
                {
                    // Example: type "Sales/Invoice" and key "000123" give "Sales
                    // Invoice_000123.rpt", and index 1 then changes the extension to .pdf; an
                    // empty key drops the underscore part.
                    string documentName = DocumentType.Replace('/', ' ');
                    if (string.IsNullOrEmpty(DocumentKey))
                        documentName += extRpt;
                    else
                        documentName += "_" + DocumentKey + extRpt;

                    documentName = GetValidFileName(documentName);

                    destinationExport = Path.Combine(Path.GetTempPath(), documentName);
                    ExportFormatType eft = ExportFormatType.CrystalReport;
                    // Indexes follow the order of the format list in the email form; any other
                    // value keeps the .rpt name and the Crystal Reports format.
                    switch (SelectedIndex)
                    {
                        case 0: // Crystal Report (rpt)
                            eft = ExportFormatType.CrystalReport;
                            break;
                        case 1: // Adobe Acrobat (pdf)
                            destinationExport = Path.ChangeExtension(destinationExport, extPdf);
                            eft = ExportFormatType.PortableDocFormat;
                            break;
                        case 2: // HTML 3.2 (Html3)
                            destinationExport = Path.ChangeExtension(destinationExport, extHtm);
                            eft = ExportFormatType.HTML32;
                            break;
                        case 3: // Microsoft Excel (xls)
                            destinationExport = Path.ChangeExtension(destinationExport, extXls);
                            eft = ExportFormatType.Excel;
                            break;
                        case 4: // Microsoft Word (rtf)
                            destinationExport = Path.ChangeExtension(destinationExport, extRtf);
                            eft = ExportFormatType.RichText;
                            break;
                    }

                    // An earlier export with the same name is removed before writing.
                    if (File.Exists(destinationExport))
                        File.Delete(destinationExport);

                    emailDoc.ExportToDisk(eft, destinationExport);   // the file that needs to be emailed

                    WriteLogMessage("Exported document");
                    // Only PDF exports are passed to PdfEncrypt, after the file has been written.
                    if (SelectedIndex == 1)
                        PdfEncrypt.EncryptPDFDocument(destinationExport);

                }
                return destinationExport;
            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Loads the library whose requested name contains SYSPROMA_SRS2013, ignoring case, from
        /// the ManagedAssemblies folder under the startup path. Any other name, a missing file or
        /// an exception returns null, which lets the runtime continue with its usual failure.
        /// </summary>
        internal static Assembly currentDomain_AssemblyResolve(object sender, ResolveEventArgs args)
        {
            Assembly linkedAssembly = null;
            Helper.WriteLogMessage("currentDomain_AssemblyResolve start");

            try
            {
                string baseDir = Application.StartupPath;
                string baseMADir = Application.StartupPath + @"\ManagedAssemblies\";
                Helper.WriteLogMessage("BELMEVELBaseMADirectory: " + baseMADir);
                Helper.WriteLogMessage("BELMEVELBaseDirectory: " + baseDir);

                Helper.WriteLogMessage("Loading assembly: " + args.Name);

                if (string.IsNullOrEmpty(baseDir) == false && args.Name.ToUpper().Contains("SYSPROMA_SRS2013"))
                {
                    string dllToLoad = baseMADir + "SYSPROMA_SRS2013.dll";
                    if (File.Exists(dllToLoad))
                        linkedAssembly = Assembly.LoadFrom(dllToLoad);
                }
                return linkedAssembly;
            }
            catch (Exception)
            {
            }
            return linkedAssembly;
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Removes a leading "&lt;![CDATA[" (9 characters) and the last three characters, keeping
        /// the text between; text without that prefix is returned as is.
        /// </summary>
        private static string StripCDATA(string sValue)
        {
            try
            {
                return (sValue.StartsWith("<![CDATA[")) ? sValue.Substring(9, sValue.Length - 12) : sValue;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Replaces each character the platform forbids in file names with "_", so "Q1/Q2:Report"
        /// becomes "Q1_Q2_Report".
        /// </summary>
        private static string GetValidFileName(string CustomFileName)
        {
            string validFileName = CustomFileName;
            try
            {
                string invalidChars = new string(Path.GetInvalidFileNameChars());

                for (int i = 0; i < invalidChars.Length; i++)
                {
                    char invalidCharacter = invalidChars[i];
                    validFileName = validFileName.Replace(invalidCharacter.ToString(), "_");
                }
            }
            catch
            {
                throw;
            }

            return validFileName;
        }

        #endregion

    }
}
