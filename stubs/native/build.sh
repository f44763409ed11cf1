#!/usr/bin/env bash
# Builds each C stand-in of a native library, stubs/native/<name>.c, into <outdir>/lib<name>.so.
# A source that stands for several libraries lists their names in <name>.names: one lib<each>.so is built.
# Each is also linked as <outdir>/Plugins/<name>.so, where a player keeps its native plugins (the code checks
# there that a plugin is installed before it calls it).
set -euo pipefail
dir="$(cd "$(dirname "$0")" && pwd)"
out="${1:?usage: build.sh <outdir>}"
mkdir -p "$out/Plugins"
for f in "$dir"/*.c; do
  names=$(basename "$f" .c)
  if [ -f "${f%.c}.names" ]; then names=$(cat "${f%.c}.names"); fi
  for n in $names; do
    gcc -shared -fPIC -O2 -Wall -o "$out/lib$n.so" "$f" -lm -lpthread
    ln -sf "../lib$n.so" "$out/Plugins/$n.so"
  done
done
