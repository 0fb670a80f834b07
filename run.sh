#!/usr/bin/env bash
# Builds the site and the SQL Server stand-in, starts the stand-in and serves
# http://127.0.0.1:8080/WebForm2.aspx (Mono's FastCGI host behind nginx) until stopped;
# "bash run.sh test" runs tests/test.sh against them instead, on a new database, then stops them.
set -e
cd "$(dirname "$0")"
mkdir -p logs
dotnet build src/SaveImage.csproj -v q -nologo
dotnet build stubs/SqlServer -v q -nologo
export DB=logs/SaveImage.db
[ "$1" = test ] && DB=logs/test.db && rm -f $DB
trap 'kill $(jobs -p) 2>/dev/null' EXIT
dotnet stubs/SqlServer/bin/SqlServer.dll src/ImageUpload.sql $DB &
export SQL_PID=$!
fastcgi-mono-server4 /applications=/:$PWD/src /socket=tcp:127.0.0.1:9000 >logs/mono.log 2>&1 &
nginx -p "$PWD" -c nginx.conf &
if [ "$1" = test ]; then bash tests/test.sh; else wait; fi
