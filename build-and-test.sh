#!/usr/bin/env bash
# Builds every project of MelbeNor.sln and runs the tests under Mono, with the account service
# stand-in running on the port that the tests' App.config points at.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build MelbeNor.sln -c Release
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
port=$(grep -o '127\.0\.0\.1:[0-9]*' tests/MelbeNor.Tests/App.config | cut -d: -f2)
mono stubs/AccountService/bin/Release/net48/AccountService.exe "$port" &
service=$!
# The tests' encrypted user storage lives under $HOME, so HOME points at a scratch folder.
scratch=$(mktemp -d)
trap 'kill $service; rm -rf "$scratch"' EXIT
for _ in $(seq 50); do (exec 3<>"/dev/tcp/127.0.0.1/$port") 2>/dev/null && break; sleep 0.2; done
# -noshadow: ImageMagick's native library is looked for beside the test assembly, not in a shadow copy.
MONO_IOMAP=all HOME="$scratch" mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
    tests/MelbeNor.Tests/bin/Release/net48/MelbeNor.Tests.dll -noshadow
