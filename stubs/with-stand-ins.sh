#!/bin/bash
# Runs a command with the stand-ins of stubs/ in place: the web API server (server.py) on
# 127.0.0.1:8642, drivers looked up in the working directory (LD_LIBRARY_PATH=.), and a display
# from Xvfb. The server stops with the command. Use: stubs/with-stand-ins.sh COMMAND...
python3 "$(dirname "$0")/server.py" 2> /dev/null &
server=$!
trap 'kill $server' EXIT
until (echo > /dev/tcp/127.0.0.1/8642) 2> /dev/null; do kill -0 $server || exit 1; sleep 0.2; done
LD_LIBRARY_PATH=. xvfb-run -a "$@"
