#!/usr/bin/env bash
# Starts the stand-ins for the vendor's services on loopback, after ./build.sh: Azurite (blob
# storage, port 10000) and stubs/CloudServices (authentication, user management, error reports,
# SignalR; port $CLOUD_PORT, 8080 by default), with their data under $CLOUD_DATA
# (~/.local/share/cloud-services by default). Ctrl+C stops both.
#   ./services.sh [--account EMAIL:PASSWORD] [--new-version VERSION --new-version-url URL]
# Without --account the account is user@example.com with the password secret.
cd "$(dirname "$0")"
port=${CLOUD_PORT:-8080}
data=${CLOUD_DATA:-${XDG_DATA_HOME:-$HOME/.local/share}/cloud-services}
mkdir -p "$data/azurite"
azurite-blob --blobHost 127.0.0.1 --blobPort 10000 --location "$data/azurite" --skipApiVersionCheck --loose --silent --disableTelemetry &
azurite=$!
trap 'kill $azurite' EXIT
case " $* " in *" --account "*) account=() ;; *) account=(--account user@example.com:secret) ;; esac
mono stubs/CloudServices/bin/Release/net48/CloudServices.exe --port "$port" --data "$data" \
    --blob http://127.0.0.1:10000/devstoreaccount1 "${account[@]}" "$@"
