#!/bin/sh
# Stand-in for the SPECTRUM device, not product code: starts and stops a virtual serial pair, whose
# program end is linked as /dev/ttyUSB0, and the device stand-in (DeviceStandIn) at its other end.
#   device.sh start [--no-device] [--image FILE] [--id HEX]   pair and stand-in (--no-device: pair only)
#   device.sh stop
# The stand-in writes what it receives to FILE (default /tmp/spectrum-device.hex). The program must
# run with LD_PRELOAD=bin/DeviceStandIn/ptyshim.so to open the pty (see ../README.md).
ROOT=$(cd "$(dirname "$0")/.." && pwd)
RUN=/tmp/spectrum-device

stop() {
    # The stand-in keeps nothing unwritten, so it is not asked to end but ended.
    for name in device:KILL socat:TERM; do
        signal=${name#*:}
        name=${name%:*}
        if [ -f "$RUN.$name.pid" ]; then
            pid=$(cat "$RUN.$name.pid")
            kill -s "$signal" "$pid" 2>/dev/null
            # Until it has ended; an ended child may stay a zombie for a while.
            while ps -o stat= -p "$pid" | grep -qv Z; do sleep 0.05; done
            rm -f "$RUN.$name.pid"
        fi
    done
    rm -f /dev/ttyUSB0 "$RUN.pty"
}

wait_for() {
    tries=0
    while [ ! -e "$1" ]; do
        tries=$((tries + 1))
        [ $tries -gt 400 ] && { echo "device.sh: $1 did not appear" >&2; exit 1; }
        sleep 0.05
    done
}

case "$1" in
start)
    shift
    stop
    socat pty,raw,echo=0,link=/dev/ttyUSB0 "pty,raw,echo=0,link=$RUN.pty" &
    echo $! > "$RUN.socat.pid"
    wait_for /dev/ttyUSB0
    wait_for "$RUN.pty"
    [ "$1" = --no-device ] && exit 0
    IMAGE=$RUN.hex
    [ "$1" = --image ] && IMAGE=$2
    rm -f "$IMAGE"
    mono "$ROOT/bin/DeviceStandIn/DeviceStandIn.exe" --port "$RUN.pty" --image "$IMAGE" "$@" &
    echo $! > "$RUN.device.pid"
    wait_for "$IMAGE"
    ;;
stop)
    stop
    ;;
*)
    echo "usage: $0 start [--no-device] [--image FILE] [--id HEX] | stop" >&2
    exit 2
    ;;
esac
