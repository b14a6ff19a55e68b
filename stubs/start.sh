#!/usr/bin/env bash
# The start against the stand-ins: certificates, the stand-in server, stubs/mstsc and stubs/xdg-open
# on PATH and the stand-in settings in the settings folder, then the program (its arguments are
# passed on).
set -euo pipefail
root="$(cd "$(dirname "$0")/.." && pwd)"
port="${FENLELIO_STUB_PORT:-5443}"
bash "$root/stubs/certs.sh"
dotnet build "$root/FenleLio/FenleLio.csproj" -nologo -v q >/dev/null
dotnet build "$root/stubs/Server/Server.csproj" -nologo -v q >/dev/null
log="$(mktemp -t fenlelio-stub-server.XXXXXX.log)"
dotnet "$root/stubs/Server/bin/Debug/net10.0/Server.dll" --urls "https://localhost:$port" >"$log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null' EXIT
until grep -q "Stub server:" "$log"; do
  kill -0 $server 2>/dev/null || { cat "$log"; exit 1; }
  sleep 0.2
done
head -n 1 "$log" >&2
settings="${XDG_DATA_HOME:-$HOME/.local/share}/FenleLio"
mkdir -p "$settings"
cat >"$settings/appsettings.json" <<JSON
{
  "BaseUrl": "https://localhost:$port/",
  "Environment": "Other",
  "AzureAd": { "ClientId": "00000000-0000-0000-0000-000000000000", "RedirectUri": "http://localhost",
               "Authority": "https://localhost:$port/stub-tenant/" },
  "RdpSigningUrl": "https://localhost:$port/api/SignRdpContent/SignContent"
}
JSON
PATH="$root/stubs/mstsc:$root/stubs/xdg-open:$PATH" dotnet "$root/FenleLio/bin/Debug/net10.0/FenleLio.dll" "$@"
