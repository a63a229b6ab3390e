#!/usr/bin/env bash
# Stand-in for the game's HTTPS patch server: serves DIR (integrity-manifest.json, its .sig and
# patch/<paths>) over HTTPS on localhost with openssl s_server -WWW. A self-signed certificate for
# localhost is made on first use and trusted for Mono (cert-sync --user); it is never committed.
# Usage: patch-server.sh DIR [PORT]   (PORT defaults to $PATCH_SERVER_PORT, else 8443)
set -euo pipefail
certs=${XDG_CACHE_HOME:-$HOME/.cache}/dorbevex-patch-server
if [ ! -f "$certs/cert.pem" ]; then
  mkdir -p "$certs"
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj /CN=localhost -addext subjectAltName=DNS:localhost \
    -keyout "$certs/key.pem" -out "$certs/cert.pem" 2>/dev/null
  cert-sync --user "$certs/cert.pem" >/dev/null
fi
cd "$1"
exec openssl s_server -quiet -WWW -accept "localhost:${2:-${PATCH_SERVER_PORT:-8443}}" -cert "$certs/cert.pem" -key "$certs/key.pem"
