#!/usr/bin/env bash
# Stand-in for the publisher's side: writes DIR/integrity-manifest.json for the given files of DIR
# (paths relative to DIR) and signs it with the stub key (RSA-PSS, SHA-256, salt length = digest).
# Usage: sign-manifest.sh DIR VERSION FILE...
set -euo pipefail
key=$(cd "$(dirname "$0")" && pwd)/publisher-key.pem
cd "$1"; version=$2; shift 2
entries=()
for file in "$@"; do
  entries+=("    { \"Path\": \"$file\", \"Size\": $(stat -c %s "$file"), \"Sha256\": \"$(sha256sum "$file" | cut -d' ' -f1)\" }")
done
{ printf '{\n  "Version": "%s",\n  "Files": [\n' "$version"; (IFS=$'\n'; printf '%s' "${entries[*]}" | sed '$!s/$/,/'); printf '\n  ]\n}\n'; } > integrity-manifest.json
openssl dgst -sha256 -sigopt rsa_padding_mode:pss -sigopt rsa_pss_saltlen:digest -sign "$key" -out integrity-manifest.sig integrity-manifest.json
