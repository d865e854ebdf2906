// Stand-in for the SAP Crystal Reports runtime (CrystalDecisions.CrystalReports.Engine): a report is a plain XML
// file holding its name, its tables with their connection attributes, its parameters and the data saved with it.
// Only the members that the control and SYSPROMA_SRS call, written from those callers.
using System;
using System.Collections.Generic;
using System.Data;
using System.Drawing;
using System.Drawing.Printing;
using System.IO;
using System.Xml;
using CrystalDecisions.ReportAppServer.ClientDoc;
using CrystalDecisions.ReportAppServer.DataDefModel;
using CrystalDecisions.Shared;
using PaperSize = CrystalDecisions.Shared.PaperSize;

namespace CrystalDecisions.CrystalReports.Engine
{
    public class PrintOptions
    {
        public PaperSize PaperSize { get; set; }
    }

    public class ReportDocument : IDisposable
    {
        private string name = string.Empty;
        private DataSet data = new DataSet("Data");
        private List<TableClass> tables = new List<TableClass>();
        private Dictionary<string, string> parameters = new Dictionary<string, string>();
        private ReportClientDocument clientDocument;

        public ReportDocument()
        {
            this.PrintOptions = new PrintOptions();
        }

        public PrintOptions PrintOptions { get; private set; }

        public ISCDReportClientDocument ReportClientDocument
        {
            get
            {
                if (this.clientDocument == null)
                    this.clientDocument = new ReportClientDocument(this);
                return this.clientDocument;
            }
        }

        /// <summary>
        /// Reads this stub's own XML layout, not a Crystal .rpt file, and ignores openMethod. A
        /// missing file throws FileNotFoundException here, where the Crystal engine raises its
        /// LoadSaveReportException.
        /// </summary>
        public void Load(string filename, OpenReportMethod openMethod)
        {
            if (!File.Exists(filename))
                throw new FileNotFoundException("Load report failed: the file does not exist.", filename);

            XmlDocument doc = new XmlDocument();
            doc.Load(filename);
            this.New();
            this.name = doc.DocumentElement.GetAttribute("name");
            PaperSize paper;
            if (Enum.TryParse(doc.DocumentElement.GetAttribute("paperSize"), out paper))
                this.PrintOptions.PaperSize = paper;

            foreach (XmlElement table in doc.SelectNodes("/CrystalReport/Tables/Table"))
            {
                ConnectionInfoClass connection = new ConnectionInfoClass { Attributes = ReadAttributes(table) };
                this.tables.Add(new TableClass { Name = table.GetAttribute("name"), QualifiedName = table.GetAttribute("name"), Alias = table.GetAttribute("alias"), ConnectionInfo = connection });
            }
            foreach (XmlElement parameter in doc.SelectNodes("/CrystalReport/Parameters/Parameter"))
                this.parameters[parameter.GetAttribute("name")] = parameter.InnerText;

            XmlElement saved = doc.SelectSingleNode("/CrystalReport/Data/*") as XmlElement;
            if (saved != null)
                this.data.ReadXml(new XmlNodeReader(saved), XmlReadMode.ReadSchema);
        }

        public void SetDataSource(DataSet dataSet)
        {
            this.data = dataSet.Copy();
        }

        /// <summary>
        /// Any name is accepted and its value is kept as text in this stub; Crystal Reports throws
        /// when the report has no parameter of that name.
        /// </summary>
        public void SetParameterValue(string name, object value)
        {
            this.parameters[name] = Convert.ToString(value);
        }

        /// <summary>
        /// Writes the same XML layout that Load reads, rather than a Crystal .rpt file.
        /// </summary>
        public void SaveAs(string filename)
        {
            XmlWriterSettings settings = new XmlWriterSettings { Indent = true };
            using (XmlWriter writer = XmlWriter.Create(filename, settings))
            {
                writer.WriteStartElement("CrystalReport");
                writer.WriteAttributeString("name", this.name);
                writer.WriteAttributeString("paperSize", this.PrintOptions.PaperSize.ToString());
                writer.WriteStartElement("Tables");
                foreach (TableClass table in this.tables)
                {
                    writer.WriteStartElement("Table");
                    writer.WriteAttributeString("name", table.Name);
                    writer.WriteAttributeString("alias", table.Alias ?? table.Name);
                    if (table.ConnectionInfo != null)
                        WriteAttributes(writer, table.ConnectionInfo.Attributes as PropertyBagClass);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteStartElement("Parameters");
                foreach (KeyValuePair<string, string> parameter in this.parameters)
                {
                    writer.WriteStartElement("Parameter");
                    writer.WriteAttributeString("name", parameter.Key);
                    writer.WriteString(parameter.Value);
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
                writer.WriteStartElement("Data");
                this.data.WriteXml(writer, XmlWriteMode.WriteSchema);
                writer.WriteEndElement();
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Only five formats are handled here; others that Crystal Reports exports, such as Word or
        /// CSV, throw ArgumentException in this stub.
        /// </summary>
        public void ExportToDisk(ExportFormatType formatType, string fileName)
        {
            switch (formatType)
            {
                case ExportFormatType.CrystalReport:
                    this.SaveAs(fileName);
                    break;
                case ExportFormatType.PortableDocFormat:
                    ReportExport.WritePdf(fileName, this.GetLines(), this.PrintOptions.PaperSize == PaperSize.PaperA4);
                    break;
                case ExportFormatType.HTML32:
                    ReportExport.WriteHtml(fileName, this.name, this.data);
                    break;
                case ExportFormatType.Excel:
                    ReportExport.WriteExcel(fileName, this.data);
                    break;
                case ExportFormatType.RichText:
                    ReportExport.WriteRtf(fileName, this.GetLines());
                    break;
                default:
                    throw new ArgumentException("Unsupported export format: " + formatType);
            }
        }

        /// <summary>Prints to the default printer.</summary>
        public void PrintToPrinter(int nCopies, bool collated, int startPageN, int endPageN)
        {
            // startPageN and endPageN are ignored, and every page goes to the default printer;
            // Crystal Reports prints only the given page range, on the printer named in
            // PrintOptions.
            PrinterSettings settings = new PrinterSettings();
            settings.Copies = (short)nCopies;
            settings.Collate = collated;
            this.PrintToPrinter(settings, new PageSettings(settings), false);
        }

        public void PrintToPrinter(PrinterSettings printerSettings, PageSettings pageSettings, bool reformatReportPageSettings)
        {
            // pageSettings and reformatReportPageSettings are ignored; lines are printed in
            // 9-point monospace within the page margins instead of in the report's design.
            List<string> lines = this.GetLines();
            int next = 0;
            using (PrintDocument document = new PrintDocument())
            using (Font font = new Font(FontFamily.GenericMonospace, 9))
            {
                document.PrinterSettings = printerSettings;
                document.DocumentName = this.name;
                document.PrintPage += (sender, e) =>
                {
                    float y = e.MarginBounds.Top;
                    float height = font.GetHeight(e.Graphics);
                    while (next < lines.Count && y + height <= e.MarginBounds.Bottom)
                    {
                        e.Graphics.DrawString(lines[next++], font, Brushes.Black, e.MarginBounds.Left, y);
                        y += height;
                    }
                    e.HasMorePages = next < lines.Count;
                };
                document.Print();
            }
        }

        public void Close()
        {
            this.New();
            this.clientDocument = null;
        }

        public void Dispose()
        {
            this.Close();
        }

        internal void New()
        {
            this.name = string.Empty;
            this.data = new DataSet("Data");
            this.tables = new List<TableClass>();
            this.parameters = new Dictionary<string, string>();
        }

        internal void AddTable(Table table)
        {
            this.tables.Add(new TableClass { Name = table.Name, QualifiedName = table.QualifiedName, Alias = table.Alias, ConnectionInfo = table.ConnectionInfo });
            if (string.IsNullOrEmpty(this.name))
                this.name = table.Name;

            PropertyBagClass attributes = table.ConnectionInfo == null ? null : table.ConnectionInfo.Attributes as PropertyBagClass;
            object logon;
            if (attributes != null && attributes.TryGetValue("QE_LogonProperties", out logon))
                attributes = logon as PropertyBagClass;
            object xmlFile, schemaFile;
            if (attributes != null && attributes.TryGetValue("Local XML File", out xmlFile) && attributes.TryGetValue("Local Schema File", out schemaFile))
            {
                DataSet tableData = new DataSet();
                tableData.ReadXmlSchema((string)schemaFile);
                tableData.ReadXml((string)xmlFile, XmlReadMode.IgnoreSchema);
                this.data.Merge(tableData);
            }
        }

        /// <summary>The report as the viewer, the printer and the PDF show it: its name, parameters and rows.</summary>
        internal List<string> GetLines()
        {
            List<string> lines = new List<string> { this.name, string.Empty };
            foreach (KeyValuePair<string, string> parameter in this.parameters)
                lines.Add(parameter.Key + ": " + parameter.Value);
            foreach (DataTable table in this.data.Tables)
            {
                lines.Add(string.Empty);
                lines.Add(table.TableName);
                List<string> cells = new List<string>();
                foreach (DataColumn column in table.Columns)
                    cells.Add(column.ColumnName);
                lines.Add(string.Join(" | ", cells));
                foreach (DataRow row in table.Rows)
                    lines.Add(string.Join(" | ", row.ItemArray));
            }
            return lines;
        }

        private static PropertyBagClass ReadAttributes(XmlElement parent)
        {
            PropertyBagClass bag = new PropertyBagClass();
            foreach (XmlElement attribute in parent.SelectNodes("Attribute"))
            {
                if (attribute.SelectSingleNode("Attribute") != null)
                    bag.Add(attribute.GetAttribute("name"), ReadAttributes(attribute));
                else
                    bag.Add(attribute.GetAttribute("name"), attribute.InnerText);
            }
            return bag;
        }

        private static void WriteAttributes(XmlWriter writer, PropertyBagClass bag)
        {
            if (bag == null)
                return;
            foreach (KeyValuePair<string, object> attribute in bag)
            {
                writer.WriteStartElement("Attribute");
                writer.WriteAttributeString("name", attribute.Key);
                if (attribute.Value is PropertyBagClass)
                    WriteAttributes(writer, (PropertyBagClass)attribute.Value);
                else
                    writer.WriteString(Convert.ToString(attribute.Value));
                writer.WriteEndElement();
            }
        }
    }
}
