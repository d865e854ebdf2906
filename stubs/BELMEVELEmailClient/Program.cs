// Stand-in for BELMEVELEmailClient.exe, the Outlook/MAPI email client that Helper.getEmailClientName names,
// written from our callers. It is started with one argument, the quoted path of an XML file:
//  - <EmailRecipients> (formEmail.showAddressBook): the names in To and Cc are resolved against AddressBook.txt
//    (next to this program) and written to the OutputFilename as <EmailRecipients><To/><Cc/></EmailRecipients>.
//  - <OutLook><EmailItems><EmailItem> (Helper.SendEmail): each item is written as an .eml into the outbox
//    (see EmlWriter), its recipients' names resolved as Outlook does on sending. An item sent without being shown
//    (Show='False') to no one is refused, as Outlook refuses it. Exit code 0 when done, 1 with a message on stderr when not.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Xml;
using BELMEVELStubs;

namespace BELMEVELEmailClient
{
    static class Program
    {
        #region Main
        static int Main(string[] args)
        {
            try
            {
                if (args.Length < 1)
                    throw new ArgumentException("Usage: BELMEVELEmailClient.exe \"<xml file>\"");

                XmlDocument xmlDoc = new XmlDocument();
                xmlDoc.Load(args[0].Trim('"'));

                if (xmlDoc.DocumentElement.Name == "EmailRecipients")
                    ResolveRecipients(xmlDoc);
                else if (xmlDoc.DocumentElement.Name == "OutLook")
                {
                    Dictionary<string, string> addressBook = ReadAddressBook();
                    foreach (XmlNode emailItem in xmlDoc.SelectNodes("/OutLook/EmailItems/EmailItem"))
                    {
                        string recipients = string.Empty;
                        foreach (XmlNode aNode in emailItem.SelectNodes("To | CC | Bcc"))
                            recipients += aNode.InnerText = Resolve(aNode.InnerText, addressBook);
                        if (recipients.Length == 0 && emailItem.SelectSingleNode("@Show[.='False']") != null)
                            throw new InvalidDataException("There must be at least one name in the To, Cc, or Bcc box.");
                        Console.WriteLine(EmlWriter.WriteEml(emailItem, string.Empty));
                    }
                }
                else
                    throw new InvalidDataException("Unknown XML document '" + xmlDoc.DocumentElement.Name + "'.");

                return 0;
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("BELMEVELEmailClient: " + ex.Message);
                return 1;
            }
        }
        #endregion

        #region Private Methods

        private static void ResolveRecipients(XmlDocument xmlDoc)
        {
            try
            {
                XmlNode outputNode = xmlDoc.SelectSingleNode("/EmailRecipients/OutputFilename");
                if (outputNode == null || string.IsNullOrEmpty(outputNode.InnerText.Trim()))
                    throw new InvalidDataException("Invalid XML document.  'OutputFilename' value is missing.");
                string outputFile = outputNode.InnerText.Trim();
                Dictionary<string, string> addressBook = ReadAddressBook();

                XmlDocument result = new XmlDocument();
                result.AppendChild(result.CreateElement("EmailRecipients"));
                foreach (string nodeName in new[] { "To", "Cc" })
                {
                    XmlNode aNode = xmlDoc.SelectSingleNode("/EmailRecipients/" + nodeName);
                    result.DocumentElement.AppendChild(result.CreateElement(nodeName)).InnerText =
                        Resolve(aNode == null ? string.Empty : aNode.InnerText, addressBook);
                }

                // formEmail reads the file once it is not empty and this program has ended: write it whole, then move it in place
                string tempFile = outputFile + ".tmp";
                result.Save(tempFile);
                if (File.Exists(outputFile))
                    File.Delete(outputFile);
                File.Move(tempFile, outputFile);
            }
            catch (Exception)
            {
                throw;
            }
        }

        // Lines 'Name <address>': both the name and the address (any case) look up the address.
        private static Dictionary<string, string> ReadAddressBook()
        {
            Dictionary<string, string> addressBook = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
            try
            {
                string bookFile = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "AddressBook.txt");
                if (File.Exists(bookFile))
                {
                    foreach (string line in File.ReadAllLines(bookFile))
                    {
                        int open = line.LastIndexOf('<');
                        int close = line.LastIndexOf('>');
                        if (line.TrimStart().StartsWith("#") || open < 0 || close < open)
                            continue;
                        string address = line.Substring(open + 1, close - open - 1).Trim();
                        addressBook[line.Substring(0, open).Trim()] = address;
                        addressBook[address] = address;
                    }
                }
                return addressBook;
            }
            catch (Exception)
            {
                throw;
            }
        }

        // Each ';'-separated name found in the address book becomes its address; unknown names stay as typed.
        private static string Resolve(string Recipients, Dictionary<string, string> AddressBook)
        {
            StringBuilder resolved = new StringBuilder();
            foreach (string recipient in Recipients.Split(';'))
            {
                string name = recipient.Trim();
                if (string.IsNullOrEmpty(name) == false)
                    resolved.Append((AddressBook.ContainsKey(name) ? AddressBook[name] : name) + ";");
            }
            return resolved.ToString();
        }

        #endregion
    }
}
