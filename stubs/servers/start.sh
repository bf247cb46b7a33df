#!/usr/bin/env bash
# Starts the service stand-in (server.py) in the background and returns once it listens.
cd "$(dirname "$0")"
[ -f certs/server.pem ] || { echo "run ./install.sh first" >&2; exit 1; }
listens() { (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null; }
if listens; then
  for pid in $(pgrep -f 'python3 server\.py$'); do
    [ "$(readlink /proc/$pid/cwd)" = "$(pwd -P)" ] && { echo "service stand-in already listening"; exit 0; }
  done
  # the stand-in of another checkout keeps its settings and logs in its own folder: this folder's takes its place
  pkill -f 'python3 server\.py$'
  for i in $(seq 1 50); do listens || break; sleep 0.1; done
fi
python3 server.py > server.log 2>&1 &
for i in $(seq 1 50); do
  grep -q listening server.log 2>/dev/null && { echo "service stand-in listening (pid $!)"; exit 0; }
  kill -0 $! 2>/dev/null || break
  sleep 0.1
done
cat server.log >&2; exit 1
