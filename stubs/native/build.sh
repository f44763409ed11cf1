#!/usr/bin/env bash
# Builds each C stand-in of a native library, stubs/native/<name>.c, into <outdir>/lib<name>.so.
# A source that stands for several libraries lists their names in <name>.names: one lib<each>.so is built.
# Each is also linked as <outdir>/Plugins/<name>.so and <outdir>/Plugins/x86_64/<name>.so, where a (64-bit) player
# keeps its native plugins (the code checks there that a plugin is installed before it calls it); the point-cloud
# encoder stand-in, a program beside the binaries, is linked in Plugins/x86_64 too, where the importers look for it.
set -euo pipefail
dir="$(cd "$(dirname "$0")" && pwd)"
out="${1:?usage: build.sh <outdir>}"
mkdir -p "$out/Plugins/x86_64"
for f in "$dir"/*.c; do
  names=$(basename "$f" .c)
  if [ -f "${f%.c}.names" ]; then names=$(cat "${f%.c}.names"); fi
  for n in $names; do
    gcc -shared -fPIC -O2 -Wall -o "$out/lib$n.so" "$f" -lm -lpthread
    ln -sf "../lib$n.so" "$out/Plugins/$n.so"
    ln -sf "../../lib$n.so" "$out/Plugins/x86_64/$n.so"
  done
done
if [ -f "$out/octopclenc.exe" ]; then ln -sf ../../octopclenc.exe "$out/Plugins/x86_64/octopclenc.exe"; fi
