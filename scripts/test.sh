#!/bin/bash
# Builds the whole back end and runs its tests under Mono, starting the stand-ins they need.
set -e
cd "$(dirname "$0")/.."
bash scripts/install.sh
export MONO_IOMAP=all
dotnet build Draverix.slnx -v quiet -nologo
dotnet test tests/Draverix.Tests --no-build -nologo
