#!/usr/bin/env bash
# Stand-in for a serial cable: a socat pty pair, /tmp/er_port (the program's
# end, the port to save for device 1) and /tmp/er_module (the module's end), and the
# LD_PRELOAD library /tmp/pty_modem_lines.so that lets Mono open a pty; then
# the stand-in module (module.c) on the far end, capturing into /tmp/er_capture.
set -e
here=$(cd "$(dirname "$0")" && pwd)
gcc -shared -fPIC -o /tmp/pty_modem_lines.so "$here/pty_modem_lines.c" -ldl
pkill -f "socat pty,raw,echo=0,link=/tmp/er_port" || true
pkill -f er_module_standin || true
rm -f /tmp/er_port /tmp/er_module
socat pty,raw,echo=0,link=/tmp/er_port pty,raw,echo=0,link=/tmp/er_module &
while [ ! -e /tmp/er_port ] || [ ! -e /tmp/er_module ]; do sleep 0.1; done
gcc -o /tmp/er_module_standin "$here/module.c"
rm -f /tmp/er_capture
/tmp/er_module_standin /tmp/er_module /tmp/er_capture "${ER_MODULE_VERSION:-ER400TRS-03 V1.0.0}" "${ER_MODULE_SERIAL:-10001}" &
