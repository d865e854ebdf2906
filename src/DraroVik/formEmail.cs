/*
 * A Windows Forms dialog that collects To, Cc, subject and body text, exports a report or an
 * existing PDF to a file, and hands that file to Helper.SendEmail as the only attachment. One
 * constructor takes a Crystal ReportDocument and offers five export formats; the other takes a PDF
 * path and offers only PDF, a choice kept in EmailingPDF. Loading translates the captions and
 * fills the fields. The To and Cc buttons, or F9, run an external address book program that trades
 * XML files through the temp folder. Sending exports, optionally renames, mails and closes, then
 * restores the working folder saved during load.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.Xml;
using System.Threading;

namespace DraroVik
{
    /// <summary>
    /// Summary description for formEMail.
    /// </summary>
    public class formEmail : System.Windows.Forms.Form
    {
        private string MAPIProfileName = string.Empty;
        /// <summary>
        /// Captured by SetupForm and restored in SendEmail's finally block; it stays null if the
        /// form never loaded, in which case no restore happens.
        /// </summary>
        private string currentWorkingDir;
        private CrystalDecisions.CrystalReports.Engine.ReportDocument emailDoc;
        private string DefaultEmailAddress;
        private string CurrentDocumentType;
        private string CurrentDocumentKey;
        /// <summary>
        /// Decides which formats SetupForm lists and is passed to Helper.ExportPreviewDocument so
        /// it knows whether to export emailDoc or use emailDocFile.
        /// </summary>
        private bool EmailingPDF;
        private string emailDocFile;
        private string CustomFileName;
        private string CustomSubjectLine;

        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Button btnSend;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.GroupBox grpEmail;
        private System.Windows.Forms.Button btnTo;
        private System.Windows.Forms.Button btnCC;
        private System.Windows.Forms.Label lblSubject;
        private System.Windows.Forms.TextBox txtSubject;
        private System.Windows.Forms.Label lblAttachAs;
        private System.Windows.Forms.ComboBox cboAttachAs;
        private System.Windows.Forms.Label lblAdditionalText;
        private System.Windows.Forms.TextBox txtText;
        private System.Windows.Forms.Label label1;
        internal System.Windows.Forms.TextBox txtTo;
        internal System.Windows.Forms.TextBox txtCC;

        public formEmail()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Report mode: the report is exported only at send time, in whatever format the combo box
        /// holds then. EmailTo prefills the To box.
        /// </summary>
        public formEmail(CrystalDecisions.CrystalReports.Engine.ReportDocument EmailDoc, string EmailTo, string DocumentType, string DocumentKey, string CustomFile, string CustomSubject)
        {
            this.InitializeComponent();
            this.emailDoc = EmailDoc;
            this.DefaultEmailAddress = EmailTo;
            this.CurrentDocumentType = DocumentType;
            this.CurrentDocumentKey = DocumentKey;
            this.EmailingPDF = false;
            this.CustomFileName = CustomFile;
            this.CustomSubjectLine = CustomSubject;
        }

        /// <summary>
        /// PDF mode: DefaultEmailAddress and CurrentDocumentKey are left null, so the To box starts
        /// empty and a null key reaches the export call.
        /// </summary>
        public formEmail(string PdfDocument, string DocumentType, string CustomFile, string CustomSubject)
        {
            this.InitializeComponent();
            this.emailDocFile = PdfDocument;
            this.CurrentDocumentType = DocumentType;
            this.EmailingPDF = true;
            this.CustomFileName = CustomFile;
            this.CustomSubjectLine = CustomSubject;
        }

        /// <summary>
        /// A failure in either step is shown as a translated message, and the form stays open with
        /// whatever was filled before the error.
        /// </summary>
        private void formEmail_Load(object sender, System.EventArgs e)
        {
            try
            {
                // Language Translations
                Helper.WriteLogMessage("DraroVik.formEmail.formEmail_Load");
                this.TranslateForm();
                this.SetupForm();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Helper.GetTranslation(ex.Message, false));
            }
        }

        #region NormalOps

        /// <summary>
        /// The To and Cc buttons run the same address book, which may rewrite both boxes; they
        /// differ only in which box gets focus afterwards.
        /// </summary>
        private void btnTo_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.showAddressBook();
                this.BringToFront();
                this.txtTo.Focus();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Helper.GetTranslation(ex.Message, false));
            }
        }

        private void btnCC_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.showAddressBook();
                this.BringToFront();
                this.txtCC.Focus();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Helper.GetTranslation(ex.Message, false));
            }
        }

        /// <summary>
        /// F9 in either address box opens the address book; every other key is ignored.
        /// </summary>
        private void txtTo_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.F9)
                {
                    // load the MAPI Client's Address Book
                    this.showAddressBook();

                    this.BringToFront();
                    this.txtTo.Focus();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Helper.GetTranslation(ex.Message, false));
            }
        }

        private void txtCC_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
        {
            try
            {
                if (e.KeyCode == Keys.F9)
                {
                    // load the MAPI Client's Address Book
                    this.showAddressBook();

                    this.BringToFront();
                    this.txtCC.Focus();
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show(Helper.GetTranslation(ex.Message, false));
            }
        }

        /// <summary>
        /// Any export or mail error is shown here and leaves the dialog open, because SendEmail
        /// only calls Close after Helper.SendEmail returns.
        /// </summary>
        private void btnSend_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.SendEmail();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Helper.GetTranslation(ex.Message, false));
            }
        }

        private void btnClose_Click(object sender, System.EventArgs e)
        {
            try
            {
                this.Close();
            }
            catch (Exception ex)
            {
                MessageBox.Show(Helper.GetTranslation(ex.Message, false));
            }
        }
        #endregion

        /// <summary>
        /// Each caption is looked up by its designer text. The note label, the combo items and the
        /// text boxes are not passed through translation.
        /// </summary>
        private void TranslateForm()
        {
            try
            {
                // Language Translations
                Helper.WriteLogMessage("DraroVik.formEmail.TranslateForm");
                this.Text = Helper.GetTranslation(this.Text, false);
                // GroupBox - Electronic Mail Options
                this.grpEmail.Text = Helper.GetTranslation(this.grpEmail.Text, false);
                this.btnTo.Text = Helper.GetTranslation(this.btnTo.Text, false);
                this.btnCC.Text = Helper.GetTranslation(this.btnCC.Text, false);
                this.lblSubject.Text = Helper.GetTranslation(this.lblSubject.Text, false);
                this.lblAttachAs.Text = Helper.GetTranslation(this.lblAttachAs.Text, false);
                this.lblAdditionalText.Text = Helper.GetTranslation(this.lblAdditionalText.Text, false);
                this.btnSend.Text = Helper.GetTranslation(this.btnSend.Text, false);
                this.btnClose.Text = Helper.GetTranslation(this.btnClose.Text, false);
            }
            catch
            {
                throw;
            }
        }

        private void SetupForm()
        {
            try
            {
                Helper.WriteLogMessage("DraroVik.formEmail.SetupForm");
                // Assigning null to a TextBox gives an empty box, so a missing default address or
                // subject needs no check.
                this.txtTo.Text = this.DefaultEmailAddress;
                this.txtSubject.Text = this.CustomSubjectLine;
                this.cboAttachAs.Items.Clear();
                if (this.EmailingPDF)
                {
                    this.cboAttachAs.Items.Add("Adobe Acrobat (PDF)");
                    this.cboAttachAs.SelectedIndex = 0;
                }
                else
                {
                    // Item order matters: SendEmail passes SelectedIndex, not the text, to the
                    // export. PDF is index 0 in PDF mode but index 1 here, so reordering these
                    // items changes which format is produced.
                    this.cboAttachAs.Items.Add("Crystal Report (RPT)");
                    this.cboAttachAs.Items.Add("Adobe Acrobat (PDF)");
                    this.cboAttachAs.Items.Add("HTML 4.0");
                    this.cboAttachAs.Items.Add("Microsoft Excel (XLS)");
                    this.cboAttachAs.Items.Add("Microsoft Word (RTF)");
                    this.cboAttachAs.SelectedIndex = 1; // PDF Attachment
                }

                // Saved only after the fields are set, so a failure above leaves it null and
                // SendEmail then skips the restore.
                this.currentWorkingDir = System.IO.Directory.GetCurrentDirectory();
                Helper.WriteLogMessage("Saved current folder: ".PadRight(Helper.paddCnt, ' ') + this.currentWorkingDir);

            }
            catch
            {
                throw;
            }
        }

        /// <summary>
        /// Writes the current To and Cc, this window's handle and the reply file name into an XML
        /// request, starts the email client program with the quoted request path, waits for its
        /// reply file, and copies any To and Cc it holds back into the boxes. The finally block
        /// restores the working folder and deletes both temp files whether or not this succeeds, so
        /// a later call never reads an old reply under a reused name.
        /// </summary>
        private void showAddressBook()
        {
            string currentPath = string.Empty;
            string xmlResolveName = string.Empty;
            string xmlShowAddressBook = string.Empty;
            StringBuilder xmlInput = null;

            try
            {
                Helper.WriteLogMessage("DraroVik.formEmail.showAddressBook");
                currentPath = System.IO.Directory.GetCurrentDirectory();
                // Two separate temp names: the request file the program reads and the reply file
                // it writes. Both come from getUniqueFileName, so each is a name not currently in
                // use.
                xmlResolveName = this.getUniqueFileName(Helper.UserCode, "ResolveFileName");
                xmlShowAddressBook = this.getUniqueFileName(Helper.UserCode, "ShowAddressBook");

                // build the Show Address Book input file
                xmlInput = new StringBuilder();
                xmlInput.Append("<EmailRecipients Resolve='false'>");
                // CDATA lets characters such as & or < in typed addresses pass without XML
                // escaping.
                xmlInput.Append(string.Format("<To><![CDATA[{0}]]></To>", txtTo.Text));
                xmlInput.Append(string.Format("<Cc><![CDATA[{0}]]></Cc>", txtCC.Text));
                xmlInput.Append(string.Format("<Handle>{0}</Handle>", this.Handle));
                xmlInput.Append(string.Format("<OutputFilename>{0}</OutputFilename>", xmlResolveName));
                xmlInput.Append("</EmailRecipients>");

                StreamWriter writer = new StreamWriter(xmlShowAddressBook);
                writer.Write(xmlInput.ToString());
                writer.Close();

                // now run the Address Book Executable
                Process AddressBook = new Process();
                AddressBook.StartInfo = new ProcessStartInfo(Helper.getEmailClientName(), "\"" + xmlShowAddressBook + "\"");
                AddressBook.Start();

                // Wait for the Output File to get Written to and Created before continuing
                bool InProgress = true;
                // Polls every 250 ms until the reply file exists with a non-zero length. It then
                // waits for the process to exit, since the reply counts as complete only once the
                // program ends.
                while (InProgress)
                {
                    if (File.Exists(xmlResolveName))
                        InProgress = new FileInfo(xmlResolveName).Length <= 0;
                    Thread.Sleep(250);
                }
                AddressBook.WaitForExit();   // it has finished writing the Output File when it ends
                AddressBook.Dispose();

                XmlDocument intXmlFile = new System.Xml.XmlDocument();
                intXmlFile.Load(xmlResolveName);
                // Each node is optional; when To or Cc is absent, that box keeps its current text.
                if (intXmlFile.SelectSingleNode("//EmailRecipients/To") != null)
                    txtTo.Text = intXmlFile.SelectSingleNode("//EmailRecipients/To").InnerText;
                if (intXmlFile.SelectSingleNode("//EmailRecipients/Cc") != null)
                    txtCC.Text = intXmlFile.SelectSingleNode("//EmailRecipients/Cc").InnerText;


                // remove any Extra Characters appended due to the Get Addresses function
                if (txtTo.Text.EndsWith(";"))
                    txtTo.Text = txtTo.Text.Substring(0, txtTo.Text.LastIndexOf(";"));
                // Only one trailing semicolon is removed from each box: "a@x;b@y;" becomes
                // "a@x;b@y", while a separator in the middle stays.
                if (txtCC.Text.EndsWith(";"))
                    txtCC.Text = txtCC.Text.Substring(0, txtCC.Text.LastIndexOf(";"));
            }
            catch
            {
                throw;
            }
            finally
            {
                // restore the current folder 
                System.IO.Directory.SetCurrentDirectory(currentPath);
                // remove the XML Resolve Name File
                if (!string.IsNullOrEmpty(xmlResolveName))
                    if (File.Exists(xmlResolveName))
                        File.Delete(xmlResolveName);
                // remove the XML Show Address Book File
                if (!string.IsNullOrEmpty(xmlShowAddressBook))
                    if (File.Exists(xmlShowAddressBook))
                        File.Delete(xmlShowAddressBook);
            }
        }

        /// <summary>
        /// Shows a wait cursor for the whole export and send, and the finally block resets it even
        /// when an error is rethrown.
        /// </summary>
        private void SendEmail()
        {
            try
            {
                // change the cursor
                this.Cursor = Cursors.WaitCursor;
                // The combo's SelectedIndex is the format choice, and in PDF mode the ready file
                // emailDocFile is passed on; the returned path is the file that gets attached.
                string exportFileName = Helper.ExportPreviewDocument(this.EmailingPDF, this.CurrentDocumentKey, this.CurrentDocumentType, this.emailDocFile, this.cboAttachAs.SelectedIndex, this.emailDoc);

                // The export keeps its folder and extension but takes the custom name. An existing
                // file of that name is deleted first because File.Move throws when the target
                // exists. For example, C:\Temp\r.pdf with the name "Invoice" becomes
                // C:\Temp\Invoice.pdf.
                if (!String.IsNullOrEmpty(this.CustomFileName))
                {
                    string exportFolder = Path.GetDirectoryName(exportFileName);
                    string exportExtension = Path.GetExtension(exportFileName);
                    string customFileName = Path.Combine(exportFolder, this.CustomFileName + exportExtension);
                    if (File.Exists(customFileName))
                        File.Delete(customFileName);
                    File.Move(exportFileName, customFileName);
                    exportFileName = customFileName;
                }
                Helper.WriteLogMessage("Export filename: " + exportFileName);

                // A single attachment: the export, renamed if a custom name was given.
                string[] AttachedFiles = { exportFileName };

                bool keepAttachments = true;
                Helper.SendEmail(string.Empty, this.txtTo.Text, this.txtCC.Text, string.Empty, this.txtSubject.Text, this.txtText.Text, AttachedFiles, keepAttachments, false);
                this.Close();
            }
            catch
            {
                throw;
            }
            finally
            {
                // restore the current folder 
                if (!string.IsNullOrEmpty(this.currentWorkingDir))
                {
                    // Returns to the folder saved at load, whether the send succeeded or threw.
                    System.IO.Directory.SetCurrentDirectory(this.currentWorkingDir);
                    Helper.WriteLogMessage("Reset current folder: ".PadRight(Helper.paddCnt, ' ') + this.currentWorkingDir);
                }
                // Logged even when no folder was saved, showing the folder actually in effect
                // after the restore step.
                Helper.WriteLogMessage("Current folder: ".PadRight(Helper.paddCnt, ' ') + Directory.GetCurrentDirectory());

                this.Cursor = Cursors.Default;
            }
        }

        /// <summary>
        /// Tries names in the user's temp folder from 001 upward, such as
        /// ABC_ShowAddressBook_001.xml, or ShowAddressBook_001.xml when OperCode is null or empty.
        /// A free name is returned at once. A taken name older than one day is deleted and reused,
        /// and the loop moves on if the file is still there. A newer file moves on to the next
        /// number. PadLeft only pads, so 7 gives "007" and 1000 gives "1000".
        /// </summary>
        private string getUniqueFileName(string OperCode, string FileNameType)
        {
            try
            {
                string userTempFolder = Path.GetTempPath();

                string testFileName = string.Empty;
                bool InProgress = true;
                int CurrentFileNum = 1;
                do
                {
                    if (string.IsNullOrEmpty(OperCode))
                        testFileName = Path.Combine(userTempFolder, FileNameType + "_" + CurrentFileNum.ToString().PadLeft(3, '0') + ".xml");
                    else
                        testFileName = Path.Combine(userTempFolder, OperCode + "_" + FileNameType + "_" + CurrentFileNum.ToString().PadLeft(3, '0') + ".xml");
                    if (File.Exists(testFileName))
                    {
                        // Age is measured from the file's CreationTime against now minus one day.
                        // A file created 25 hours ago is deleted and its name reused, while one
                        // made 2 hours ago is skipped.
                        if (new System.IO.FileInfo(testFileName).CreationTime < DateTime.Now.Subtract(new TimeSpan(1, 0, 0, 0)))
                        {
                            // file was created more than a Day ago... delete the File since it should no longer be in use!
                            File.Delete(testFileName);
                            if (File.Exists(testFileName))
                                // OOPS... increase the file number until the file can be deleted
                                CurrentFileNum++;
                            else
                                InProgress = false;
                        }
                        else
                            CurrentFileNum++;
                    }
                    else
                        InProgress = false;
                } while (InProgress);
                return testFileName;
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // Only the designer container is disposed; emailDoc, which the caller passed in, is
            // not disposed here.
            if (disposing)
            {
                if (components != null)
                {
                    components.Dispose();
                }
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code
        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(formEmail));
            this.btnSend = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.grpEmail = new System.Windows.Forms.GroupBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnTo = new System.Windows.Forms.Button();
            this.txtTo = new System.Windows.Forms.TextBox();
            this.btnCC = new System.Windows.Forms.Button();
            this.txtCC = new System.Windows.Forms.TextBox();
            this.lblSubject = new System.Windows.Forms.Label();
            this.txtSubject = new System.Windows.Forms.TextBox();
            this.lblAttachAs = new System.Windows.Forms.Label();
            this.cboAttachAs = new System.Windows.Forms.ComboBox();
            this.lblAdditionalText = new System.Windows.Forms.Label();
            this.txtText = new System.Windows.Forms.TextBox();
            this.grpEmail.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnSend
            // 
            this.btnSend.Location = new System.Drawing.Point(286, 327);
            this.btnSend.Name = "btnSend";
            this.btnSend.Size = new System.Drawing.Size(75, 23);
            this.btnSend.TabIndex = 11;
            this.btnSend.Text = "&Send";
            this.btnSend.UseVisualStyleBackColor = true;
            this.btnSend.Click += new System.EventHandler(this.btnSend_Click);
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(367, 327);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 12;
            this.btnClose.Text = "C&lose";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // grpEmail
            // 
            this.grpEmail.Controls.Add(this.label1);
            this.grpEmail.Controls.Add(this.btnTo);
            this.grpEmail.Controls.Add(this.txtTo);
            this.grpEmail.Controls.Add(this.btnCC);
            this.grpEmail.Controls.Add(this.txtCC);
            this.grpEmail.Controls.Add(this.lblSubject);
            this.grpEmail.Controls.Add(this.txtSubject);
            this.grpEmail.Controls.Add(this.lblAttachAs);
            this.grpEmail.Controls.Add(this.cboAttachAs);
            this.grpEmail.Controls.Add(this.lblAdditionalText);
            this.grpEmail.Controls.Add(this.txtText);
            this.grpEmail.Location = new System.Drawing.Point(12, 9);
            this.grpEmail.Name = "grpEmail";
            this.grpEmail.Size = new System.Drawing.Size(430, 312);
            this.grpEmail.TabIndex = 0;
            this.grpEmail.TabStop = false;
            this.grpEmail.Text = "Email Options";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(23, 287);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(337, 13);
            this.label1.TabIndex = 11;
            this.label1.Text = "NOTE: Use CTRL+Enter to start a new line in the Additional Text field.";
            // 
            // btnTo
            // 
            this.btnTo.Location = new System.Drawing.Point(20, 26);
            this.btnTo.Name = "btnTo";
            this.btnTo.Size = new System.Drawing.Size(75, 23);
            this.btnTo.TabIndex = 1;
            this.btnTo.TabStop = false;
            this.btnTo.Text = "&To...";
            this.btnTo.UseVisualStyleBackColor = true;
            this.btnTo.Click += new System.EventHandler(this.btnTo_Click);
            // 
            // txtTo
            // 
            this.txtTo.Location = new System.Drawing.Point(110, 28);
            this.txtTo.Name = "txtTo";
            this.txtTo.Size = new System.Drawing.Size(309, 20);
            this.txtTo.TabIndex = 2;
            this.txtTo.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtTo_KeyUp);
            // 
            // btnCC
            // 
            this.btnCC.Location = new System.Drawing.Point(20, 55);
            this.btnCC.Name = "btnCC";
            this.btnCC.Size = new System.Drawing.Size(75, 23);
            this.btnCC.TabIndex = 3;
            this.btnCC.TabStop = false;
            this.btnCC.Text = "&Cc..";
            this.btnCC.UseVisualStyleBackColor = true;
            this.btnCC.Click += new System.EventHandler(this.btnCC_Click);
            // 
            // txtCC
            // 
            this.txtCC.Location = new System.Drawing.Point(110, 57);
            this.txtCC.Name = "txtCC";
            this.txtCC.Size = new System.Drawing.Size(309, 20);
            this.txtCC.TabIndex = 4;
            this.txtCC.KeyUp += new System.Windows.Forms.KeyEventHandler(this.txtCC_KeyUp);
            // 
            // lblSubject
            // 
            this.lblSubject.AutoSize = true;
            this.lblSubject.Location = new System.Drawing.Point(20, 90);
            this.lblSubject.Name = "lblSubject";
            this.lblSubject.Size = new System.Drawing.Size(46, 13);
            this.lblSubject.TabIndex = 5;
            this.lblSubject.Text = "Subject:";
            // 
            // txtSubject
            // 
            this.txtSubject.Location = new System.Drawing.Point(110, 86);
            this.txtSubject.Name = "txtSubject";
            this.txtSubject.Size = new System.Drawing.Size(309, 20);
            this.txtSubject.TabIndex = 6;
            // 
            // lblAttachAs
            // 
            this.lblAttachAs.AutoSize = true;
            this.lblAttachAs.Location = new System.Drawing.Point(20, 119);
            this.lblAttachAs.Name = "lblAttachAs";
            this.lblAttachAs.Size = new System.Drawing.Size(55, 13);
            this.lblAttachAs.TabIndex = 7;
            this.lblAttachAs.Text = "Attach as:";
            // 
            // cboAttachAs
            // 
            this.cboAttachAs.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboAttachAs.FormattingEnabled = true;
            this.cboAttachAs.Location = new System.Drawing.Point(110, 115);
            this.cboAttachAs.Name = "cboAttachAs";
            this.cboAttachAs.Size = new System.Drawing.Size(167, 21);
            this.cboAttachAs.TabIndex = 8;
            // 
            // lblAdditionalText
            // 
            this.lblAdditionalText.AutoSize = true;
            this.lblAdditionalText.Location = new System.Drawing.Point(20, 146);
            this.lblAdditionalText.Name = "lblAdditionalText";
            this.lblAdditionalText.Size = new System.Drawing.Size(80, 13);
            this.lblAdditionalText.TabIndex = 9;
            this.lblAdditionalText.Text = "Additional Text:";
            // 
            // txtText
            // 
            this.txtText.AcceptsReturn = true;
            this.txtText.AcceptsTab = true;
            this.txtText.Location = new System.Drawing.Point(20, 165);
            this.txtText.Multiline = true;
            this.txtText.Name = "txtText";
            this.txtText.Size = new System.Drawing.Size(395, 115);
            this.txtText.TabIndex = 10;
            // 
            // formEmail
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(454, 358);
            this.Controls.Add(this.grpEmail);
            this.Controls.Add(this.btnSend);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "formEmail";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Email Document";
            this.Load += new System.EventHandler(this.formEmail_Load);
            this.grpEmail.ResumeLayout(false);
            this.grpEmail.PerformLayout();
            this.ResumeLayout(false);
        }
        #endregion
    }
}
