// Our own implementation of the maker's SYSPROMA_SRS2013 library (namespace SYSPROMA_SRS):
// the SRS database (PostgreSQL through ODBC, SQL Server's replacement here) and a document's tables in it.
using System;
using System.Collections.Generic;
using System.Data.Odbc;

namespace SYSPROMA_SRS
{
    /// <summary>
    /// Two public operations share the private helpers: CheckIfTheDBExist makes sure the SRS
    /// database exists and hands back its connection string, and DropReportTables removes one
    /// document's tables from it. Both build their ODBC strings with BuildConnectionString, and the
    /// table list comes from GetReportTables, which SRS_Setup_ODBC_DataSource also uses to read the
    /// tables.
    /// </summary>
    public static class SRS_DB_Manager
    {
        #region Public methods

        /// <summary>Creates the SRS database when it is missing and returns the connection string to it.</summary>
        public static string CheckIfTheDBExist(string serverName, string databaseName, string userName, string password,
                                               bool integratedSecurity, string srsDatabaseName, object reserved)
        {
            try
            {
                // The check and the CREATE DATABASE run against the "postgres" database, because
                // the SRS database may not exist yet and so cannot be connected to.
                using (OdbcConnection conn = new OdbcConnection(SRS_DB_Manager.BuildConnectionString(serverName, "postgres", userName, password, integratedSecurity)))
                {
                    conn.Open();

                    // ODBC binds "?" placeholders by position, so the name given to AddWithValue
                    // does not matter; only the order of parameters counts.
                    OdbcCommand cmd = new OdbcCommand("SELECT COUNT(*) FROM pg_database WHERE datname = ?", conn);
                    cmd.Parameters.AddWithValue("datname", srsDatabaseName);
                    if (Convert.ToInt32(cmd.ExecuteScalar()) == 0)
                    {
                        // A database name cannot be a parameter, so it is quoted instead. Quoting
                        // keeps the name exactly as given ("SRS" stays upper case), which matches
                        // the exact datname comparison above; an unquoted name would be folded to
                        // lower case and checked under another name next time.
                        new OdbcCommand("CREATE DATABASE " + SRS_DB_Manager.QuoteName(srsDatabaseName), conn).ExecuteNonQuery();
                    }
                }

                // The returned string points at the SRS database itself, not at "postgres", and is
                // what callers pass on as the connection string.
                return SRS_DB_Manager.BuildConnectionString(serverName, srsDatabaseName, userName, password, integratedSecurity);
            }
            catch
            {
                throw;
            }
        }

        /// <summary>Drops every table of the document (every table whose name ends with _guid).</summary>
        public static void DropReportTables(string documentGuid, string serverName, string srsDatabaseName, string userName, string password,
                                            bool integratedSecurity)
        {
            try
            {
                using (OdbcConnection conn = new OdbcConnection(SRS_DB_Manager.BuildConnectionString(serverName, srsDatabaseName, userName, password, integratedSecurity)))
                {
                    conn.Open();

                    // GetReportTables has read the whole list and closed its reader before any
                    // DROP runs on the same connection.
                    foreach (string table in SRS_DB_Manager.GetReportTables(conn, documentGuid))
                    {
                        // IF EXISTS lets a table that vanished after the listing pass without an
                        // error.
                        new OdbcCommand("DROP TABLE IF EXISTS " + SRS_DB_Manager.QuoteName(table), conn).ExecuteNonQuery();
                    }
                }
            }
            catch
            {
                throw;
            }
        }

        #endregion

        #region Internal methods

        internal static string BuildConnectionString(string serverName, string databaseName, string userName, string password, bool integratedSecurity)
        {
            // The doubled braces give literal braces around the driver name, and the port is
            // always 5432. For example, server "db1" and database "srs" give "Driver={PostgreSQL
            // Unicode};Server=db1;Port=5432;Database=srs".
            OdbcConnectionStringBuilder connStr = new OdbcConnectionStringBuilder(String.Format("Driver={{PostgreSQL Unicode}};Server={0};Port=5432;Database={1}", serverName, databaseName));
            // With integrated security no Uid or Pwd is added, and the login is left to the
            // driver.
            if (!integratedSecurity)
            {
                connStr.Add("Uid", userName);
                connStr.Add("Pwd", password);
            }
            return connStr.ConnectionString;
        }

        /// <summary>The document's tables (in the current schema) whose names end with _guid.</summary>
        internal static List<string> GetReportTables(OdbcConnection conn, string documentGuid)
        {
            try
            {
                List<string> tables = new List<string>();
                // Only tables in current_schema() are listed. The GUID filter is applied here in
                // C#, not in SQL.
                OdbcCommand cmd = new OdbcCommand("SELECT table_name FROM information_schema.tables WHERE table_schema = current_schema()", conn);
                using (OdbcDataReader reader = cmd.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        string table = reader.GetString(0);
                        // The suffix match is ordinal and case-sensitive. With GUID "ab12",
                        // "SorMaster_ab12" matches but "SorMaster_AB12" does not.
                        if (table.EndsWith("_" + documentGuid, StringComparison.Ordinal)) { tables.Add(table); }
                    }
                }
                return tables;
            }
            catch
            {
                throw;
            }
        }

        internal static string QuoteName(string name)
        {
            // Embedded double quotes are doubled, so my"t becomes "my""t".
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        #endregion
    }
}
