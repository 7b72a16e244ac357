#!/usr/bin/env bash
# Installs what a fresh machine lacks to build, start and test the library (Debian packages;
# the .NET SDK is already on the machine).
set -e
pkgs="mono-fastcgi-server4 nginx-light libgdiplus postgresql gcc curl python3-aiosmtpd zbar-tools tesseract-ocr"
missing=""
for p in $pkgs; do dpkg -s "$p" >/dev/null 2>&1 || missing="$missing $p"; done
if [ -n "$missing" ]; then
  apt-get update -q
  DEBIAN_FRONTEND=noninteractive apt-get install -y -q $missing
fi
