// Stand-in for the SAP Crystal Reports runtime (Report Application Server: ClientDoc, Controllers, DataDefModel):
// the members the control calls to make a new report, written from its callers.
using System.Collections.Generic;
using CrystalDecisions.CrystalReports.Engine;
using CrystalDecisions.ReportAppServer.Controllers;
using CrystalDecisions.ReportAppServer.DataDefModel;

namespace CrystalDecisions.ReportAppServer.DataDefModel
{
    public interface PropertyBag
    {
        void Add(string key, object value);
    }

    public class PropertyBagClass : Dictionary<string, object>, PropertyBag
    {
    }

    public enum CrConnectionInfoKindEnum { crConnectionInfoKindCRQE = 5 }

    public class ConnectionInfoClass
    {
        public PropertyBag Attributes { get; set; }
        public CrConnectionInfoKindEnum Kind { get; set; }
    }

    public interface Table
    {
        string Name { get; set; }
        string QualifiedName { get; set; }
        string Alias { get; set; }
        ConnectionInfoClass ConnectionInfo { get; set; }
    }

    public class TableClass : Table
    {
        public string Name { get; set; }
        public string QualifiedName { get; set; }
        public string Alias { get; set; }
        public ConnectionInfoClass ConnectionInfo { get; set; }
    }
}

namespace CrystalDecisions.ReportAppServer.Controllers
{
    public class DatabaseController
    {
        private readonly ReportDocument report;

        internal DatabaseController(ReportDocument report)
        {
            this.report = report;
        }

        /// <summary>Adds the table to the report; an XML table (Local XML File, Local Schema File) brings its data.</summary>
        public void AddTable(Table table, object relatedTableLinks)
        {
            // relatedTableLinks is ignored in this stub, whereas the RAS DatabaseController links
            // the new table to the tables given there.
            this.report.AddTable(table);
        }
    }
}

namespace CrystalDecisions.ReportAppServer.ClientDoc
{
    public interface ISCDReportClientDocument
    {
        bool AutoClose { get; set; }
        DatabaseController DatabaseController { get; }
        void New();
        void Close();
    }

    internal class ReportClientDocument : ISCDReportClientDocument
    {
        private readonly ReportDocument report;

        internal ReportClientDocument(ReportDocument report)
        {
            this.report = report;
            this.DatabaseController = new DatabaseController(report);
        }

        public bool AutoClose { get; set; }
        public DatabaseController DatabaseController { get; private set; }

        public void New()
        {
            this.report.New();
        }

        public void Close()
        {
            this.report.Close();
        }
    }
}
