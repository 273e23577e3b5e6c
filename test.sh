#!/usr/bin/env bash
# Builds the service and its tests, starts the service on a fresh database and runs all tests.
set -e
cd "$(dirname "$0")"
dotnet build tests -nologo -v q
service mariadb start
mysql -uroot -e "DROP DATABASE IF EXISTS visualinsight"
./start.sh
mono ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe tests/bin/Debug/net48/Tests.dll
