#!/usr/bin/env bash
# Starts MariaDB and makes the module's database as MSF's defaults expect it (aski, user aski/aski) with the tables of db/*.sql.
set -euo pipefail
cd "$(dirname "$0")"
mariadb -uroot -e 'select 1' >/dev/null 2>&1 || service mariadb start >/dev/null
for i in $(seq 30); do mariadb -uroot -e 'select 1' >/dev/null 2>&1 && break; sleep 1; done
mariadb -uroot <<'SQL'
create database if not exists aski character set utf8mb4;
create user if not exists 'aski'@'localhost' identified by 'aski';
create user if not exists 'aski'@'%' identified by 'aski';
grant all on aski.* to 'aski'@'localhost';
grant all on aski.* to 'aski'@'%';
SQL
for f in schema.sql plans.sql forms.sql; do
	if [ -f "$f" ]; then mariadb -uroot aski < "$f"; fi
done
