#!/usr/bin/env bash
# Builds the site, then serves http://localhost:8080/SampleClient.aspx, with the provider stand-in, until stopped.
set -e
cd "$(dirname "$0")"
dotnet build src/OAuthClient.csproj -nologo -v q
mkdir -p .run
trap 'kill $(jobs -p) 2>/dev/null; wait' EXIT
trap exit INT TERM
python3 stubs/sample-provider.py &
fastcgi-mono-server4 /applications=/:"$PWD/src/" /socket=tcp:127.0.0.1:9000 &
nginx -p "$PWD/" -c nginx.conf -e .run/error.log &
wait
