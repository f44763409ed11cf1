#!/usr/bin/env bash
# Builds the C stand-ins of the native libraries: lib<name>.so into the given folder.
set -euo pipefail
out=${1:?usage: build.sh <outdir>}
mkdir -p "$out"
cd "$(dirname "$0")"
for src in *.c; do
  gcc -shared -fPIC -O2 -Wall -o "$out/lib${src%.c}.so" "$src" -lm -lpthread
done
