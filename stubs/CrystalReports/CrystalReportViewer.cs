// Stand-in for the SAP Crystal Reports runtime (CrystalDecisions.Windows.Forms): a viewer that shows the report's
// lines, with the print and export buttons the control switches on and off.
using System;
using System.Drawing;
using System.Drawing.Printing;
using System.Windows.Forms;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.Shared;

namespace CrystalDecisions.Windows.Forms
{
    public enum ToolPanelViewType { None = 0, GroupTree = 1 }

    public class CrystalReportViewer : UserControl
    {
        private readonly ToolStripButton printButton = new ToolStripButton("Print");
        private readonly ToolStripButton exportButton = new ToolStripButton("Export");
        private readonly TextBox page = new TextBox { Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Both, WordWrap = false, Dock = DockStyle.Fill, Font = new Font(FontFamily.GenericMonospace, 9) };
        private object reportSource;

        public CrystalReportViewer()
        {
            this.printButton.Click += (sender, e) => this.PrintReport();
            this.exportButton.Click += (sender, e) => this.ExportReport();
            this.Controls.Add(this.page);
            ToolStrip toolStrip = new ToolStrip();
            toolStrip.Items.Add(this.printButton);
            toolStrip.Items.Add(this.exportButton);
            this.Controls.Add(toolStrip);
        }

        public int ActiveViewIndex { get; set; }
        public bool ReuseParameterValuesOnRefresh { get; set; }
        /// <summary>
        /// These properties are only stored in this stub and show or hide nothing, unlike the
        /// Crystal viewer, whose toolbar buttons, logo and tool panel follow them.
        /// </summary>
        public bool ShowCloseButton { get; set; }
        public bool ShowGroupTreeButton { get; set; }
        public bool ShowTextSearchButton { get; set; }
        public bool ShowLogo { get; set; }
        public ToolPanelViewType ToolPanelView { get; set; }

        public bool ShowPrintButton
        {
            get { return this.printButton.Available; }
            set { this.printButton.Available = value; }
        }

        public bool ShowExportButton
        {
            get { return this.exportButton.Available; }
            set { this.exportButton.Available = value; }
        }

        /// <summary>
        /// Only a ReportDocument fills the page, as plain text lines; any other value, such as the
        /// report file path the Crystal viewer also accepts, leaves the page empty here.
        /// </summary>
        public object ReportSource
        {
            get { return this.reportSource; }
            set
            {
                this.reportSource = value;
                ReportDocument report = value as ReportDocument;
                this.page.Lines = report == null ? new string[0] : report.GetLines().ToArray();
            }
        }

        private void PrintReport()
        {
            using (PrintDialog dialog = new PrintDialog())
            {
                if (this.reportSource is ReportDocument && dialog.ShowDialog(this) == DialogResult.OK)
                    ((ReportDocument)this.reportSource).PrintToPrinter(dialog.PrinterSettings, new PageSettings(dialog.PrinterSettings), false);
            }
        }

        private void ExportReport()
        {
            ExportFormatType[] formats = { ExportFormatType.CrystalReport, ExportFormatType.PortableDocFormat, ExportFormatType.HTML32, ExportFormatType.Excel, ExportFormatType.RichText };
            using (SaveFileDialog dialog = new SaveFileDialog { Filter = "Crystal Report|*.rpt|PDF|*.pdf|HTML 3.2|*.html|Excel|*.xls|Rich Text|*.rtf" })
            {
                if (this.reportSource is ReportDocument && dialog.ShowDialog(this) == DialogResult.OK)
                    ((ReportDocument)this.reportSource).ExportToDisk(formats[dialog.FilterIndex - 1], dialog.FileName);
            }
        }
    }
}
