#!/usr/bin/env bash
# Builds the site and serves http://127.0.0.1:8080/WebForm2.aspx (Mono's FastCGI host behind nginx)
# until stopped; "bash run.sh test" runs tests/test.sh against it instead, then stops everything.
set -e
cd "$(dirname "$0")"
mkdir -p logs
dotnet build src/SaveImage.csproj -v q -nologo
trap 'kill $(jobs -p) 2>/dev/null' EXIT
fastcgi-mono-server4 /applications=/:$PWD/src /socket=tcp:127.0.0.1:9000 >logs/mono.log 2>&1 &
nginx -p "$PWD" -c nginx.conf &
if [ "$1" = test ]; then bash tests/test.sh; else wait; fi
