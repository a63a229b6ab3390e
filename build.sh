#!/usr/bin/env bash
# Installs what the launcher needs on a new Debian machine (Mono, Xvfb, openssl; NuGet packages
# through the restore) and builds the launcher and its tests. test.sh and start.sh call it.
set -euo pipefail
cd "$(dirname "$0")"
packages=(mono-devel libgdiplus xvfb xauth ca-certificates-mono openssl)
missing=$(for p in "${packages[@]}"; do dpkg -s "$p" >/dev/null 2>&1 || echo "$p"; done)
if [ -n "$missing" ]; then
  sudo=$([ "$(id -u)" = 0 ] || echo sudo)
  $sudo apt-get update -qq
  $sudo env DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
dotnet build tests/DorbeVexLauncher.Tests -nologo -v q
