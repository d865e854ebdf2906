// Our own implementation of the maker's SYSPROMA_SRS2013 library (namespace SYSPROMA_SRS):
// creates a document's tables (<table>_<guid>) in the SRS database and copies its XML data into them.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Text;
using CrystalDecisions.CrystalReports.Engine;

namespace SYSPROMA_SRS
{
    /// <summary>
    /// Every table is named as the schema table's name, an underscore and the document GUID. The
    /// tables made by CreateSQLTablesFromXSD from a schema are therefore the ones PeformSQLBulkCopy
    /// fills from XML read with that same schema.
    /// </summary>
    public class SRS_SQL_Utilities
    {
        #region Private properties

        private string ConnectionString = String.Empty;
        /// <summary>
        /// Appended to each table name so that every document gets its own tables; for example,
        /// SalesOrder with GUID 1a2b gives SalesOrder_1a2b.
        /// </summary>
        private string DocumentGuid = String.Empty;

        #endregion

        #region Constructors

        public SRS_SQL_Utilities(ref ReportDocument report, string connectionString, string xmlFile, string documentGuid, string userCode)
        {
            this.ConnectionString = connectionString;
            this.DocumentGuid = documentGuid;
        }

        #endregion

        #region Public methods

        /// <summary>Creates one table per data table of the schema and adds each created name to the list.</summary>
        public void CreateSQLTablesFromXSD(string schemaFile, List<string> tablesCreated)
        {
            try
            {
                DataSet ds = new DataSet();
                // Only the schema is read, so the tables, their columns and each column's .NET
                // type come from the XSD alone.
                ds.ReadXmlSchema(schemaFile);

                using (OdbcConnection conn = new OdbcConnection(this.ConnectionString))
                {
                    // No transaction is used here; tablesCreated grows after each successful
                    // CREATE TABLE, so if a later statement throws, the list still names the
                    // tables already made.
                    conn.Open();

                    foreach (DataTable table in ds.Tables)
                    {
                        string tableName = table.TableName + "_" + this.DocumentGuid;
                        // PostgreSQL cuts identifiers to 63 bytes, so the check counts UTF-8 bytes
                        // rather than characters; for example, a 36-character GUID plus the
                        // underscore leaves 26 bytes for the schema table's name.
                        if (Encoding.UTF8.GetByteCount(tableName) > 63)
                        {
                            throw new Exception(String.Format("Table name '{0}' is longer than PostgreSQL's 63 bytes", tableName));
                        }

                        OdbcType odbcType;
                        List<string> columns = new List<string>();
                        foreach (DataColumn column in table.Columns)
                        {
                            // Each column becomes its quoted name followed by the type from
                            // SqlType; an Int32 column Qty gives the quoted Qty followed by
                            // integer.
                            columns.Add(SRS_DB_Manager.QuoteName(column.ColumnName) + " " + SRS_SQL_Utilities.SqlType(column.DataType, out odbcType));
                        }

                        // Columns Qty (Int32) and Note (String) give CREATE TABLE with the quoted
                        // table name and the quoted Qty integer, Note text; a table with no
                        // columns gives an empty list, which PostgreSQL accepts.
                        string sql = String.Format("CREATE TABLE {0} ({1})", SRS_DB_Manager.QuoteName(tableName), String.Join(", ", columns));
                        new OdbcCommand(sql, conn).ExecuteNonQuery();
                        tablesCreated.Add(tableName);
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        /// <summary>Inserts every row of the XML data into the document's tables, in one transaction.</summary>
        public void PeformSQLBulkCopy(string xmlFile, string schemaFile)
        {
            DataSet ds = SRS_XML_DSSetup.ReadXmlData(xmlFile, schemaFile);

            using (OdbcConnection conn = new OdbcConnection(this.ConnectionString))
            {
                conn.Open();
                // One transaction covers every table, so any failed insert rolls back all rows
                // already inserted, while the tables themselves remain.
                OdbcTransaction trans = conn.BeginTransaction();

                try
                {
                    foreach (DataTable table in ds.Tables)
                    {
                        // One command per table is built once and executed once per row with fresh
                        // parameter values.
                        OdbcCommand cmd = new OdbcCommand(String.Empty, conn, trans);
                        List<string> columns = new List<string>();
                        List<string> markers = new List<string>();
                        foreach (DataColumn column in table.Columns)
                        {
                            OdbcType odbcType;
                            SRS_SQL_Utilities.SqlType(column.DataType, out odbcType);
                            // ODBC binds ? markers by position, so parameters, column names and
                            // markers are added in the same loop and order; the parameter name
                            // only serves to look up the row's value.
                            cmd.Parameters.Add(column.ColumnName, odbcType);
                            columns.Add(SRS_DB_Manager.QuoteName(column.ColumnName));
                            markers.Add("?");
                        }
                        cmd.CommandText = String.Format("INSERT INTO {0} ({1}) VALUES ({2})", SRS_DB_Manager.QuoteName(table.TableName + "_" + this.DocumentGuid),
                                                        String.Join(", ", columns), String.Join(", ", markers));

                        foreach (DataRow row in table.Rows)
                        {
                            foreach (OdbcParameter parameter in cmd.Parameters)
                            {
                                object value = row[parameter.ParameterName];
                                // Values of columns mapped to text, such as String, Char or Guid,
                                // are sent as strings; DBNull passes through unchanged and is
                                // stored as NULL.
                                parameter.Value = (parameter.OdbcType == OdbcType.NText && value != DBNull.Value) ? Convert.ToString(value) : value;
                            }
                            cmd.ExecuteNonQuery();
                        }
                    }

                    trans.Commit();
                }
                catch
                {
                    trans.Rollback();
                    throw;
                }
            }
        }

        #endregion

        #region Private methods

        /// <summary>The PostgreSQL type of a column; odbcType is the parameter type its values are inserted with.</summary>
        private static string SqlType(Type type, out OdbcType odbcType)
        {
            odbcType = OdbcType.NText;
            // NText is preset, so every type that reaches the default branch is inserted as text.
            // Int16 shares integer with Int32, and Single shares double precision with Double; all
            // other type codes, including String, Byte and UInt32, become text.
            switch (Type.GetTypeCode(type))
            {
                case TypeCode.Int16:
                case TypeCode.Int32: odbcType = OdbcType.Int; return "integer";
                case TypeCode.Int64: odbcType = OdbcType.BigInt; return "bigint";
                case TypeCode.Decimal: odbcType = OdbcType.Decimal; return "numeric";
                case TypeCode.Single:
                case TypeCode.Double: odbcType = OdbcType.Double; return "double precision";
                case TypeCode.DateTime: odbcType = OdbcType.DateTime; return "timestamp";
                case TypeCode.Boolean: odbcType = OdbcType.Bit; return "boolean";
                default: return "text";
            }
        }

        #endregion
    }
}
