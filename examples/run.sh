#!/usr/bin/env bash
# Starts the example host on the sample inputs. The inputs name /tmp/DraroVik as their folder, and the control
# deletes its inputs, so the samples are copied there first; relative paths below are in that folder.
# Usage: examples/run.sh Method Argument1 Argument2 [Method Argument1 Argument2 ...]
#   e.g. examples/run.sh CreateDocument document-preview.xml ""
here=$(cd "$(dirname "$0")" && pwd)
rm -rf /tmp/DraroVik && mkdir -p /tmp/DraroVik && cp -r "$here/data/." /tmp/DraroVik/
cd /tmp/DraroVik || exit 1
if [ -n "$DISPLAY" ]; then exec mono "$here/../bin/Host.exe" "$@"; fi
exec xvfb-run -a mono "$here/../bin/Host.exe" "$@"
