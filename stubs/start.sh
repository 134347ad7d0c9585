#!/usr/bin/env bash
# Starts the stand-ins that FrameworkCom's jobs and tests run against here (see README.md):
# MariaDB on 127.0.0.1 in place of the customer's SQL Anywhere databases, loaded from ims.sql,
# the system ODBC DSN IMS on Debian's MariaDB Connector/ODBC, and VendorServer in place of the vendor's web services.
# Installs what is missing from Debian's packages first. Safe to run again: it reloads ims.sql and restarts VendorServer.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)

missing=""
for package in mono-complete mariadb-server odbc-mariadb unixodbc; do
  dpkg -s "$package" >/dev/null 2>&1 || missing="$missing $package"
done
if [ -n "$missing" ]; then
  apt-get update
  DEBIAN_FRONTEND=noninteractive apt-get install -y $missing
fi

if ! mysqladmin ping --silent >/dev/null 2>&1; then
  service mariadb start >/dev/null
fi
for i in $(seq 60); do mysqladmin ping --silent >/dev/null 2>&1 && break; sleep 1; done
mysql < "$here/ims.sql"

cat > /etc/odbc.ini <<'INI'
[IMS]
Description=Stand-in for the IMS SQL Anywhere databases
Driver=MariaDB Unicode
Server=127.0.0.1
Port=3306
Database=DBA
INI

dotnet build "$here/VendorServer/VendorServer.csproj" -c Release -v q -nologo >/dev/null
pkill -f 'VendorServer.exe' 2>/dev/null || true
nohup mono "$here/VendorServer/bin/Release/net48/VendorServer.exe" http://127.0.0.1:8089/ >/tmp/VendorServer.log 2>&1 &
for i in $(seq 30); do curl -s -o /dev/null http://127.0.0.1:8089/ && break; sleep 1; done
echo "stand-ins started: MariaDB, DSN IMS, VendorServer at http://127.0.0.1:8089/"
