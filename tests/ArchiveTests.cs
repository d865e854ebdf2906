/*
 * Drives PreviewControl's PreviewFromArchive, CleanupArchive and print with strings built from the
 * archive-preview.xml template, as the host passes them. Each call returns "" on success or
 * "Exception: …" on failure, and the tests check that string. They then read the control's private
 * viewers through Sample.Field to check which one is visible and what it is parented to. Input
 * rebuilds the working XML from the template on every call, so the text replacements never pile
 * up. Shown puts the control in a visible form first, because the visibility checks need a shown
 * parent.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using CrystalDecisions.Windows.Forms;
using Xunit;

namespace DraroVik.Tests
{
    /// <summary>PreviewFromArchive and CleanupArchive, called as the ERP host calls them, the control shown in a form.</summary>
    public class ArchiveTests
    {
        /// <summary>
        /// ArchiveType 1 is the .rpt case: the Crystal viewer sits directly on the control with
        /// printing on and export off, and the web browser stays hidden.
        /// </summary>
        [Fact]
        public void PreviewFromArchive_Rpt_ShowsTheArchivedReportWithTheAllowedButtons()
        {
            Sample s = Shown();
            Assert.Equal("", s.Control.PreviewFromArchive(Input(s, 1), ""));

            CrystalReportViewer viewer = s.Field<CrystalReportViewer>("crvPreview");
            Assert.Contains("000123 | 1 | A100 | Mountain bike frame | 2 | 450.00", s.Viewer());
            Assert.True(viewer.Visible && viewer.Parent == s.Control);
            Assert.True(viewer.ShowPrintButton);
            Assert.False(viewer.ShowExportButton || s.Field<WebBrowser>("webPreview").Visible);
        }

        /// <summary>
        /// ArchiveType 2 is the PDF case. The browser fills the control, and neither the Crystal
        /// viewer nor the tab control is visible.
        /// </summary>
        [Fact]
        public void PreviewFromArchive_Pdf_ShowsTheWebBrowserOnThePdf()
        {
            Sample s = Shown();
            Assert.Equal("", s.Control.PreviewFromArchive(Input(s, 2), ""));

            WebBrowser web = s.Field<WebBrowser>("webPreview");
            Assert.True(web.Visible && web.Parent == s.Control && web.Dock == DockStyle.Fill);
            Assert.False(s.Field<Control>("crvPreview").Visible || s.Field<Control>("tabPreview").Visible);
            // Mono's WebBrowser (Mono.NullBrowser) keeps no Url: the path navigated to is the control's.
            Assert.Equal(s.FileIn("archive/SO_000123.pdf"), s.Field<string>("ArchivePDFFileName"));
            Assert.Contains("SetArchiveViewerPDF", s.Log);
        }

        /// <summary>
        /// ArchiveType 3 puts the report and the PDF in separate tab pages.
        /// </summary>
        [Fact]
        public void PreviewFromArchive_Both_ShowsRptAndPdfInTheTabs_OrTheRptAloneWhenPdfIsNotAllowed()
        {
            Sample s = Shown();
            Assert.Equal("", s.Control.PreviewFromArchive(Input(s, 3), ""));

            Control tabs = s.Field<Control>("tabPreview");
            Assert.True(tabs.Visible);
            Assert.Same(s.Field<Control>("tpRPT"), s.Field<Control>("crvPreview").Parent);
            Assert.Same(s.Field<Control>("tpPDF"), s.Field<Control>("webPreview").Parent);
            Assert.Contains("Bayside Bikes", s.Viewer());
            Assert.Equal(s.FileIn("archive/SO_000123.pdf"), s.Field<string>("ArchivePDFFileName"));

            // The replace pair turns AllowPreviewPDF off in the fresh copy. On the same control,
            // the Crystal viewer moves back out of its tab page and the tabs are hidden.
            Assert.Equal("", s.Control.PreviewFromArchive(Input(s, 3, "<AllowPreviewPDF>true", "<AllowPreviewPDF>false"), ""));
            Assert.Same(s.Control, s.Field<Control>("crvPreview").Parent);
            Assert.False(tabs.Visible || s.Field<Control>("webPreview").Visible);
            Assert.Contains("Bayside Bikes", s.Viewer());
        }

        [Fact]
        public void PreviewFromArchive_MissingFileDeniedPdfOrBadType_ReturnsTheException()
        {
            // Errors come back as returned strings, not exceptions, so this control is not shown
            // in a form.
            Sample s = new Sample();
            // Replacing "SO_000123<" changes the file name at the end of its element, so the
            // control looks for none.rpt, which does not exist.
            string rpt = Input(s, 1, "SO_000123<", "none<");
            Assert.Equal("Exception: The file '" + s.FileIn("archive/none.rpt") + "' does not exist", s.Control.PreviewFromArchive(rpt, ""));

            // With the PDF deleted, type 3 fails on the PDF, which shows that both files are
            // checked in that case.
            File.Delete(s.FileIn("archive/SO_000123.pdf"));
            Assert.Equal("Exception: The file '" + s.FileIn("archive/SO_000123.pdf") + "' does not exist", s.Control.PreviewFromArchive(Input(s, 3), ""));

            string denied = Input(s, 2, "<AllowPreviewPDF>true", "<AllowPreviewPDF>false");
            Assert.Equal("Exception: You have been denied access to PDF documents in the archive viewer.", s.Control.PreviewFromArchive(denied, ""));
            // The expected text holds two spaces before '4' and must match exactly.
            Assert.Equal("Exception: An invalid archive type  '4' was received", s.Control.PreviewFromArchive(Input(s, 4), ""));
        }

        [Fact]
        public void CleanupArchive_ClearsTheViewersAndDeletesTheFolder_RetryingALockedFile_ReturnsAFolderThatRemains()
        {
            Sample s = Shown();
            Assert.Equal("", s.Control.PreviewFromArchive(Input(s, 3), ""));

            // Cleanup after a two-tab preview returns "", removes the folder and clears the report
            // source and both viewers.
            Assert.Equal("", s.Control.CleanupArchive(s.FileIn("archive"), ""));
            Assert.False(Directory.Exists(s.FileIn("archive")));
            Assert.Null(s.Field<CrystalReportViewer>("crvPreview").ReportSource);
            Assert.False(s.Field<Control>("tabPreview").Visible || s.Field<Control>("webPreview").Visible);

            string kept = Path.Combine(Path.GetTempPath(), "DraroVikTest_" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(kept);
            File.WriteAllText(Path.Combine(kept, "locked.pdf"), "");
            // The immutable flag makes deleting the file fail. The first CleanupArchive then
            // returns the path of the folder it could not remove.
            Sample.Run("chattr", "+i " + Path.Combine(kept, "locked.pdf"));
            try
            {
                Assert.Equal(kept, s.Control.CleanupArchive(kept, ""));
                // The flag is cleared after 500 ms while the second call is still retrying, so
                // that call succeeds and returns "".
                new Thread(() => { Thread.Sleep(500); Sample.Run("chattr", "-i " + Path.Combine(kept, "locked.pdf")); }).Start();
                Assert.Equal("", s.Control.CleanupArchive(kept, ""));   // unlocked while it retries
            }
            finally
            {
                // The finally block clears the flag again so the folder can be deleted even when
                // an assertion failed.
                Sample.Run("chattr", "-i " + Path.Combine(kept, "locked.pdf"));
                if (Directory.Exists(kept)) { Directory.Delete(kept, true); }
            }
        }

        [Fact]
        public void Print_AfterArchiveView_PrintsTheArchivedDocumentToTheDefaultPrinter()
        {
            Sample s = new Sample();
            string mark = Guid.NewGuid().ToString("N");
            // A unique mark replaces "Bayside Bikes" in the archived .rpt, so the printed PDF can
            // be told apart from earlier ones.
            s.Input("archive/SO_000123.rpt", "Bayside Bikes", mark);
            // The start time is moved back one second so that file times rounded down still count.
            DateTime start = DateTime.Now.AddSeconds(-1);
            Assert.Equal("", s.Control.PreviewFromArchive(Input(s, 1), ""));

            Assert.Equal("", s.Control.print("", ""));
            Assert.Contains("Printing to printer: Office_Printer", s.Log);
            // The test expects the printed output as a PDF under $HOME/PDF and looks for one
            // written since start that contains the mark.
            string printed = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            Assert.NotNull(WaitFor(() => Directory.GetFiles(printed, "*.pdf").FirstOrDefault(f => File.GetLastWriteTime(f) >= start && Sample.PdfText(f).Contains(mark))));
        }

        /// <summary>A sample whose control is shown in a form, as the host shows it.</summary>
        private static Sample Shown()
        {
            // The form is shown with the control already inside it, as the host does.
            Sample s = new Sample();
            Form form = new Form();
            form.Controls.Add(s.Control);
            form.Show();
            return s;
        }

        /// <summary>A fresh copy of archive-preview.xml with that ArchiveType, each pair of strings replaced in it.</summary>
        private static string Input(Sample s, int type, params string[] replace)
        {
            File.Copy(s.FileIn("archive-preview.xml"), s.FileIn("archive-input.xml"), true);
            // The template's ArchiveType is 3. Replacing "<ArchiveType>3<" sets the requested
            // type, for example "<ArchiveType>2<" for type 2.
            s.Input("archive-input.xml", "<ArchiveType>3<", "<ArchiveType>" + type + "<");
            // Whatever Sample.Input returns after the remaining pairs are applied is the string
            // passed to the control.
            return s.Input("archive-input.xml", replace);
        }

        private static string WaitFor(Func<string> find)
        {
            string found = null;
            // Polls up to 60 times with a 500 ms pause after each try, about 30 seconds in all.
            // The pause also runs once after a hit, and null comes back if nothing was found,
            // which fails the NotNull above.
            for (int tries = 0; found == null && tries < 60; tries++, Thread.Sleep(500))
                found = find();
            return found;
        }
    }
}
