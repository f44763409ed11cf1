#!/usr/bin/env bash
# Builds each C stand-in of a native library, stubs/native/<name>.c, into <outdir>/lib<name>.so.
# A source that stands for several libraries lists their names in <name>.names: one lib<each>.so is built.
# The libraries listed in Plugins.names are also copied where RalmeTor looks for them (Plugins.CheckDll):
# <outdir>/Plugins/<name>.so, the player's Plugins folder.
set -euo pipefail
dir="$(cd "$(dirname "$0")" && pwd)"
out="${1:?usage: build.sh <outdir>}"
mkdir -p "$out"
for f in "$dir"/*.c; do
  names=$(basename "$f" .c)
  if [ -f "${f%.c}.names" ]; then names=$(cat "${f%.c}.names"); fi
  for n in $names; do
    gcc -shared -fPIC -O2 -Wall -o "$out/lib$n.so" "$f" -lm -lpthread
  done
done
for n in $(cat "$dir/Plugins.names" 2>/dev/null); do
  mkdir -p "$out/Plugins"
  cp "$out/lib$n.so" "$out/Plugins/$n.so"
done
