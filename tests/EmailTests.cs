/*
 * Drives the control's email routes as a user would. The control sits on a shown form;
 * CreateDocument or PreviewFromArchive prepares a document, email() opens a dialog, and the test
 * sets the dialog's private fields and clicks its send button. The mail lands in the folder named
 * by DRAROVIK_OUTBOX, where Mail polls for it and Attachment decodes a base64 part back into a
 * file. The constructor copies the helper programs beside Application.StartupPath when the test
 * host runs elsewhere, and Dispose removes them, disposes every open form and clears the static
 * CloudEmail.IsOffice365 so it cannot carry into the next test.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using DraroVik.EmailExport;
using Xunit;

namespace DraroVik.Tests
{
    /// <summary>email() from the preview and the archive, CreateDocument's email routes and PDF encryption: the control on a
    /// form, the email dialogs driven through their fields and buttons, the mail read from the outbox.</summary>
    public class EmailTests : IDisposable
    {
        /// <summary>
        /// xUnit makes a new instance for each test, so every test gets its own sample folder, form
        /// and outbox.
        /// </summary>
        private readonly Sample s = new Sample();
        private readonly Form host = new Form();
        private readonly string outbox;

        // The control starts the email client and the cloud program from Application.StartupPath, the host program's folder
        // (an ERP install has them beside the ERP). The SDK's testhost is not in bin/, so they are put beside it meanwhile.
        private static readonly string[] Programs = { "BELMEVELEmailClient.exe", "SYSPROOfficeCloud.exe", "AddressBook.txt" };
        private static readonly string Bin = Path.GetDirectoryName(typeof(EmailTests).Assembly.Location);

        public EmailTests()
        {
            // The outbox is a subfolder of the sample's folder, so each test finds only its own
            // mail there.
            this.outbox = this.s.FileIn("outbox");
            Environment.SetEnvironmentVariable("DRAROVIK_OUTBOX", this.outbox);
            // When the host already runs from bin/, the programs are in place; otherwise copies
            // overwrite any left behind by an earlier run.
            if (Application.StartupPath != Bin)
                foreach (string program in Programs)
                    File.Copy(Path.Combine(Bin, program), Path.Combine(Application.StartupPath, program), true);
            this.host.Controls.Add(this.s.Control);
            // The control sits on a visible form, as in the host, while its dialogs are driven.
            this.host.Show();
        }

        public void Dispose()
        {
            // This flag is static and would otherwise leak the Office 365 route into the next
            // test.
            CloudEmail.IsOffice365 = false;
            // ToList takes a copy first, because disposing a form removes it from OpenForms during
            // the loop.
            foreach (Form form in Application.OpenForms.OfType<Form>().ToList())
                form.Dispose();
            if (Application.StartupPath != Bin)
                foreach (string program in Programs)
                    File.Delete(Path.Combine(Application.StartupPath, program));
        }

        [Fact]
        public void Email_ClientAllowingTheFormatToChange_MailsTheFormatChosenInFormEmailLight()
        {
            // An empty return means the document was previewed, and email() then mails that
            // preview.
            Assert.Equal("", this.s.Control.CreateDocument(this.s.FileIn("email-client.xml"), ""));
            Assert.Equal("", this.s.Control.email("", ""));
            formEmailLight dialog = Dialog<formEmailLight>();
            // In this combo, index 3 is the format that gives the .xls attachment, the same
            // mapping the FormEmail theory uses.
            Get<ComboBox>(dialog, "cboAttachAs").SelectedIndex = 3;
            Send(dialog);

            string eml = this.Eml();
            Assert.Contains("To: anna.meyer@example.com\r\nSubject: Sales order 000123\r\n", eml);
            Assert.Contains("Bayside Bikes", File.ReadAllText(this.Attachment(eml, "SO 000123 Bayside Bikes.xls")));
            Assert.True(dialog.IsDisposed);
        }

        [Fact]
        public void Email_ClientWithoutFormatChoice_MailsThePdfAtOnce_EncryptedUnderTheValidCustomName_ToTrimmed()
        {
            // Each pair after the file name is a text and its replacement: the format choice is
            // removed, a slash goes into the customer name, a semicolon follows the recipient's
            // name, and print flags are added before the end of DocumentServices.
            string input = this.s.Input("email-client.xml", "<AllowChangeAttachFormat>true</AllowChangeAttachFormat>", "",
                "Bayside Bikes<", "Bayside/Bikes<", "Anna Meyer<", "Anna Meyer;<", "</DocumentServices>", "<PrintFlags>313b6d61737465723b75736572</PrintFlags></DocumentServices>"); // 1;master;user
            Assert.Equal("", this.s.Control.CreateDocument(input, ""));
            Assert.Equal("", this.s.Control.email("", ""));
            // Email.xml in the temp folder is the hand-over to the email client, and the trailing
            // semicolon has been trimmed from To.
            Assert.Contains("<To><![CDATA[Anna Meyer]]></To>", File.ReadAllText(Path.GetTempPath() + "Email.xml"));

            string eml = this.Eml();
            Assert.Contains("To: anna.meyer@example.com\r\nSubject: Sales order 000123\r\n", eml);
            // The slash in the customer name has become an underscore in the attachment's name;
            // qpdf opening it with the user password and reporting R = 4 shows it is encrypted.
            Assert.Contains("R = 4", Sample.Run("qpdf", "--show-encryption --password=user \"" + this.Attachment(eml, "SO 000123 Bayside_Bikes.pdf") + "\""));
        }

        [Theory]
        [InlineData(0, ".rpt")]
        [InlineData(1, ".pdf")]
        [InlineData(2, ".html")]
        [InlineData(3, ".xls")]
        [InlineData(4, ".rtf")]
        public void Email_FormEmail_FillsToAndCcFromTheAddressBookAndMailsTheChosenFormat(int format, string extension)
        {
            Assert.Equal("", this.s.Control.CreateDocument(this.s.FileIn("email-preview.xml"), ""));
            Assert.Equal("", this.s.Control.email("", ""));
            formEmail dialog = Dialog<formEmail>();
            // The dialog opens with a name in To, yet the mail goes to an address, so the name is
            // resolved through the address book on the way.
            Assert.Equal("Anna Meyer", Get<TextBox>(dialog, "txtTo").Text);
            Get<Button>(dialog, "btnTo").PerformClick();
            TextBox cc = Get<TextBox>(dialog, "txtCC");
            cc.Text = "Ben Okafor;accounts payable";
            // OnKeyUp is protected, so F9 is raised by reflection, and every name in CC, even a
            // partial one such as "accounts payable", is replaced by its address.
            typeof(Control).GetMethod("OnKeyUp", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(cc, new object[] { new KeyEventArgs(Keys.F9) }); // F9
            Assert.Equal("ben.okafor@example.com;accounts@example.com", cc.Text);
            Get<TextBox>(dialog, "txtText").Text = "Please find the order attached.";
            Get<ComboBox>(dialog, "cboAttachAs").SelectedIndex = format;
            Send(dialog);

            string eml = this.Eml();
            // The semicolon-separated CC list comes out as a comma-separated Cc header.
            Assert.Contains("To: anna.meyer@example.com\r\nCc: ben.okafor@example.com, accounts@example.com\r\nSubject: Sales order 000123\r\n", eml);
            // The blank line ends the headers, so the text must appear as the body.
            Assert.Contains("\r\n\r\nPlease find the order attached.\r\n", eml);
            Assert.Contains("Bayside Bikes", File.ReadAllText(this.Attachment(eml, "Sales Order_000123" + extension)));
        }

        [Fact]
        public void Email_FormEmailWithEmptyTo_ClosesAndSendsNothing()
        {
            Assert.Equal("", this.s.Control.CreateDocument(this.s.FileIn("email-preview.xml"), ""));
            this.s.Control.email("", "");
            formEmail dialog = Dialog<formEmail>();
            Get<TextBox>(dialog, "txtTo").Text = "";
            // With To emptied, sending closes the dialog and still writes Email.xml with an empty
            // To.
            Send(dialog);
            Assert.True(dialog.IsDisposed);
            Assert.Contains("<To><![CDATA[]]></To>", File.ReadAllText(Path.GetTempPath() + "Email.xml"));

            Thread.Sleep(3000); // the email client refuses it meanwhile
            // The outbox folder only appears when a mail is written, so its absence after the wait
            // shows nothing was sent.
            Assert.False(Directory.Exists(this.outbox));
        }

        [Fact]
        public void Email_FormEmailWithOffice365_MailsThroughTheCloudProgram_ANextDocumentWithoutItThroughTheEmailClient()
        {
            Assert.Equal("", this.s.Control.CreateDocument(this.s.FileIn("email-cloud.xml"), ""));
            this.s.Control.email("", "");
            Send(Dialog<formEmail>());

            string eml = this.Eml();
            // The header marks the mail as sent through the cloud program on behalf of that
            // account.
            Assert.Contains("X-BELMEVEL-Integration: MSOffice365; Account=sales@example.com\r\n", eml);
            Assert.Contains("Bayside Bikes", Sample.PdfText(this.Attachment(eml, "Sales Order_000123.pdf")));

            // The outbox is cleared so Eml finds only the second mail, which has no Office 365
            // settings and must go without the integration header.
            Directory.Delete(this.outbox, true);
            Assert.Equal("", this.s.Control.CreateDocument(this.s.FileIn("email-preview.xml"), ""));
            this.s.Control.email("", "");
            Send(Dialog<formEmail>());
            Assert.DoesNotContain("X-BELMEVEL-Integration", this.Eml());
        }

        [Theory]
        [InlineData("1")]
        [InlineData("2")]
        public void Email_FromTheArchive_MailsTheArchivedRptOrPdfAsPdf(string archiveType)
        {
            // The email job returns its PDF path and the preview returns empty, so only the first
            // result's non-emptiness is checked.
            Assert.NotEqual("", this.s.Control.CreateDocument(this.s.FileIn("document-email.xml"), ""));
            Assert.Equal("", this.s.Control.CreateDocument(this.s.FileIn("document-preview.xml"), ""));
            // ArchiveType 2 is replaced by the theory's value, and either value is expected to
            // reach the mail as a PDF attachment.
            string input = this.s.Input("email-archive.xml", "<ArchiveType>2", "<ArchiveType>" + archiveType);
            Assert.Equal("", this.s.Control.PreviewFromArchive(input, ""));
            Assert.Equal("", this.s.Control.email("", ""));
            formEmail dialog = Dialog<formEmail>();
            Get<TextBox>(dialog, "txtTo").Text = "carla.santos@example.com";
            Send(dialog);

            string eml = this.Eml();
            Assert.Contains("Subject: Archived sales order 000123\r\n", eml);
            Assert.Contains("Bayside Bikes", Sample.PdfText(this.Attachment(eml, "Sales Order_000123.pdf")));
        }

        [Fact]
        public void CreateDocument_EmailUsingOther_HandsTheXmlWithThePdfToTheOtherApplication()
        {
            // The script has to be executable for the control to start it as the other
            // application.
            Sample.Run("chmod", "+x \"" + this.s.FileIn("email-other.sh") + "\"");
            // The subject becomes escaped CDATA holding square brackets, which must arrive
            // unescaped and whole in the XML handed on.
            string input = this.s.Input("email-other.xml", "Sales order 000123", "&lt;![CDATA[[Rush] Sales order 000123]]&gt;");
            Assert.Equal("", this.s.Control.CreateDocument(input, ""));

            // The other application is handed an XML file naming the recipient, the subject and
            // the PDF's path in the sample folder.
            string xml = File.ReadAllText(this.Mail("*.xml"));
            Assert.Contains("<EmailTo><![CDATA[anna.meyer@example.com]]></EmailTo><EmailSubject><![CDATA[[Rush] Sales order 000123]]></EmailSubject>", xml);
            Assert.Contains("<Attachment><![CDATA[" + this.s.FileIn("Sales Order_000123.pdf") + "]]></Attachment>", xml);
            Assert.Contains("Bayside Bikes", Sample.PdfText(Path.Combine(this.outbox, "Sales Order_000123.pdf")));
        }

        [Fact]
        public void CreateDocument_EmailWithPrintFlagsLevel1_ReturnsThePdfEncryptedPrintableNotCopyable_AFailedLockThrows()
        {
            string pdf = this.s.Control.CreateDocument(this.s.FileIn("email-encrypted.xml"), "");

            // With the user password, qpdf reports revision 4 and the permissions: high-resolution
            // printing allowed, extraction not allowed.
            string encryption = Sample.Run("qpdf", "--show-encryption --password=user \"" + pdf + "\"");
            Assert.Contains("R = 4\nP = -1340\nUser password = user\n", encryption);
            Assert.Contains("print high resolution: allowed", encryption);
            Assert.Contains("extract for any purpose: not allowed", encryption);

            // EncryptPDFDocument is internal and static, so it is reached by reflection; the
            // exception it throws on a missing file arrives wrapped in TargetInvocationException,
            // with the error code in its message.
            MethodInfo encrypt = typeof(PreviewControl).Assembly.GetType("DraroVik.PdfEncrypt").GetMethod("EncryptPDFDocument", BindingFlags.NonPublic | BindingFlags.Static);
            Exception failed = Assert.Throws<TargetInvocationException>(() => encrypt.Invoke(null, new object[] { this.s.FileIn("none.pdf") })).InnerException;
            Assert.Equal("The PDF document '" + this.s.FileIn("none.pdf") + "' could not be encrypted (error 1)", failed.Message);
        }

        [Theory]
        [InlineData("0;master;user", 0, "master", "user", "File is not encrypted")]
        [InlineData("1;master", 1, "master", "", "User password = \n")]
        [InlineData("3", 3, "", "", "User password = \n")]
        public void PrintFlags_GiveTheLevelAndPasswords(string flags, int level, string master, string user, string encryption)
        {
            // Each character becomes two lowercase hex digits, for example '0' becomes 30 and ';'
            // becomes 3b, the form PrintFlags takes in the input.
            string hex = string.Concat(flags.Select(c => ((int)c).ToString("x2")));
            string pdf = this.s.Control.CreateDocument(this.s.Input("document-email.xml", "</DocumentServices>", "<PrintFlags>" + hex + "</PrintFlags></DocumentServices>"), "");

            Type pdfEncrypt = typeof(PreviewControl).Assembly.GetType("DraroVik.PdfEncrypt");
            // The three static fields keep what the flags were parsed into, and parts missing from
            // the flags stay empty.
            Assert.Equal(new object[] { level, master, user }, new[] { "EncryptLevel", "MasterPassword", "UserPassword" }.Select(f => pdfEncrypt.GetField(f, BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)));
            // Level 0 leaves the PDF unencrypted; levels 1 and 3 encrypt it with an empty user
            // password, so qpdf opens it without one.
            Assert.Contains(encryption, Sample.Run("qpdf", "--show-encryption \"" + pdf + "\""));
        }

        [Fact]
        public void CloudProgram_ExitCodes10And404_BecomeTheirExceptions()
        {
            // The first pair switches UseEmailClient to true and the second removes the default
            // recipient, so email() finds To empty and returns the exception text.
            Assert.Equal("", this.s.Control.CreateDocument(this.s.Input("email-cloud.xml", "UseEmailClient=\"false\"", "UseEmailClient=\"true\"", "<DefEmailTo>Anna Meyer</DefEmailTo>", ""), ""));
            Assert.Equal("Exception: The email could not be sent: it has no recipient in 'To'.", this.s.Control.email("", ""));

            MethodInfo call = typeof(CloudEmail).GetMethod("CallBELMEVELOfficeCloudProcess", BindingFlags.NonPublic | BindingFlags.Static);
            // Called by reflection on a missing XML file, the cloud call throws
            // FileNotFoundException naming that file.
            Exception missing = Assert.Throws<TargetInvocationException>(() => call.Invoke(null, new object[] { this.s.FileIn("none.xml"), "sendmail" })).InnerException;
            Assert.Equal(this.s.FileIn("none.xml"), Assert.IsType<FileNotFoundException>(missing).FileName);
        }

        private static T Dialog<T>() where T : Form
        {
            // DoEvents lets the dialog that email() opened show up in OpenForms; Single fails
            // unless exactly one such form is open.
            Application.DoEvents();
            return Application.OpenForms.OfType<T>().Single();
        }

        private static void Send(Form dialog)
        {
            Get<Button>(dialog, "btnSend").PerformClick();
        }

        private static T Get<T>(object form, string field)
        {
            // Dialog controls are private fields, read by reflection under their field names.
            return (T)form.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }

        /// <summary>The first file in the outbox, waited for (the email client is started without waiting for it).</summary>
        private string Mail(string pattern)
        {
            // Polls up to 300 times at 100 ms, about 30 seconds, pumping messages meanwhile; First
            // throws if no matching file arrived by then.
            for (int i = 0; i < 300 && !(Directory.Exists(this.outbox) && Directory.GetFiles(this.outbox, pattern).Any()); i++)
            {
                Application.DoEvents();
                Thread.Sleep(100);
            }
            return Directory.GetFiles(this.outbox, pattern).First();
        }

        private string Eml()
        {
            return File.ReadAllText(this.Mail("*.eml"));
        }

        /// <summary>The attachment of that name in the mail, saved in the sample's folder.</summary>
        private string Attachment(string eml, string name)
        {
            // The base64 body runs from the blank line after the filename up to the next hyphen,
            // which opens the MIME boundary; base64 text holds no hyphens.
            Match part = Regex.Match(eml, "filename=\"" + Regex.Escape(name) + "\"\r\n\r\n([^-]*)");
            Assert.True(part.Success, name + " is not attached");
            string file = this.s.FileIn("mailed_" + name);
            // The decoded attachment is written as a new file, so the outbox copy stays untouched.
            File.WriteAllBytes(file, Convert.FromBase64String(part.Groups[1].Value));
            return file;
        }
    }
}
