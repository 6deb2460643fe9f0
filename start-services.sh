#!/usr/bin/env bash
# Starts what the programs and tests need on this machine (run as root): PostgreSQL with the VBECS
# database created anew (Database/create-database.sql), and CUPS with the report printer's queue
# VBECS_Reports, which prints to the file /var/spool/vbecs/VBECS_Reports.pdf; and the pickup directory
# /var/spool/vbecs/mail, where the programs' alert e-mails are written.
set -euo pipefail
cd "$(dirname "$0")"

service postgresql start
until runuser -u postgres -- psql -q -c 'SELECT 1' >/dev/null 2>&1; do sleep 1; done
runuser -u postgres -- psql -q -v ON_ERROR_STOP=1 -f Database/create-database.sql

grep -q '^FileDevice Yes' /etc/cups/cups-files.conf || echo 'FileDevice Yes' >> /etc/cups/cups-files.conf
if pgrep -x cupsd >/dev/null; then pkill -x cupsd; while pgrep -x cupsd >/dev/null; do sleep 1; done; fi
cupsd
until lpstat -r >/dev/null 2>&1; do sleep 1; done
mkdir -p /var/spool/vbecs/mail
lpadmin -p VBECS_Reports -E -v file:///var/spool/vbecs/VBECS_Reports.pdf -m lsb/usr/cupsfilters/Generic-PDF_Printer-PDF.ppd 2>/dev/null
