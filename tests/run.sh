#!/bin/bash
# Builds the tests and runs them under Xvfb with the xunit console runner.
set -e
cd "$(dirname "$0")/.."
dotnet build tests/Designer.Tests.csproj -c Debug
dotnet build example/Example.csproj -c Debug
pkgs=$(dotnet nuget locals global-packages --list | sed 's/^[^:]*: *//')
MONO_IOMAP=all xvfb-run -a -s "-screen 0 1280x1024x24" mono "$pkgs/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe" tests/bin/Debug/net48/Designer.Tests.dll -parallel none
