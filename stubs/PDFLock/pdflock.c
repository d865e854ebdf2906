/*
 * Stand-in for the native PDFLock.dll, written from our caller (src/DraroVik/PdfEncrypt.cs):
 *   int SetPDFlocked(file, owner_pw, user_pw, enc, print, copy, change, fill, comm, cont, doca, prlow)
 * Encrypts the PDF file in place with libqpdf (written to a temp file beside it, then renamed over it):
 * 128-bit AES (R4), owner and user passwords as given. Every flag is a grant (1 = allowed):
 *   print  -> printing (full resolution)     copy -> extract text/graphics    change -> modify other
 *   fill   -> form filling                   comm -> annotate/comment & forms cont   -> accessibility
 *   doca   -> document assembly              prlow -> low-resolution printing (when print is 0)
 * Returns 0 on success, non-zero on failure.
 * Built by PDFLock.csproj: gcc -shared -fPIC -O2 -o PDFLock.dll pdflock.c -lqpdf
 */
#include <stdio.h>
#include <stdlib.h>
#include <string.h>
#include <unistd.h>
#include <sys/stat.h>
#include <qpdf/qpdf-c.h>

int SetPDFlocked(const char* file, const char* owner_pw, const char* user_pw, const char* enc,
                 int print, int copy, int change, int fill, int comm, int cont, int doca, int prlow)
{
    qpdf_data qpdf;
    struct stat st;
    char* tmp;
    int fd;
    int rc = 0;
    enum qpdf_r3_print_e printing = print ? qpdf_r3p_full : (prlow ? qpdf_r3p_low : qpdf_r3p_none);

    if (file == NULL || *file == '\0' || stat(file, &st) != 0)
        return 1;
    if (enc != NULL && *enc != '\0' && strcmp(enc, "128") != 0)
        return 2;   /* only 128-bit encryption is asked for */

    tmp = malloc(strlen(file) + 8);
    if (tmp == NULL)
        return 3;
    sprintf(tmp, "%s.XXXXXX", file);
    fd = mkstemp(tmp);
    if (fd < 0)
    {
        free(tmp);
        return 4;
    }
    close(fd);

    qpdf = qpdf_init();
    qpdf_silence_errors(qpdf);
    qpdf_set_suppress_warnings(qpdf, QPDF_TRUE);
    if (qpdf_read(qpdf, file, "") & QPDF_ERRORS)
        rc = 5;
    else if (qpdf_init_write(qpdf, tmp) & QPDF_ERRORS)
        rc = 6;
    else
    {
        qpdf_set_r4_encryption_parameters_insecure(qpdf, user_pw ? user_pw : "", owner_pw ? owner_pw : "",
            cont != 0, copy != 0, doca != 0, comm != 0, fill != 0, change != 0, printing,
            QPDF_TRUE /* encrypt metadata */, QPDF_TRUE /* AES */);
        if (qpdf_write(qpdf) & QPDF_ERRORS)
            rc = 7;
    }
    qpdf_cleanup(&qpdf);

    if (rc == 0)
    {
        chmod(tmp, st.st_mode & 07777);
        if (rename(tmp, file) != 0)
            rc = 8;
    }
    if (rc != 0)
        unlink(tmp);
    free(tmp);
    return rc;
}
