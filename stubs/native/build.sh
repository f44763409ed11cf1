#!/usr/bin/env bash
# Builds each C stand-in of a native library, stubs/native/<name>.c, into <outdir>/lib<name>.so.
set -euo pipefail
dir="$(cd "$(dirname "$0")" && pwd)"
out="${1:?usage: build.sh <outdir>}"
mkdir -p "$out"
for f in "$dir"/*.c; do
  gcc -shared -fPIC -O2 -Wall -o "$out/lib$(basename "$f" .c).so" "$f" -lm -lpthread
done
