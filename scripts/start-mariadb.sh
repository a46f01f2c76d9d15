#!/usr/bin/env bash
# Starts Debian's MariaDB on 127.0.0.1:3306 with a private data folder, in the background, and
# creates what the application server would already have: the database mce and the platform
# account (the one the provider host's ProviderHost.exe.config names).
set -e
data=${MARIADB_DATA:-/tmp/dratavia-mariadb}
sock=$data/mysqld.sock
if ! mysqladmin --socket="$sock" -uroot ping >/dev/null 2>&1; then
	if [ ! -d "$data/mysql" ]; then
		mkdir -p "$data"
		mysql_install_db --user=root --datadir="$data" >"$data/install.log" 2>&1
	fi
	mysqld --user=root --datadir="$data" --socket="$sock" --port=3306 --bind-address=127.0.0.1 \
		--pid-file="$data/mysqld.pid" --log-error="$data/error.log" >/dev/null 2>&1 &
	for i in $(seq 60); do
		mysqladmin --socket="$sock" -uroot ping >/dev/null 2>&1 && break
		sleep 1
	done
fi
mysql --socket="$sock" -uroot <<'SQL'
DELETE FROM mysql.global_priv WHERE User = '';
FLUSH PRIVILEGES;
CREATE DATABASE IF NOT EXISTS mce;
GRANT ALL PRIVILEGES ON *.* TO platform IDENTIFIED BY 'platform' WITH GRANT OPTION;
SQL
echo "MariaDB ready on 127.0.0.1:3306 (data in $data)"
