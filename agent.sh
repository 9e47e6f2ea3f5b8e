#!/usr/bin/env bash
# Starts or stops the agent (007) under Mono's service host; run ./build.sh first.
#   ./agent.sh start   start it as a service (in the background)
#   ./agent.sh stop    stop it
#   ./agent.sh run     run it in the foreground (Ctrl+C stops it)
# Its data (settings, sqlcba.cfg with the port, Logs/Agent-<date>.log) goes to
# ~/.local/share/GalviRen Backup, or $XDG_DATA_HOME/GalviRen Backup.
cd "$(dirname "$0")"
export MONO_IOMAP=all
agent=007_TalreRixAgent/bin/Release/net48/TalreRix.Agent.exe
lock=${AGENT_LOCK:-/tmp/talrerix-agent.lock}
case "$1" in
    start) rm -f "$lock"; mono-service -l:"$lock" "$agent" ;;
    stop) kill "$(cat "$lock")" ;;
    run) rm -f "$lock"; exec mono-service --no-daemon -l:"$lock" "$agent" ;;
    *) echo "usage: $0 start|stop|run"; exit 2 ;;
esac
