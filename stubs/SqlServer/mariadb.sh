#!/usr/bin/env bash
# Stands in for the SQL Server instance: starts, loads and stops a private MariaDB server
# (run with --sql-mode=MSSQL) that the SQL Server stand-in provider connects to.
#   mariadb.sh start DATADIR PORT    create DATADIR on first use, start the server, add user pos/pos
#   mariadb.sh load DATADIR FILE...  feed SQL files to it through its socket
#   mariadb.sh stop DATADIR          stop the server
set -euo pipefail

cmd="${1:-}"
shift || true

socket_of() { echo "$1/mariadb.sock"; }

client() {
    local datadir="$1"
    shift
    mariadb --no-defaults --protocol=socket --socket="$(socket_of "$datadir")" -u root "$@"
}

case "$cmd" in
    start)
        datadir="$(realpath -m "$1")"
        port="$2"
        if [ ! -d "$datadir/data/mysql" ]; then
            mkdir -p "$datadir/data"
            mariadb-install-db --no-defaults --user=root --datadir="$datadir/data" \
                --auth-root-authentication-method=socket --skip-test-db --lower-case-table-names=1 >"$datadir/install.log" 2>&1
        fi
        mariadbd --no-defaults --user=root --datadir="$datadir/data" \
            --socket="$(socket_of "$datadir")" --pid-file="$datadir/mariadb.pid" \
            --bind-address=127.0.0.1 --port="$port" --sql-mode=MSSQL --lower-case-table-names=1 \
            --character-set-server=utf8mb4 --collation-server=utf8mb4_general_ci \
            --log-error="$datadir/mariadb.err" >/dev/null 2>&1 &
        for _ in $(seq 1 120); do
            if client "$datadir" -e "SELECT 1" >/dev/null 2>&1; then
                break
            fi
            sleep 0.5
        done
        client "$datadir" -e "SELECT 1" >/dev/null
        client "$datadir" -e "CREATE USER IF NOT EXISTS 'pos'@'%' IDENTIFIED BY 'pos';
            CREATE USER IF NOT EXISTS 'pos'@'localhost' IDENTIFIED BY 'pos';
            GRANT ALL PRIVILEGES ON *.* TO 'pos'@'%' WITH GRANT OPTION;
            GRANT ALL PRIVILEGES ON *.* TO 'pos'@'localhost' WITH GRANT OPTION;
            FLUSH PRIVILEGES;"
        echo "MariaDB answers on 127.0.0.1:$port (socket $(socket_of "$datadir"))"
        ;;
    load)
        datadir="$(realpath -m "$1")"
        shift
        for file in "$@"; do
            client "$datadir" <"$file"
        done
        ;;
    stop)
        datadir="$(realpath -m "$1")"
        if [ -f "$datadir/mariadb.pid" ]; then
            pid="$(cat "$datadir/mariadb.pid")"
            kill "$pid" 2>/dev/null || true
            for _ in $(seq 1 120); do
                kill -0 "$pid" 2>/dev/null || break
                sleep 0.5
            done
        fi
        ;;
    *)
        echo "usage: $0 start DATADIR PORT | load DATADIR FILE... | stop DATADIR" >&2
        exit 2
        ;;
esac
