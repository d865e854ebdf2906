/*
 * Password-protects an already exported PDF through SetPDFlocked in the native PDFLock.dll, but
 * only when EncryptLevel is non-zero; MasterPassword and UserPassword must be set before
 * EncryptPDFDocument runs.
 */
using System;
using System.Runtime.InteropServices;

namespace DraroVik {
    /// <summary>
    /// Encrypt pdf file
    /// </summary>
    static class PdfEncrypt {
        internal static int EncryptLevel = 0;
        internal static string MasterPassword;
        internal static string UserPassword;

        [DllImport("PDFLock.dll", EntryPoint = "SetPDFlocked", ExactSpelling = true, CharSet = CharSet.Ansi, SetLastError = true)]
        internal static extern int SetPDFlocked( string FileName, string mp, string up, string enc, int print, int copy, int change, int fill, int comm, int cont, int doca, int prlow );

        internal static void EncryptPDFDocument(string ExportFileName) {
            try {
                if (EncryptLevel != 0) {
                    // Strength is always "128", and of the eight permission flags only print and
                    // prlow are 1. Any non-zero return counts as failure and is thrown with its
                    // code in the message.
                    int Result = SetPDFlocked(ExportFileName, MasterPassword, UserPassword, "128", 1, 0, 0, 0, 0, 0, 0, 1);
                    if (Result != 0) {
                        throw new Exception(String.Format("The PDF document '{0}' could not be encrypted (error {1})", ExportFileName, Result));
                    }
                    Helper.WriteLogMessage("PDF Document encrypted");
                }
            } catch (Exception Ex) {
                throw Ex;
            }
        }
    }
}
