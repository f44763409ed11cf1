#!/usr/bin/env bash
# Builds each C stand-in of a native library, stubs/native/<name>.c, into <outdir>/lib<name>.so.
# A source that stands for several libraries lists their names in <name>.names: one lib<each>.so is built.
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
