#!/usr/bin/env bash
# Starts all the app needs: the REST API stand-in (http://localhost:5001), an SMTP server that
# prints each mail (localhost:2525), then the app from src/ on http://localhost:5000.
set -eu
cd "$(dirname "$0")"
if ! /usr/bin/python3 -c 'import aiosmtpd' 2>/dev/null; then
  apt-get update -q && apt-get install -y -q python3-aiosmtpd
fi
dotnet build stubs/RestApi
dotnet build src
/usr/bin/python3 -m aiosmtpd -n -l localhost:2525 &
smtp=$!
dotnet stubs/RestApi/bin/Debug/net10.0/RestApi.dll &
api=$!
trap 'kill $smtp $api 2>/dev/null' EXIT
cd src
dotnet run --no-build
