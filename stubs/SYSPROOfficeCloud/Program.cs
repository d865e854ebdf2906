// Stand-in for SYSPROOfficeCloud.exe, the Office 365 / Google sign-in program, written from our caller
// (CloudEmail.CallBELMEVELOfficeCloudProcess). Started as: SYSPROOfficeCloud.exe "<email xml>" sendmail
// It reads the <OutLook> email XML with the <BELMEVELOfficeIntegration> settings appended and writes each email
// item as an .eml into the outbox (see EmlWriter), with one X-BELMEVEL-Integration header per integration
// (e.g. MSOffice365, BELMEVELGoogleDocs) naming it and its settings, passwords left out.
// Exit codes as CloudEmail.CheckExitCode reads them: 0 sent, 404 email file not found,
// 10 not sent (the reason is in <temp>BELMEVEL_Integration_ErrorLog.txt).
// Note: on Linux an exit code is 8 bits, so 404 reaches the caller as 148 (404 & 0xFF).
using System;
using System.IO;
using System.Text;
using System.Xml;
using BELMEVELStubs;

namespace SYSPROOfficeCloud
{
    static class Program
    {
        #region Private Properties
        private static readonly string ErrorLog = Path.GetTempPath() + "BELMEVEL_Integration_ErrorLog.txt";
        #endregion

        #region Main
        static int Main(string[] args)
        {
            try
            {
                if (args.Length < 1 || File.Exists(args[0].Trim('"')) == false)
                    return 404;
                if (args.Length > 1 && string.Compare(args[1], "sendmail", true) != 0)
                    throw new ArgumentException("Unknown operation '" + args[1] + "'.");

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(args[0].Trim('"'));

                XmlNodeList emailItems = xmlDoc.SelectNodes("/OutLook/EmailItems/EmailItem");
                foreach (XmlNode emailItem in emailItems)
                {
                    XmlNode toNode = emailItem.SelectSingleNode("To");
                    if (toNode == null || toNode.InnerText.Replace(";", string.Empty).Trim().Length == 0)
                        throw new InvalidDataException("The email could not be sent: it has no recipient in 'To'.");
                }
                if (emailItems.Count == 0)
                    throw new InvalidDataException("The email could not be sent: there is no email item in '" + args[0] + "'.");

                string integrationHeaders = IntegrationHeaders(xmlDoc.SelectSingleNode("/OutLook/BELMEVELOfficeIntegration"));
                foreach (XmlNode emailItem in emailItems)
                    Console.WriteLine(EmlWriter.WriteEml(emailItem, integrationHeaders));

                return 0;
            }
            catch (Exception ex)
            {
                File.WriteAllText(ErrorLog, ex.Message);
                Console.Error.WriteLine("SYSPROOfficeCloud: " + ex.Message);
                return 10;
            }
        }
        #endregion

        #region Private Methods

        // One header a provider: 'MSOffice365; Name=value; ...' from its attributes and innermost elements.
        private static string IntegrationHeaders(XmlNode Integration)
        {
            StringBuilder headers = new StringBuilder();
            try
            {
                if (Integration == null)
                    return string.Empty;

                foreach (XmlNode provider in Integration.SelectNodes("*"))
                {
                    StringBuilder value = new StringBuilder(provider.Name);
                    foreach (XmlNode setting in provider.SelectNodes(".//@* | .//*[not(*)]"))
                    {
                        if (setting.Name.IndexOf("password", StringComparison.OrdinalIgnoreCase) < 0)
                            value.Append("; " + setting.Name + "=" + setting.InnerText.Trim());
                    }
                    headers.Append(EmlWriter.Header("X-BELMEVEL-Integration", value.ToString()));
                }
                return headers.ToString();
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion
    }
}
