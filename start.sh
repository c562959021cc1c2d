#!/bin/bash
# Builds, starts the web-services stand-in (stubs/Services), then the program with the settings that
# point it at the stand-ins and a fresh data folder. The program prints the URL to open; Ctrl-C stops both.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Kazoo.sln -nologo -v q -clp:ErrorsOnly
data=$(mktemp -d)
dotnet stubs/Services/bin/Debug/net10.0/Services.dll --port 0 --ca "$data/ca.pem" > "$data/services.out" &
services=$!
trap 'kill $services 2>/dev/null' EXIT
until grep -qs '^listening' "$data/services.out"; do sleep 0.2; done
proxy=http://$(sed -n 's/^listening //p' "$data/services.out")
export HTTPS_PROXY=$proxy HTTP_PROXY=$proxy https_proxy=$proxy http_proxy=$proxy
export NO_PROXY=127.0.0.1,localhost no_proxy=127.0.0.1,localhost
export SSL_CERT_FILE="$data/ca.pem" XDG_DATA_HOME="$data"
echo "browser: chromium --proxy-server=$proxy <URL> (pages of outside services, e.g. the registration frame)" >&2
dotnet Peldevio/bin/Debug/net10.0/Peldevio.dll "$@"
