#!/usr/bin/env bash
# Builds the launcher, lays out a game folder outside the source tree (the build output, a few
# generated game data files, their signed manifest and a launcher-config.json) and starts it.
set -euo pipefail
cd "$(dirname "$0")"
./build.sh
game=${DORBEVEX_GAME_DIR:-${TMPDIR:-/tmp}/dorbevex-game}
rm -rf "$game" && mkdir -p "$game/data"
cp -r src/bin/Debug/net48/. "$game"
head -c 1048576 /dev/urandom > "$game/data/dorbevex.grf"
echo '<clientinfo><servername>DorbeVex</servername></clientinfo>' > "$game/data/clientinfo.xml"
stubs/sign-manifest.sh "$game" 1.0.0 data/dorbevex.grf data/clientinfo.xml
cat > "$game/launcher-config.json" <<JSON
{
  "NewsTitle": "TEMPORADA DE INVERNO",
  "NewsText": "Eventos de neve em todas as cidades até o fim do mês.",
  "WebsiteUrl": "https://dorbevex.example/",
  "DiscordUrl": "https://discord.example/dorbevex"
}
JSON
echo "Game folder: $game"
cd "$game"
if [ -n "${DISPLAY:-}" ]; then mono DorbeVexLauncher.exe; else xvfb-run -a mono DorbeVexLauncher.exe; fi
