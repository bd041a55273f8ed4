#!/bin/bash
# Stand-in for the token device: Debian's SoftHSM2 module with a token of the run's own, placed in
# DIR under the driver file names given. The token store is the one that SOFTHSM2_CONF names, or
# DIR/softhsm2.conf with DIR/tokens; it is made on first use. Run the program with DIR as its
# working directory, LD_LIBRARY_PATH=. and SOFTHSM2_CONF set to that config.
# Use: stubs/softhsm-token.sh DIR NAME...
set -e
mkdir -p "$1"
dir=$(cd "$1" && pwd)
shift
export SOFTHSM2_CONF=${SOFTHSM2_CONF:-$dir/softhsm2.conf}
if [ ! -f "$SOFTHSM2_CONF" ]; then
    tokens=$(dirname "$SOFTHSM2_CONF")/tokens
    mkdir -p "$tokens"
    echo "directories.tokendir = $tokens" > "$SOFTHSM2_CONF"
    softhsm2-util --init-token --free --label GarmeBex --pin 1234 --so-pin 5678 > /dev/null || { rm "$SOFTHSM2_CONF"; exit 1; }
fi
for name in "$@"; do
    ln -sf /usr/lib/softhsm/libsofthsm2.so "$dir/$name"
done
