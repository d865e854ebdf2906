#!/usr/bin/env bash
# Installs what is missing (Debian, as root), builds everything and runs the tests under Mono and Xvfb.
set -e
cd "$(dirname "$0")/.."
bash scripts/setup.sh
dotnet build examples/Host/Host.csproj
xvfb-run -a dotnet test tests/DraroVik.Tests.csproj
