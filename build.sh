#!/usr/bin/env bash
# Installs what the launcher needs on a new Debian machine (Mono, Xvfb, openssl, gcc and X11;
# NuGet packages through the restore), builds the launcher and its tests, puts the user32 stand-in
# and the game client stand-in into both launcher folders and builds the shell stand-in.
# test.sh and start.sh call it.
set -euo pipefail
cd "$(dirname "$0")"
packages=(mono-devel libgdiplus xvfb xauth ca-certificates-mono openssl gcc libx11-dev x11-utils xdg-utils)
missing=$(for p in "${packages[@]}"; do dpkg-query -W -f '${Status}\n' "$p" 2>/dev/null | grep -q " installed" || echo "$p"; done)
if [ -n "$missing" ]; then
  sudo=$([ "$(id -u)" = 0 ] || echo sudo)
  $sudo apt-get update -qq
  $sudo env DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >/dev/null
fi
dotnet build tests/DorbeVexLauncher.Tests -nologo -v q
mkdir -p stubs/bin
gcc -shared -fPIC -o stubs/bin/libuser32.so stubs/user32.c -lX11
gcc -shared -fPIC -o stubs/bin/libshellopen.so stubs/shell-open.c -ldl
for out in src/bin/Debug/net48 tests/DorbeVexLauncher.Tests/bin/Debug/net48; do
  cp stubs/bin/libuser32.so stubs/game-client.sh "$out/"
done
