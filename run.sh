#!/usr/bin/env bash
# The project's two commands (see README):
#   bash run.sh test    install what is missing, start MariaDB and the stand-in servers, build,
#                       start the API, run the tests, stop everything it started
#   bash run.sh start   the same up to a running API on http://127.0.0.1:5080/, left running
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$PWD
RUN=${RUN_DIR:-/tmp/seldavia-run}
DB_PORT=3316

install() {
    if ! command -v mono >/dev/null || ! command -v mariadbd >/dev/null || ! command -v oathtool >/dev/null || ! command -v openssl >/dev/null; then
        apt-get update
        DEBIAN_FRONTEND=noninteractive apt-get install -y mono-complete mariadb-server oathtool openssl
    fi
}

stop() {
    for pid in "$RUN"/*.pid; do
        [ -f "$pid" ] && kill "$(cat "$pid")" 2>/dev/null || true
        rm -f "$pid"
    done
    bash stubs/SqlServer/mariadb.sh stop "$RUN/db" || true
}

wait_for() { # url [curl options]
    for _ in $(seq 1 120); do
        curl -s -o /dev/null "$@" && return 0
        sleep 1
    done
    echo "not answering: $1" >&2
    return 1
}

start() {
    install
    mkdir -p "$RUN"
    stop
    rm -rf "$RUN/db"
    bash stubs/SqlServer/mariadb.sh start "$RUN/db" "$DB_PORT"
    bash stubs/SqlServer/mariadb.sh load "$RUN/db" stubs/SqlServer/builtins.sql db/schema.sql
    dotnet build src/SeldaVia.Accounting.csproj -c Release -nologo -v q
    dotnet build stubs/Catalogue/Catalogue.csproj -c Release -nologo -v q
    # The catalogue is served over HTTPS with a certificate made for this run, which only the
    # API's Mono trusts (a certificate store of its own under $RUN/config).
    openssl req -x509 -newkey rsa:2048 -nodes -days 30 -subj /CN=localhost -addext subjectAltName=DNS:localhost \
        -keyout "$RUN/catalogue.key" -out "$RUN/catalogue.crt" 2>/dev/null
    rm -rf "$RUN/config"
    XDG_CONFIG_HOME="$RUN/config" cert-sync --quiet --user "$RUN/catalogue.crt" >/dev/null
    dotnet stubs/Catalogue/bin/Release/net10.0/Catalogue.dll --urls https://localhost:5081 \
        --Kestrel:Certificates:Default:Path="$RUN/catalogue.crt" --Kestrel:Certificates:Default:KeyPath="$RUN/catalogue.key" >"$RUN/catalogue.log" 2>&1 &
    echo $! >"$RUN/catalogue.pid"
    export XDG_CONFIG_HOME="$RUN/config"
    MONO_IOMAP=all mono src/bin/Release/net48/SeldaVia.Accounting.exe >"$RUN/api.log" 2>&1 &
    echo $! >"$RUN/api.pid"
    wait_for https://localhost:5081/ --cacert "$RUN/catalogue.crt"
    wait_for http://127.0.0.1:5080/
    echo "API on http://127.0.0.1:5080/ (log: $RUN/api.log); stop with: bash run.sh stop"
}

case "${1:-}" in
    start) start ;;
    stop) stop ;;
    test)
        start
        trap stop EXIT
        dotnet test tests/Accounting.Tests.csproj -nologo
        ;;
    *) echo "usage: bash run.sh test|start|stop" >&2; exit 2 ;;
esac
