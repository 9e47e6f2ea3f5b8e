#!/usr/bin/env bash
# Starts or stops the SQL Server stand-in (stubs/SqlServer) on 127.0.0.1; run ./build.sh first.
#   ./sqlserver.sh start   start it in the background (its log: sqlserver.log in the data folder)
#   ./sqlserver.sh stop    stop it
#   ./sqlserver.sh run     run it in the foreground, writing each statement it runs (Ctrl+C stops it)
# Settings: SQLSERVER_DATA (the data folder, ~/.local/share/SqlServer), SQLSERVER_PORT (1433),
# SQLSERVER_LOGIN (sa) and SQLSERVER_PASSWORD (Stand-in1): its sysadmin login.
cd "$(dirname "$0")"
data=${SQLSERVER_DATA:-${XDG_DATA_HOME:-$HOME/.local/share}/SqlServer}
server=stubs/SqlServer/bin/Release/net48/TalreRix.SqlServer.exe
args=(--data "$data" --port "${SQLSERVER_PORT:-1433}" --login "${SQLSERVER_LOGIN:-sa}" --password "${SQLSERVER_PASSWORD:-Stand-in1}")
pidfile=$data/sqlserver.pid
case "$1" in
    start) mkdir -p "$data"; nohup mono "$server" "${args[@]}" --log yes >>"$data/sqlserver.log" 2>&1 & echo $! >"$pidfile" ;;
    stop) kill "$(cat "$pidfile")" && rm -f "$pidfile" ;;
    run) exec mono "$server" "${args[@]}" --log yes ;;
    *) echo "usage: $0 start|stop|run"; exit 2 ;;
esac
