#!/usr/bin/env bash
# The test command: installs what a fresh machine (the dotnet SDK alone) lacks, builds every
# part into bin/ and runs every test.
set -euo pipefail
cd "$(dirname "$0")"
need=()
command -v mono >/dev/null || need+=(mono-complete)
[ -f /usr/lib/mono/4.5/Mono.Data.Sqlite.dll ] || need+=(libmono-sqlite4.0-cil)
command -v openssl >/dev/null || need+=(openssl)
[ -x /usr/sbin/snmpd ] || need+=(snmpd)
if [ ${#need[@]} -gt 0 ]; then
  sudo=""; [ "$(id -u)" = 0 ] || sudo=sudo
  $sudo apt-get update
  DEBIAN_FRONTEND=noninteractive $sudo apt-get install -y "${need[@]}"
fi
export MONO_IOMAP=all
dotnet build BackEnd.sln
dotnet test tests/Tests.csproj --no-build
