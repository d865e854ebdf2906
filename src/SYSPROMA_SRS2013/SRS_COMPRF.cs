// Our own implementation of the maker's SYSPROMA_SRS2013 library (namespace SYSPROMA_SRS):
// keeps the company profile (ReportCOMPRF) for the report that follows.
using System;
using System.Xml;

namespace SYSPROMA_SRS
{
    public static class SRS_COMPRF
    {
        #region Internal properties

        internal static XmlDocument CompanyProfile = null;

        #endregion

        #region Public methods

        public static void InitializeObject(XmlDocument xmlCOMPRF)
        {
            try
            {
                SRS_COMPRF.CompanyProfile = xmlCOMPRF;
            }
            catch
            {
                throw;
            }
        }

        #endregion
    }
}
