/*
 * Prints documents through CreateDocument and print() to cups-pdf queues and reads back the PDFs
 * the queues produce. Each test instance notes the highest CUPS job number before it runs and puts
 * its sample folder's name into SalesOrder.xml as the customer. Printed can therefore look only at
 * newer completed jobs whose first page names that customer. PageOrder turns those pages into a
 * string of 1s and 2s to check copies and collation. Answer arms a timer that completes the modal
 * print dialog once it shows.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace DraroVik.Tests
{
    /// <summary>CreateDocument's Print option and print() after a preview, printed to the cups-pdf queues; each test's
    /// order names a customer of its own, by which its PDFs are told from other jobs'.</summary>
    public class PrintingTests
    {
        /// <summary>
        /// The test writes this file into the folder that is made current during the job, and the
        /// log then shows the PDF printer route bypassed.
        /// </summary>
        private const string NoPdfPrinting = "SYSPROMA_NoPdfDocumentPrinting.txt";
        private readonly Sample s = new Sample();
        /// <summary>
        /// DefaultIfEmpty makes Max give 0 when CUPS lists no job yet.
        /// </summary>
        private readonly int lastJob = Jobs("all", "").DefaultIfEmpty().Max();
        private readonly string customer;

        public PrintingTests()
        {
            // Each sample's folder name is unique, so only this test's pages carry it as the
            // customer.
            this.customer = Path.GetFileName(this.s.Folder);
            this.s.Input("SalesOrder.xml", "Bayside Bikes", this.customer);
        }

        [Theory]
        [InlineData(false)]
        [InlineData(true)]
        public void CreateDocument_Print_EachPrinterGetsItsCopiesCollatedAsAsked_NoPrinterSkipped(bool noPdfFile)
        {
            // Sixty extra detail lines push the order onto a second page, so copies and collation
            // show in the page order.
            this.s.Input("SalesOrder.xml", "</SalesOrders>", string.Concat(Enumerable.Repeat("<SorDetail><SalesOrder>000123</SalesOrder><Line>3</Line>"
                + "<StockCode>C300</StockCode><Description>Spoke</Description><Quantity>1</Quantity><Price>0.50</Price></SorDetail>", 60)) + "</SalesOrders>");
            if (noPdfFile) File.WriteAllText(this.s.FileIn(NoPdfPrinting), "");
            string current = Environment.CurrentDirectory;
            // The current directory is process-wide, so it is set back in finally whatever the job
            // does.
            Environment.CurrentDirectory = this.s.Folder;
            try
            {
                Assert.Equal("", this.s.Control.CreateDocument(this.s.FileIn("print-document.xml"), ""));
            }
            finally
            {
                Environment.CurrentDirectory = current;
            }

            // Two copies of a two-page order: 1122 is uncollated on Office_Printer, 1212 is
            // collated on Warehouse_Printer.
            Assert.Equal("1122", this.PageOrder("Office_Printer"));
            Assert.Equal("1212", this.PageOrder("Warehouse_Printer"));
            Assert.Contains("Ignoring printer: {No Printer}", this.s.Log);
            Assert.Equal(noPdfFile, this.s.Log.Contains("found, printToPdfprinter bypassed"));
            Assert.DoesNotContain("PrintToPDFprinter failed", this.s.Log);
        }

        [Fact]
        public void CreateDocument_PdfPrinterRouteFails_PrintsThroughTheEngine()
        {
            // An lp script that prints an error and exits 1 is put first on PATH, so the PDF
            // printer route fails and the engine has to print; PATH is restored in finally.
            File.WriteAllText(this.s.FileIn("lp"), "#!/bin/sh\necho 'lp: refused' >&2\nexit 1\n");
            Sample.Run("chmod", "+x \"" + this.s.FileIn("lp") + "\"");
            string path = Environment.GetEnvironmentVariable("PATH");
            Environment.SetEnvironmentVariable("PATH", this.s.Folder + ":" + path);
            try
            {
                Assert.Equal("", this.s.Control.CreateDocument(this.s.FileIn("print-document.xml"), ""));
            }
            finally
            {
                Environment.SetEnvironmentVariable("PATH", path);
            }

            // The engine still prints the whole order, both pages, to the office queue.
            Assert.Equal(2, this.Printed("Office_Printer").Length);
            Assert.Contains("Printing to PrintToPDFprinter failed with: lp failed (1): lp: refused", this.s.Log);
        }

        [Fact]
        public void CreateDocument_ReportToCrystalPrinter_PrintsThroughTheEngineToTheDefaultPrinter()
        {
            Assert.Equal("", this.s.Control.CreateDocument(this.s.FileIn("print-report.xml"), ""));

            Assert.Single(this.Printed("Office_Printer"));
            // A report sent to the default printer does not log a printer name being set.
            Assert.DoesNotContain("PS.PrinterNam", this.s.Log);
        }

        [Fact]
        public void CreateDocument_AskForPrinter_PrintsToThePrinterAndCopiesChosenInTheDialog()
        {
            // The timer is armed before the call, because CreateDocument blocks while the print
            // dialog is open.
            Answer("Warehouse_Printer", 2);
            Assert.Equal("", this.s.Control.CreateDocument(this.s.FileIn("print-ask.xml"), ""));

            Assert.Equal(2, this.Printed("Warehouse_Printer").Length);
        }

        [Theory]
        [InlineData("document-preview.xml", "Office_Printer", 1)]
        [InlineData("print-preview.xml", "Warehouse_Printer", 3)]
        public void Print_AfterPreview_PrintsToThePreviewPrintersOnceWithoutCopies_ElseToTheDefaultPrinter(string input, string queue, int pages)
        {
            // The Copies attribute is removed, and print() then sends one copy to the preview's
            // printers, or to the default printer when the preview names none.
            Assert.Equal("", this.s.Control.CreateDocument(this.s.Input(input, "Copies=\"1\" ", ""), ""));
            Assert.Equal("", this.s.Control.print("", ""));

            Assert.Equal(pages, this.Printed(queue).Length);
        }

        [Fact]
        public void Print_NoPreviewNorDefaultPrinter_AsksInTheDialog_CancelPrintsNothing_OkPrintsToTheChosenPrinter()
        {
            // Without DefaultPrinter, print() has no printer to use and asks in the dialog.
            string input = this.s.Input("print-preview.xml", "<DefaultPrinter>Warehouse_Printer</DefaultPrinter>", "");
            Assert.Equal("", this.s.Control.CreateDocument(input, ""));

            Answer(null, 0);
            Assert.Equal("", this.s.Control.print("", ""));
            // Cancel prints nothing and logs no PrintDocument.
            Assert.DoesNotContain("PrintDocument", this.s.Log);

            Answer("Office_Printer", 1);
            Assert.Equal("", this.s.Control.print("", ""));
            Assert.Single(this.Printed("Office_Printer"));
        }

        /// <summary>Answers the print dialog once it shows: OK with the printer and copies given, or Cancel (no printer).</summary>
        private static void Answer(string printer, int copies)
        {
            // A Forms timer ticks on the UI thread, which keeps pumping messages while the modal
            // dialog runs, so the tick can find and answer it.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += (sender, e) =>
            {
                Form dialog = Application.OpenForms.Cast<Form>().LastOrDefault(form => form.Modal);
                if (dialog == null) return;
                // Disposed at the first tick that finds a dialog, so the dialog is answered only
                // once.
                timer.Dispose();
                List<Control> controls = All(dialog);
                if (printer != null)
                {
                    controls.OfType<ComboBox>().First().SelectedItem = printer;
                    // The first enabled NumericUpDown is the one the copies are set in.
                    controls.OfType<NumericUpDown>().First(box => box.Enabled).Value = copies;
                }
                controls.OfType<Button>().First(button => button.Text == (printer == null ? "Cancel" : "OK")).PerformClick();
            };
            timer.Start();
        }

        private static List<Control> All(Control parent)
        {
            // Walks the control tree depth first, parent before children, because the dialog's
            // fields sit inside nested panels.
            return parent.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(All(child))).ToList();
        }

        /// <summary>The pages of the PDF that cups-pdf made of this test's job on the queue (its newest), once there.</summary>
        private string[] Printed(string queue)
        {
            // cups-pdf writes its PDFs into HOME/PDF, with the job number at the end of each file
            // name.
            string folder = Path.Combine(Environment.GetEnvironmentVariable("HOME"), "PDF");
            // Up to 120 tries at 500 ms, about a minute; the newest new job is tried first so a
            // retried print is the one read.
            for (int wait = 0; wait < 120; wait++, Thread.Sleep(500))
                foreach (int job in Jobs("completed", queue).Where(job => job > this.lastJob).OrderByDescending(job => job))
                    foreach (string pdf in Directory.GetFiles(folder, "*-job_" + job + ".pdf"))
                    {
                        // The text is split on form feeds, and the empty item after the last one
                        // is dropped.
                        string[] pages = Sample.PdfText(pdf).Split('\f');
                        if (pages[0].Contains(this.customer)) return pages.Take(pages.Length - 1).ToArray();
                    }
            return new string[0];
        }

        /// <summary>The order of the printed pages: 1 for the order's first page, 2 for its second.</summary>
        private string PageOrder(string queue)
        {
            // Only a first page names the customer, so two uncollated copies read 1122.
            return string.Concat(this.Printed(queue).Select(page => page.Contains(this.customer) ? "1" : "2"));
        }

        private static IEnumerable<int> Jobs(string which, string queue)
        {
            // lpstat -o lists one job per line as queue-number followed by a space; the pattern
            // takes the number, and an empty queue lists every queue.
            return Regex.Matches(Sample.Run("lpstat", "-W " + which + " -o " + queue), @"^\S+-(\d+) ", RegexOptions.Multiline).Cast<Match>().Select(job => int.Parse(job.Groups[1].Value));
        }
    }
}
