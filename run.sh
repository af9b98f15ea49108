#!/usr/bin/env bash
# Starts TalviTix here: the backend stand-in (stubs/Api) on localhost:5080, unless it already
# runs, then the phone stand-in (stubs/Host), which reads commands from standard input.
# `bash run.sh stop` stops the backend stand-in.
set -e
cd "$(dirname "$0")"
log="${TMPDIR:-/tmp}/talvitix-api.log"
pidfile="${TMPDIR:-/tmp}/talvitix-api.pid"
if [ "${1:-}" = stop ]; then
  [ -f "$pidfile" ] && kill "$(cat "$pidfile")" 2>/dev/null && echo "backend stand-in stopped" || echo "backend stand-in was not running"
  rm -f "$pidfile"
  exit 0
fi
dotnet build stubs/Api/Api.csproj -nologo -v q >/dev/null
dotnet build stubs/Host/Host.csproj -nologo -v q >/dev/null
if ! (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null; then
  nohup dotnet stubs/Api/bin/Debug/net10.0/TalviTix.Api.dll >"$log" 2>&1 &
  echo $! >"$pidfile"
  for _ in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null && break; sleep 0.2; done
  echo "(backend stand-in started on localhost:5080, log in $log; 'bash run.sh stop' stops it)"
fi
exec dotnet stubs/Host/bin/Debug/net10.0/TalviTix.Host.dll
