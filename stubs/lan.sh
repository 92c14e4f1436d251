#!/usr/bin/env bash
# The stand-in LAN (run as root): two network namespaces joined by a veth pair, the tool's side
# 10.77.0.1/24 and the devices' side 10.77.0.2/24, with device.py playing two devices there.
# Runs its arguments in the tool's side, then stops the devices and removes the namespaces.
# The broadcast thus reaches only the stand-in: nothing leaves the machine.
# Usage: stubs/lan.sh COMMAND [ARGS...]
here=$(dirname "$(readlink -f "$0")")
clean() {
    ip netns pids scandev 2>/dev/null | xargs -r kill 2>/dev/null
    ip netns del scantool 2>/dev/null
    ip netns del scandev 2>/dev/null
}
clean
set -e
ip netns add scantool
ip netns add scandev
ip link add veth-tool netns scantool type veth peer name veth-dev netns scandev
ip -n scantool addr add 10.77.0.1/24 dev veth-tool
ip -n scandev addr add 10.77.0.2/24 dev veth-dev
for side in scantool:veth-tool scandev:veth-dev; do
    ip -n "${side%:*}" link set lo up
    ip -n "${side%:*}" link set "${side#*:}" up
    ip -n "${side%:*}" route add default dev "${side#*:}"
done
set +e
ip netns exec scandev python3 "$here/device.py" \
    10.77.0.10 00-1A-2B-3C-4D-01 5000 255.255.255.0 10.77.0.254 \
    10.77.0.11 00-1A-2B-3C-4D-02 6000 255.255.255.0 10.77.0.254 &
ip netns exec scantool "$@"
rc=$?
clean
exit $rc
