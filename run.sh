#!/bin/bash
# Builds, tests and starts the tray program under Mono with the stand-ins from stubs/ (README.md).
#   ./run.sh test    installs what is missing, builds, runs the tests
#   ./run.sh start   builds, starts the portal stand-in and the program (under Xvfb without DISPLAY)
set -e
cd "$(dirname "$0")"
root=$PWD
packages="mono-complete xvfb xauth trayer gcc libssl-dev libcjson-dev openssl python3"
bin=src/bin/Release/net48
export SELDERIO_STORE=${SELDERIO_STORE:-$root/build/store}
export LD_LIBRARY_PATH=$root/build${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}
export MONO_IOMAP=all
export PORTAL_PORT=${PORTAL_PORT:-8085}
pids=
trap '[ -z "$pids" ] || kill $pids 2>/dev/null' EXIT

build() {
    dpkg -s $packages >/dev/null 2>&1 || {
        apt-get update
        DEBIAN_FRONTEND=noninteractive apt-get install -y $packages
    }
    dotnet build -c Release -v q -nologo tests/Tordalor.Tests.csproj
    mkdir -p build
    gcc -shared -fPIC -O2 -o build/libkernel32-stub.so stubs/kernel32.c
    gcc -shared -fPIC -O2 -o build/libselderio-plugin.so stubs/selderio-plugin.c -lcrypto -lcjson
    # Mono names another process after its binary: a copy named Tordalor lets the program's
    # single-instance check see a running instance.
    cp /usr/bin/mono-sgen build/Tordalor
    sh stubs/make-store.sh "$SELDERIO_STORE"
}

# Starts the portal stand-in on PORTAL_PORT and waits until it answers.
portal() {
    python3 stubs/portal.py "$PORTAL_PORT" >build/portal.log 2>&1 &
    pids="$pids $!"
    until python3 -c "import socket; socket.create_connection(('127.0.0.1', $PORTAL_PORT), 1)" 2>/dev/null; do sleep 0.2; done
}

case "$1" in
test)
    build
    export PORTAL_PORT=18085
    portal
    # Mono keeps the registry and the user's files under HOME: the tests get a throwaway one.
    home=$(mktemp -d)
    set +e
    HOME=$home LD_PRELOAD=$root/build/libkernel32-stub.so xvfb-run -a \
        mono tests/bin/Release/net48/xunit.console.exe tests/bin/Release/net48/Tordalor.Tests.dll \
        -appdomains denied -parallel none | tee build/test.log
    status=${PIPESTATUS[0]}
    rm -rf "$home"
    awk '/Total: /{gsub(",", ""); print $3 - $5 - $7 - $9 " passed, " $5 + $7 " failed"}' build/test.log
    exit $status
    ;;
start)
    build
    portal
    if [ -z "$DISPLAY" ]; then
        export DISPLAY=:42
        Xvfb $DISPLAY -screen 0 1280x800x24 >/dev/null 2>&1 &
        pids="$pids $!"
        sleep 1
        trayer --edge top --align right --widthtype pixel --width 200 --height 32 &
        pids="$pids $!"
    fi
    echo "Portal stand-in: http://127.0.0.1:$PORTAL_PORT (service URL for the settings form)"
    LD_PRELOAD=$root/build/libkernel32-stub.so build/Tordalor $bin/Tordalor.exe
    ;;
*)
    echo "usage: $0 test|start" >&2
    exit 2
    ;;
esac
