# The phone stand-in (stands in for the Android phone): starts the services stand-in, then the phone with
# the app on it, which reads commands from standard input (help lists them). Arguments go to the phone:
# "offline" starts it without a connection, "dark" in the dark theme. PORT picks the proxy's port.
# Usage: bash stubs/Device/run.sh [offline] [dark]
set -euo pipefail
cd "$(dirname "$0")/../.."
port=${PORT:-18080}
dotnet build stubs/Server/Server.csproj -nologo -v q > /dev/null
dotnet build stubs/Device/Device.csproj -nologo -v q > /dev/null
work=$(mktemp -d)
dotnet stubs/Server/bin/Debug/net10.0/Server.dll stubs/Server/data.json --port "$port" > "$work/server.log" 2>&1 &
server=$!
trap 'kill $server 2> /dev/null; rm -rf "$work"' EXIT
for _ in $(seq 1 100); do
  grep -q "listening on" "$work/server.log" && break
  kill -0 $server 2> /dev/null || { cat "$work/server.log" >&2; exit 1; }
  sleep 0.2
done
mkdir -p "$work/home"
HOME="$work/home" HTTPS_PROXY="http://127.0.0.1:$port" SSL_CERT_FILE="$PWD/stubs/Server/ca.pem" \
  dotnet stubs/Device/bin/Debug/net10.0/Device.dll "$@"
