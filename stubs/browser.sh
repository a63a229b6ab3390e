#!/bin/sh
# Stand-in browser for xdg-open ($BROWSER): records each URL it is given, one a line, in $BROWSER_LOG.
for url; do echo "$url" >> "$BROWSER_LOG"; done
