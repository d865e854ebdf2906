#!/usr/bin/env bash
# Installs and starts what the control needs on a Debian machine (run as root):
# Mono and Xvfb, PostgreSQL over ODBC (SQL Server's replacement), CUPS with cups-pdf queues (the printers),
# libqpdf (PDFLock.dll's replacement) and a Java runtime registered in Mono's registry.
set -e
here=$(cd "$(dirname "$0")" && pwd)
pkgs="mono-complete xvfb xauth postgresql unixodbc odbc-postgresql default-jre-headless cups cups-client printer-driver-cups-pdf
      libqpdf-dev qpdf poppler-utils gcc"
missing=$(for p in $pkgs; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
    apt-get update
    DEBIAN_FRONTEND=noninteractive apt-get install -y --no-install-recommends $missing
fi

# PostgreSQL: a role for the samples and the ODBC DSN they name
pg_ctlcluster 15 main start 2>/dev/null || service postgresql start
su postgres -c "psql -tAc \"SELECT 1 FROM pg_roles WHERE rolname='srs'\"" | grep -q 1 ||
    su postgres -c "psql -c \"CREATE ROLE srs LOGIN CREATEDB PASSWORD 'srs'\""
cat > /etc/odbc.ini <<INI
[SRSDocuments]
Driver = PostgreSQL Unicode
Servername = localhost
Port = 5432
Database = postgres
INI

# The Java runtime, registered as its Windows installer would (Mono keeps HKLM in /etc/mono/registry)
java_key=/etc/mono/registry/LocalMachine/software/javasoft/prefs
mkdir -p "$java_key"
[ -f "$java_key/values.xml" ] || echo "<values><value name=\"JavaHome\" type=\"string\">$(dirname "$(dirname "$(readlink -f "$(command -v java)")")")</value></values>" > "$java_key/values.xml"

# Printers: cups-pdf queues named as the sample inputs name them
service cups start >/dev/null 2>&1 || cupsd
for i in $(seq 1 20); do lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 0.5; done
# cups-pdf makes one PDF a job: the filters put the copies in it as pages, collated or not, PostScript jobs too (through
# the PDF filters, which collate as asked, and poppler's pdftops, which keeps the text readable)
ppd=$(mktemp) && sed '/^\*PCFileName/a *cupsManualCopies: True\n*cupsFilter2: "application/vnd.cups-pdf application/postscript 100 pdftops"' \
    /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd > "$ppd"
for q in Office_Printer Warehouse_Printer; do
    lpoptions -p "$q" 2>/dev/null | grep -q pdftops-renderer=pdftops ||
        lpadmin -p "$q" -E -v cups-pdf:/ -P "$ppd" -o pdftops-renderer-default=pdftops
done
rm -f "$ppd"
lpadmin -d Office_Printer
