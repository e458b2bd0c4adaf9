#!/usr/bin/env bash
# Builds the library (with the native stand-ins of stubs/), the example and the tests, then runs the tests.
set -eo pipefail
cd "$(dirname "$0")"
dotnet build example/Example.csproj
dotnet build tests/Zalmevio.Tests.csproj
runner=$(find "${NUGET_PACKAGES:-$HOME/.nuget/packages}/xunit.runner.console/2.9.3/tools/net48" -name xunit.console.exe)
xvfb-run -a mono "$runner" tests/bin/Debug/net48/Zalmevio.Tests.dll -noshadow
