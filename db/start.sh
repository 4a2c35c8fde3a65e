#!/usr/bin/env bash
# Starts Debian's MariaDB on 127.0.0.1:3307 in /tmp/er_db, with the root
# password that Form1 hands my_SQL, and loads er_programmer.sql.
set -e
here=$(cd "$(dirname "$0")" && pwd)
dir=/tmp/er_db
login=(--no-defaults --protocol=tcp -h127.0.0.1 -P3307 -uroot "-p<DB_PASSWORD>")
if ! mariadb-admin "${login[@]}" status >/dev/null 2>&1; then
    rm -rf "$dir" && mkdir -p "$dir"
    mariadb-install-db --no-defaults --datadir="$dir/data" --user=root >/dev/null
    mariadbd --no-defaults --datadir="$dir/data" --user=root --bind-address=127.0.0.1 --port=3307 \
        --socket="$dir/socket" --pid-file="$dir/pid" >"$dir/log" 2>&1 &
    for i in {1..150}; do mariadb-admin --no-defaults -S "$dir/socket" -uroot status >/dev/null 2>&1 && break; sleep 0.2; done
    mariadb --no-defaults -S "$dir/socket" -uroot -e "ALTER USER root@localhost IDENTIFIED BY '<DB_PASSWORD>'"
fi
mariadb "${login[@]}" <"$here/er_programmer.sql"
