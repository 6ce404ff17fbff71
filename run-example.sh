#!/usr/bin/env bash
# Builds the stand-in service and the example, starts the stand-in, waits for its port, runs the
# example under Mono, and stops the stand-in.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build stubs/LauncherService
dotnet build examples/CLCore.Example

dotnet stubs/LauncherService/bin/Debug/net10.0/LauncherService.dll &
service=$!
trap 'kill $service 2>/dev/null || true' EXIT
for attempt in $(seq 50); do
    if (exec 3<>/dev/tcp/127.0.0.1/5080) 2>/dev/null; then
        break
    fi
    sleep 0.2
done
mono examples/CLCore.Example/bin/Debug/net48/CLCore.Example.exe
