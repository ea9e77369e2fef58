#!/usr/bin/env bash
# Starts the portal replacement (stubs/Portal) and the program in the launcher (stubs/Silverlight/Launcher).
# usage: ./start.sh [--oob] [--initparams key=value,key=value] [--originversion version]   then type commands ("help" lists them)
# PORT picks the portal's port (5080); SILVERLIGHT_ISOSTORE the folder of the isolated storage;
# TMPDIR the folder of the single-instance lock (one program per TMPDIR) and of the portal's log and state;
# NOBUILD=1 skips the build.
set -u
cd "$(dirname "$0")"
port="${PORT:-5080}"
if [ -z "${NOBUILD:-}" ]; then
    dotnet build Player.slnx -v q -nologo > /tmp/lanbevik-build.log 2>&1 || { tail -20 /tmp/lanbevik-build.log; exit 1; }
fi
dotnet stubs/Portal/bin/Debug/net10.0/Portal.dll --Port "$port" --StateFile "${TMPDIR:-/tmp}/lanbevik-portal-state.json" \
    --CaFile "${TMPDIR:-/tmp}/lanbevik-portal-ca.pem" > "${TMPDIR:-/tmp}/lanbevik-portal.log" 2>&1 &
portal=$!
trap 'kill $portal 2>/dev/null' EXIT
for i in $(seq 1 100); do (echo > /dev/tcp/127.0.0.1/"$port") 2>/dev/null && break; sleep 0.1; done
export HTTP_PROXY="http://127.0.0.1:$port" HTTPS_PROXY="http://127.0.0.1:$port" NO_PROXY="127.0.0.1,localhost" SSL_CERT_FILE="${TMPDIR:-/tmp}/lanbevik-portal-ca.pem"
dotnet stubs/Silverlight/Launcher/bin/Debug/net10.0/Launcher.dll \
    Zaldalin.Lanbevik.Playerapp.Host/bin/Debug/net10.0/Zaldalin.Lanbevik.Playerapp.Host.dll "$@"
