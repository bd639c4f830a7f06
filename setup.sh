#!/usr/bin/env bash
# Installs what a clean machine lacks to build and test the suite: Mono (runs the net48 tests),
# LibreOffice Writer (Word-to-PDF conversion behind the Aspose.Words stand-in) and the Mono
# dllmap that lets SQLite's native loader find libdl.
set -euo pipefail
missing=()
command -v mono >/dev/null 2>&1 || missing+=(mono-complete)
command -v soffice >/dev/null 2>&1 || missing+=(libreoffice-writer)
if [ ${#missing[@]} -gt 0 ]; then
  export DEBIAN_FRONTEND=noninteractive
  apt-get update
  apt-get install -y "${missing[@]}"
fi
mkdir -p ~/.mono
if ! grep -qs 'dll="dl"' ~/.mono/config; then
  echo '<configuration><dllmap dll="dl" target="libdl.so.2" os="!windows"/></configuration>' > ~/.mono/config
fi
