#!/usr/bin/env bash
# Builds the launcher, lays out a game folder outside the source tree (the build output, a few
# game data files to repair and a launcher-config.json), starts the patch server stand-in on
# localhost for them and starts the launcher with the shell and browser stand-ins; the server
# stops when the launcher exits.
set -euo pipefail
cd "$(dirname "$0")"
./build.sh
game=${DORBEVEX_GAME_DIR:-${TMPDIR:-/tmp}/dorbevex-game}
served=$game-patch-server
port=${PATCH_SERVER_PORT:-8443}
rm -rf "$game" "$served" && mkdir -p "$game/data" "$served/data"
# The patch server holds the signed manifest and the official files under patch/.
head -c 1048576 /dev/urandom > "$served/data/dorbevex.grf"
echo '<clientinfo><servername>DorbeVex</servername></clientinfo>' > "$served/data/clientinfo.xml"
stubs/sign-manifest.sh "$served" 1.0.0 data/dorbevex.grf data/clientinfo.xml
mkdir "$served/patch" && mv "$served/data" "$served/patch/"
# The game folder misses clientinfo.xml and has an altered dorbevex.grf, for the launcher to repair.
cp -r src/bin/Debug/net48/. "$game"
head -c 1048576 /dev/urandom > "$game/data/dorbevex.grf"
cat > "$game/launcher-config.json" <<JSON
{
  "NewsTitle": "TEMPORADA DE INVERNO",
  "NewsText": "Eventos de neve em todas as cidades até o fim do mês.",
  "WebsiteUrl": "https://dorbevex.example/",
  "DiscordUrl": "https://discord.example/dorbevex",
  "ManifestUrl": "https://localhost:$port/integrity-manifest.json",
  "ManifestSignatureUrl": "https://localhost:$port/integrity-manifest.sig",
  "PatchBaseUrl": "https://localhost:$port/patch",
  "GameExecutable": "game-client.sh",
  "GameArguments": "--server dorbevex --lang pt"
}
JSON
stubs/patch-server.sh "$served" "$port" &
server=$!
trap 'kill $server' EXIT
until (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null; do sleep 0.2; done
# SITE and DISCORD reach the stand-in browser through the shell stand-in.
export BROWSER=$PWD/stubs/browser.sh BROWSER_LOG=$game/opened-urls.txt
launch=(env LD_PRELOAD="$PWD/stubs/bin/libshellopen.so" mono DorbeVexLauncher.exe)
echo "Game folder: $game; links opened with SITE and DISCORD are recorded in $BROWSER_LOG"
cd "$game"
if [ -n "${DISPLAY:-}" ]; then "${launch[@]}"; else xvfb-run -a "${launch[@]}"; fi
