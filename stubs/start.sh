#!/bin/bash
# Starts the finance services stand-in on a free loopback port, then the console device with http_proxy
# pointing at it. Arguments go to the device: [storage folder] [--light]. The stand-in's request log goes to stderr.
set -e
cd "$(dirname "$0")/.."
dotnet build Currencies.sln -v q --nologo >&2
fifo=$(mktemp -u) && mkfifo "$fifo"
dotnet stubs/FinanceServer/bin/Debug/net10.0/FinanceServer.dll --urls http://127.0.0.1:0 > "$fifo" &
server=$!
trap 'kill $server; rm -f "$fifo"' EXIT
exec 3< "$fifo"
until [[ $line == *"Now listening on: "* ]]; do read -r line <&3; done
port=${line##*:}
grep --line-buffered -v -e '^info:' -e '^      ' <&3 >&2 &
http_proxy=http://127.0.0.1:$port dotnet stubs/PhoneHost/bin/Debug/net10.0/PhoneHost.dll "$@"
