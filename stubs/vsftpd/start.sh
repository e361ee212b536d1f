#!/usr/bin/env bash
# Starts the vendor FTP server stand-in (vsftpd.conf beside this script) in the foreground:
#   start.sh FOLDER [PORT]   serves FOLDER (patches/<version>/*.zip, updates/<version>/*.zip) on ftp://127.0.0.1:PORT (2121)
set -euo pipefail
folder="$(cd "$1" && pwd)"
mkdir -p /var/run/vsftpd/empty
exec /usr/sbin/vsftpd "$(dirname "$0")/vsftpd.conf" -oanon_root="$folder" -olisten_port="${2:-2121}"
