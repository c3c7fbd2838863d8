#!/bin/bash
# ./build.sh        builds everything
# ./build.sh test   builds, then runs the tests (needs the database of ./db.sh; under xvfb-run when there is no display)
set -euo pipefail
cd "$(dirname "$0")"
dotnet build tests/eFiscalTray.Tests/eFiscalTray.Tests.csproj -c Release -nologo -v q
if [ "${1:-}" = test ]; then
  runner=$(ls ~/.nuget/packages/xunit.runner.console/2.9.3/tools/net48/xunit.console.exe)
  run="mono $runner tests/eFiscalTray.Tests/bin/Release/net48/eFiscalTray.Tests.dll -parallel none -noshadow"
  # A home of their own: Mono's Windows Forms keep state there (the file dialog's last folder, which may
  # name a folder that is gone), and the forms the tests drive must not depend on it.
  export HOME=$(mktemp -d)
  if [ -z "${DISPLAY:-}" ]; then xvfb-run -a $run; else $run; fi
fi
