#!/usr/bin/env bash
# Starts the program: the API server stand-in on 127.0.0.1, then the phone host with the app.
# Commands are read from standard input (see README.md); the server stops when the host quits.
set -euo pipefail
cd "$(dirname "$0")"
PORT="${PORT:-5080}"
export CYVALIX_API_URL="http://127.0.0.1:$PORT"
dotnet build stubs/AndroidHost/AndroidHost.csproj -v q -nologo >&2
dotnet build stubs/Server/Server.csproj -v q -nologo >&2
dotnet run --project stubs/Server --no-build -- --urls "$CYVALIX_API_URL" >&2 &
SERVER=$!
trap 'kill $SERVER 2>/dev/null || true' EXIT
until curl -s -o /dev/null "$CYVALIX_API_URL/Auctions?userId=0"; do sleep 0.5; done
dotnet run --project stubs/AndroidHost --no-build -- "$@"
