#!/bin/bash
# Поднимает стенд-ин измерителя (E725Sim) на /dev/ttyUSB725 и выполняет команду: stubs/line.sh команда...
set -e
here=$(cd "$(dirname "$0")" && pwd)
export E725_STUBS=$here/bin
mkdir -p "$E725_STUBS"
gcc -shared -fPIC -o "$E725_STUBS/ptyline.so" "$here/ptyline.c" -ldl
mcs -r:System.Numerics -out:"$E725_STUBS/E725Sim.exe" "$here/E725Sim.cs" >/dev/null
socat pty,link=/dev/ttyUSB725,raw,echo=0,ignoreeof EXEC:"mono $E725_STUBS/E725Sim.exe" 2>"$E725_STUBS/E725Sim.log" &
trap "kill $!" EXIT
while [ ! -e /dev/ttyUSB725 ]; do sleep 0.1; done
export LD_PRELOAD=$E725_STUBS/ptyline.so
"$@"
