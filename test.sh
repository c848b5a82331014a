#!/bin/bash
# Сборка и тесты со стенд-ином прибора на /dev/ttyUSB725: bash test.sh
set -e
cd "$(dirname "$0")"
dotnet build tests -v q -nologo
xvfb-run -a stubs/line.sh dotnet test tests --no-build -nologo
