#!/usr/bin/env bash
# Starts the stand-ins for the vendor's services on loopback, after ./build.sh: Azurite (blob
# storage, https on port 10000) and stubs/CloudServices (authentication, user management, error reports,
# SignalR; port $CLOUD_PORT, 8080 by default), with their data under $CLOUD_DATA
# (~/.local/share/cloud-services by default). Ctrl+C stops both.
#   ./services.sh [--account EMAIL:PASSWORD] [--new-version VERSION --new-version-url URL]
# Without --account the account is user@example.com with the password secret.
cd "$(dirname "$0")"
port=${CLOUD_PORT:-8080}
data=${CLOUD_DATA:-${XDG_DATA_HOME:-$HOME/.local/share}/cloud-services}
mkdir -p "$data/azurite"
# Azurite serves https (the agent downloads blobs only from https links): a certificate for
# 127.0.0.1, made once and added to Mono's certificate store of this user.
if [ ! -f "$data/cert.pem" ]; then
    openssl req -x509 -newkey rsa:2048 -nodes -days 365 -subj /CN=127.0.0.1 -addext subjectAltName=IP:127.0.0.1 \
        -keyout "$data/key.pem" -out "$data/cert.pem" 2>/dev/null && cert-sync --quiet --user "$data/cert.pem"
fi
azurite-blob --blobHost 127.0.0.1 --blobPort 10000 --location "$data/azurite" --cert "$data/cert.pem" --key "$data/key.pem" \
    --skipApiVersionCheck --loose --silent --disableTelemetry &
azurite=$!
trap 'kill $azurite' EXIT
case " $* " in *" --account "*) account=() ;; *) account=(--account user@example.com:secret) ;; esac
mono stubs/CloudServices/bin/Release/net48/CloudServices.exe --port "$port" --data "$data" \
    --blob https://127.0.0.1:10000/devstoreaccount1 "${account[@]}" "$@"
