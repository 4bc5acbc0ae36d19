#!/usr/bin/env bash
# Starts the program with the stand-ins of this folder: the MongoDB stand-in on 127.0.0.1:27017,
# the cloud stand-in on http://127.0.0.1:5090 and the gateway hub stand-in on 127.0.0.1:15001
# (type its commands here). Arguments go to the program, e.g.
# --DependencyModule:CloudSyncEnabled=true. Ctrl+C stops all.
set -euo pipefail
cd "$(dirname "$0")/.."
[ -d stubs/mongodb/smartmongo ] || (cd stubs/mongodb && npm install --no-audit --no-fund)
dotnet build Solriren.sln -v quiet -nologo
node stubs/mongodb/server.js 27017 &
trap 'kill $(jobs -p) 2>/dev/null' EXIT
(cd stubs/CloudServer && dotnet run --no-build) &
(sleep 5; cd Solriren.Web && dotnet run --no-build -- "$@") &
dotnet run --no-build --project stubs/GatewayHub
