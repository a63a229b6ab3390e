#!/bin/sh
# Stand-in for the DorbeVex game client: opens a window titled like the client's debug console,
# showing its folder and the arguments it was given, and runs until that window is closed or the
# process is killed.
exec xmessage -title "FroggoClient debug console" "DorbeVex client stand-in in $(pwd) with: $*"
