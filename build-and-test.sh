#!/usr/bin/env bash
# Builds every project of MelbeNor.sln and runs the tests under Mono.
set -euo pipefail
cd "$(dirname "$0")"
dotnet build MelbeNor.sln -c Release
packages=$(dotnet nuget locals global-packages --list | sed 's/^global-packages: //')
# -noshadow: ImageMagick's native library is looked for beside the test assembly, not in a shadow copy.
# The tests' encrypted user storage lives under $HOME, so HOME points at a scratch folder.
scratch=$(mktemp -d)
trap 'rm -rf "$scratch"' EXIT
MONO_IOMAP=all HOME="$scratch" mono "$packages/xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
    tests/MelbeNor.Tests/bin/Release/net48/MelbeNor.Tests.dll -noshadow
