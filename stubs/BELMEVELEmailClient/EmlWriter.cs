// Part of the stand-ins for BELMEVELEmailClient.exe and SYSPROOfficeCloud.exe, written from our callers
// (Helper.SendEmail, CloudEmail.SendEmailViaCloud); this one file is compiled into both programs.
// Writes one <EmailItem> of the <OutLook> email XML as an RFC 822 .eml message into the local outbox:
// $DRAROVIK_OUTBOX if set, else <temp>/DraroVik_Outbox.
using System;
using System.Globalization;
using System.IO;
using System.Text;
using System.Xml;

namespace BELMEVELStubs
{
    internal static class EmlWriter
    {
        #region Private Properties
        private const string Sender = "DraroVik <drarovik@localhost>";
        #endregion

        #region Internal Methods

        internal static string OutboxFolder()
        {
            try
            {
                string outbox = Environment.GetEnvironmentVariable("DRAROVIK_OUTBOX");
                if (string.IsNullOrEmpty(outbox))
                    outbox = Path.Combine(Path.GetTempPath(), "DraroVik_Outbox");
                Directory.CreateDirectory(outbox);
                return outbox;
            }
            catch (Exception)
            {
                throw;
            }
        }

        // One header line; the value is kept on one line and RFC 2047 encoded when not plain ASCII.
        internal static string Header(string Name, string Value)
        {
            try
            {
                return Name + ": " + EncodeWord(Value.Replace("\r", " ").Replace("\n", " ")) + "\r\n";
            }
            catch (Exception)
            {
                throw;
            }
        }

        // Writes the email item as a new .eml file in the outbox and returns its path. ExtraHeaders are
        // ready-made header lines (see Header). A missing attachment throws FileNotFoundException, before
        // anything is written.
        internal static string WriteEml(XmlNode EmailItem, string ExtraHeaders)
        {
            try
            {
                string boundary = "=_DraroVik_" + Guid.NewGuid().ToString("N");
                string body = GetValue(EmailItem, "Body");
                bool plainBody = IsAscii(body);
                StringBuilder eml = new StringBuilder();

                eml.Append(Header("From", Sender));
                AddAddressHeader(eml, "To", GetValue(EmailItem, "To"));
                AddAddressHeader(eml, "Cc", GetValue(EmailItem, "CC"));
                AddAddressHeader(eml, "Bcc", GetValue(EmailItem, "Bcc"));
                eml.Append(Header("Subject", GetValue(EmailItem, "Subject")));
                DateTimeOffset now = DateTimeOffset.Now;
                eml.Append(Header("Date", now.ToString("ddd, dd MMM yyyy HH:mm:ss ", CultureInfo.InvariantCulture)
                    + now.ToString("zzz", CultureInfo.InvariantCulture).Replace(":", "")));
                eml.Append(Header("Message-ID", "<" + Guid.NewGuid().ToString("N") + "@localhost>"));
                eml.Append(ExtraHeaders);
                eml.Append("MIME-Version: 1.0\r\n");
                eml.Append("Content-Type: multipart/mixed; boundary=\"" + boundary + "\"\r\n\r\n");

                eml.Append("--" + boundary + "\r\n");
                eml.Append("Content-Type: text/plain; charset=utf-8\r\n");
                eml.Append("Content-Transfer-Encoding: " + (plainBody ? "7bit" : "base64") + "\r\n\r\n");
                if (plainBody)
                    eml.Append(body.Replace("\r\n", "\n").Replace("\n", "\r\n"));
                else
                    eml.Append(Convert.ToBase64String(Encoding.UTF8.GetBytes(body), Base64FormattingOptions.InsertLineBreaks));
                eml.Append("\r\n");

                foreach (XmlNode attachment in EmailItem.SelectNodes("Attachments/Attachment"))
                {
                    string fileName = attachment.InnerText.Trim();
                    if (string.IsNullOrEmpty(fileName))
                        continue;
                    if (File.Exists(fileName) == false)
                        throw new FileNotFoundException("Could not find attachment '" + fileName + "'.", fileName);

                    string name = EncodeWord(Path.GetFileName(fileName)).Replace("\"", "'");
                    string type = string.Compare(Path.GetExtension(fileName), ".pdf", true) == 0 ? "application/pdf" : "application/octet-stream";
                    eml.Append("--" + boundary + "\r\n");
                    eml.Append("Content-Type: " + type + "; name=\"" + name + "\"\r\n");
                    eml.Append("Content-Transfer-Encoding: base64\r\n");
                    eml.Append("Content-Disposition: attachment; filename=\"" + name + "\"\r\n\r\n");
                    eml.Append(Convert.ToBase64String(File.ReadAllBytes(fileName), Base64FormattingOptions.InsertLineBreaks));
                    eml.Append("\r\n");
                }
                eml.Append("--" + boundary + "--\r\n");

                string emlFile = Path.Combine(OutboxFolder(), DateTime.Now.ToString("yyyyMMdd_HHmmss_") + Guid.NewGuid().ToString("N") + ".eml");
                File.WriteAllText(emlFile + ".tmp", eml.ToString(), Encoding.ASCII);
                File.Move(emlFile + ".tmp", emlFile);
                return emlFile;
            }
            catch (Exception)
            {
                throw;
            }
        }

        #endregion

        #region Private Methods

        private static string GetValue(XmlNode EmailItem, string NodeName)
        {
            XmlNode aNode = EmailItem.SelectSingleNode(NodeName);
            return (aNode == null) ? string.Empty : aNode.InnerText.Trim();
        }

        // ';'-separated recipients become a ', '-separated header; an empty list writes no header.
        private static void AddAddressHeader(StringBuilder Eml, string Name, string Recipients)
        {
            StringBuilder list = new StringBuilder();
            foreach (string recipient in Recipients.Split(';'))
                if (string.IsNullOrEmpty(recipient.Trim()) == false)
                    list.Append((list.Length == 0 ? string.Empty : ", ") + recipient.Trim());
            if (list.Length > 0)
                Eml.Append(Header(Name, list.ToString()));
        }

        private static bool IsAscii(string Value)
        {
            foreach (char c in Value)
                if (c > 127)
                    return false;
            return true;
        }

        private static string EncodeWord(string Value)
        {
            return IsAscii(Value) ? Value : "=?utf-8?B?" + Convert.ToBase64String(Encoding.UTF8.GetBytes(Value)) + "?=";
        }

        #endregion
    }
}
