// Stand-in for the SAP Crystal Reports runtime: the export formats the control offers, each a small valid file of
// its kind holding the report's name and rows.
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Net;
using System.Text;
using System.Xml;

namespace CrystalDecisions.CrystalReports.Engine
{
    internal static class ReportExport
    {
        private static readonly Encoding Latin1 = Encoding.GetEncoding("ISO-8859-1");

        /// <summary>
        /// Lays out the report's text lines in 10-point Courier, 12 points apart, on Letter or A4
        /// pages, instead of the report's design that Crystal Reports' PDF export renders.
        /// Characters outside Latin-1 become question marks.
        /// </summary>
        internal static void WritePdf(string fileName, List<string> lines, bool a4)
        {
            int width = a4 ? 595 : 612, height = a4 ? 842 : 792, perPage = (height - 100) / 12;
            int pageCount = (lines.Count + perPage - 1) / perPage;
            List<string> objects = new List<string> { "<< /Type /Catalog /Pages 2 0 R >>", null, "<< /Type /Font /Subtype /Type1 /BaseFont /Courier /Encoding /WinAnsiEncoding >>" };
            StringBuilder kids = new StringBuilder();
            for (int page = 0; page < pageCount; page++)
            {
                StringBuilder content = new StringBuilder("BT /F1 10 Tf 12 TL 50 " + (height - 50) + " Td\n");
                for (int i = page * perPage; i < lines.Count && i < (page + 1) * perPage; i++)
                    content.Append("(" + lines[i].Replace("\\", "\\\\").Replace("(", "\\(").Replace(")", "\\)") + ") Tj T*\n");
                content.Append("ET");
                objects.Add("<< /Length " + Latin1.GetByteCount(content.ToString()) + " >>\nstream\n" + content + "\nendstream");
                objects.Add("<< /Type /Page /Parent 2 0 R /MediaBox [0 0 " + width + " " + height + "] /Resources << /Font << /F1 3 0 R >> >> /Contents " + objects.Count + " 0 R >>");
                kids.Append(objects.Count + " 0 R ");
            }
            objects[1] = "<< /Type /Pages /Kids [" + kids + "] /Count " + pageCount + " >>";

            using (MemoryStream pdf = new MemoryStream())
            {
                List<long> offsets = new List<long>();
                Write(pdf, "%PDF-1.4\n");
                for (int i = 0; i < objects.Count; i++)
                {
                    offsets.Add(pdf.Length);
                    Write(pdf, (i + 1) + " 0 obj\n" + objects[i] + "\nendobj\n");
                }
                long xref = pdf.Length;
                Write(pdf, "xref\n0 " + (objects.Count + 1) + "\n0000000000 65535 f \n");
                foreach (long offset in offsets)
                    Write(pdf, offset.ToString("D10") + " 00000 n \n");
                Write(pdf, "trailer\n<< /Size " + (objects.Count + 1) + " /Root 1 0 R >>\nstartxref\n" + xref + "\n%%EOF\n");
                File.WriteAllBytes(fileName, pdf.ToArray());
            }
        }

        internal static void WriteHtml(string fileName, string name, DataSet data)
        {
            StringBuilder html = new StringBuilder("<!DOCTYPE HTML PUBLIC \"-//W3C//DTD HTML 3.2 Final//EN\">\n<HTML><HEAD><TITLE>" + WebUtility.HtmlEncode(name) + "</TITLE></HEAD>\n<BODY><H1>" + WebUtility.HtmlEncode(name) + "</H1>\n");
            foreach (DataTable table in data.Tables)
            {
                html.Append("<H2>" + WebUtility.HtmlEncode(table.TableName) + "</H2>\n<TABLE BORDER=1>\n<TR>");
                foreach (DataColumn column in table.Columns)
                    html.Append("<TH>" + WebUtility.HtmlEncode(column.ColumnName) + "</TH>");
                html.Append("</TR>\n");
                foreach (DataRow row in table.Rows)
                {
                    html.Append("<TR>");
                    foreach (object value in row.ItemArray)
                        html.Append("<TD>" + WebUtility.HtmlEncode(value.ToString()) + "</TD>");
                    html.Append("</TR>\n");
                }
                html.Append("</TABLE>\n");
            }
            File.WriteAllText(fileName, html + "</BODY></HTML>\n");
        }

        /// <summary>Excel 2003 XML spreadsheet: a worksheet a table, the column names in its first row.</summary>
        internal static void WriteExcel(string fileName, DataSet data)
        {
            // Crystal Reports' Excel format writes a binary .xls workbook, while this stub writes
            // an XML spreadsheet with every cell typed as String.
            const string ss = "urn:schemas-microsoft-com:office:spreadsheet";
            using (XmlWriter writer = XmlWriter.Create(fileName, new XmlWriterSettings { Indent = true }))
            {
                writer.WriteProcessingInstruction("mso-application", "progid=\"Excel.Sheet\"");
                writer.WriteStartElement("Workbook", ss);
                foreach (DataTable table in data.Tables)
                {
                    writer.WriteStartElement("Worksheet", ss);
                    writer.WriteAttributeString("Name", ss, table.TableName.Length > 31 ? table.TableName.Substring(0, 31) : table.TableName);
                    writer.WriteStartElement("Table", ss);
                    List<object[]> rows = new List<object[]>();
                    object[] header = new object[table.Columns.Count];
                    for (int i = 0; i < header.Length; i++)
                        header[i] = table.Columns[i].ColumnName;
                    rows.Add(header);
                    foreach (DataRow row in table.Rows)
                        rows.Add(row.ItemArray);
                    foreach (object[] row in rows)
                    {
                        writer.WriteStartElement("Row", ss);
                        foreach (object value in row)
                        {
                            writer.WriteStartElement("Cell", ss);
                            writer.WriteStartElement("Data", ss);
                            writer.WriteAttributeString("Type", ss, "String");
                            writer.WriteString(value.ToString());
                            writer.WriteEndElement();
                            writer.WriteEndElement();
                        }
                        writer.WriteEndElement();
                    }
                    writer.WriteEndElement();
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }

        /// <summary>
        /// Writes the report's plain lines in Courier New, not the formatted layout that Crystal
        /// Reports' RTF export produces.
        /// </summary>
        internal static void WriteRtf(string fileName, List<string> lines)
        {
            StringBuilder rtf = new StringBuilder("{\\rtf1\\ansi\\deff0{\\fonttbl{\\f0 Courier New;}}\\f0\\fs20\n");
            foreach (string line in lines)
            {
                foreach (char c in line)
                {
                    if (c == '\\' || c == '{' || c == '}')
                        rtf.Append('\\').Append(c);
                    else if (c > 127)
                        rtf.Append("\\u" + (short)c + "?");
                    else
                        rtf.Append(c);
                }
                rtf.Append("\\par\n");
            }
            File.WriteAllText(fileName, rtf + "}\n", Encoding.ASCII);
        }

        private static void Write(Stream stream, string text)
        {
            byte[] bytes = Latin1.GetBytes(text);
            stream.Write(bytes, 0, bytes.Length);
        }
    }
}
