/*
 * Small dialog that lets the user pick a format for an already loaded Crystal Reports document and
 * email it. The six-argument constructor stores the document, recipient, type, key, file name and
 * subject. On Load the captions pass through Helper.GetTranslation and the format list is filled.
 * Send exports through Helper.ExportPreviewDocument using the list index, renames the file when a
 * custom name was given, hands it to Helper.SendEmail and closes the form, then restores the
 * working directory saved at Load.
 */
using System;
using System.Windows.Forms;
using System.IO;
using System.Data.SqlClient;
using Microsoft.Win32;
using CrystalDecisions.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;



namespace DraroVik
{
    public partial class formEmailLight : Form
    {
        /// <summary>
        /// Working directory saved when the form loads and restored after each send attempt.
        /// </summary>
        private string currentWorkingDir;
        private ReportDocument emailDoc;
        private string DefaultEmailAddress;
        private string CurrentDocumentType;
        private string CurrentDocumentKey;
        private string CustomFileName;
        private string CustomSubjectLine;

        #region Public Methods
        public formEmailLight()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Only this constructor supplies the document and message details; the parameterless one
        /// leaves them null.
        /// </summary>
        public formEmailLight(ReportDocument EmailDoc, string EmailTo, string DocumentType, string DocumentKey, string CustomFile, string CustomSubject)
        {
            InitializeComponent();
            this.emailDoc = EmailDoc;
            this.DefaultEmailAddress = EmailTo;
            this.CurrentDocumentType = DocumentType;
            this.CurrentDocumentKey = DocumentKey;
            this.CustomFileName = CustomFile;
            this.CustomSubjectLine = CustomSubject;
        }
        #endregion

        #region Private Events
        /// <summary>
        /// Errors during setup are shown in a message box and the form stays open.
        /// </summary>
        private void formEmailLight_Load(object sender, EventArgs e)
        {
            try
            {
                Helper.WriteLogMessage("DraroVik.formEmailLight.formEmailLight_Load");
                TranslateForm();
                SetupForm();
            }
            catch (Exception x)
            {
                MessageBox.Show(Helper.GetTranslation(x.Message, false));
            }
        }

        /// <summary>
        /// A failed send is shown to the user and the form stays open, since Close runs only after
        /// a successful hand-off.
        /// </summary>
        private void btnSend_Click(object sender, EventArgs e)
        {
            try
            {
                SendEmail();
            }
            catch (Exception x)
            {
                MessageBox.Show(Helper.GetTranslation(x.Message, false));
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            try
            {
                Close();
            }
            catch (Exception x)
            {
                MessageBox.Show(Helper.GetTranslation(x.Message, false));
            }
        }
        #endregion
        #region Private Methods
        private void TranslateForm()
        {
            try
            {
                Helper.WriteLogMessage("DraroVik.formEmailLight.TranslateForm");

                this.Text = Helper.GetTranslation(this.Text, false);
                lblAttachAs.Text = Helper.GetTranslation(lblAttachAs.Text, false);

                btnSend.Text = Helper.GetTranslation(btnSend.Text, false);
                btnClose.Text = Helper.GetTranslation(btnClose.Text, false);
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
                Helper.WriteLogMessage("DraroVik.formEmailLight.SetupForm");

                // Item order must match the SelectedIndex switch in Helper.ExportPreviewDocument:
                // 0 rpt, 1 pdf, 2 html, 3 xls, 4 rtf.
                cboAttachAs.Items.Clear();
                cboAttachAs.Items.Add("Crystal Report (RPT)");
                cboAttachAs.Items.Add("Adobe Acrobat (PDF)");
                cboAttachAs.Items.Add("HTML 3.2");
                cboAttachAs.Items.Add("Microsoft Excel (XLS)");
                cboAttachAs.Items.Add("Microsoft Word (RTF)");
                // PDF is preselected, so the default export also passes through PdfEncrypt.
                cboAttachAs.SelectedIndex = 1;  // pdf

                currentWorkingDir = Directory.GetCurrentDirectory();
                Helper.WriteLogMessage("Saved current folder: ".PadRight(Helper.paddCnt, ' ') + currentWorkingDir);
            }
            catch
            {
                throw;
            }
        }

        private void SendEmail()
        {
            try
            {
                this.Cursor = Cursors.WaitCursor;
                string exportFile = Helper.ExportPreviewDocument(CurrentDocumentKey, CurrentDocumentType, cboAttachAs.SelectedIndex, emailDoc);

                // The custom name is used as given, with the exported extension added; an existing
                // file of that name is deleted because File.Move fails on an existing target.
                if (string.IsNullOrEmpty(CustomFileName) == false)
                {
                    string directory = Path.GetDirectoryName(exportFile);
                    string extension = Path.GetExtension(exportFile);

                    string newName = Path.Combine(directory, CustomFileName + extension);
                    if (File.Exists(newName))
                        File.Delete(newName);

                    File.Move(exportFile, newName);
                    exportFile = newName;
                }

                Helper.WriteLogMessage("Export filename: " + exportFile);
                // The email client is shown with the file attached; no CC, body or sender is
                // supplied.
                Helper.SendEmail(string.Empty, DefaultEmailAddress, string.Empty, string.Empty, CustomSubjectLine, string.Empty, new[] { exportFile }, true, true);
                Close();
            }
            catch
            {
                throw;
            }
            finally
            {
                // Restores the saved folder on success and on failure; if Load never saved one,
                // the current folder is left as it is.
                if (string.IsNullOrEmpty(currentWorkingDir) == false)
                {
                    Directory.SetCurrentDirectory(currentWorkingDir);
                    Helper.WriteLogMessage("Reset current folder: ".PadRight(Helper.paddCnt, ' ') + currentWorkingDir);
                }

                Helper.WriteLogMessage("Current folder: ".PadRight(Helper.paddCnt, ' ') + Directory.GetCurrentDirectory());
                // The wait cursor set at the start is always cleared.
                Cursor = Cursors.Default;
            }
        }

        #endregion
    }
}
