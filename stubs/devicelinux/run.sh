#!/bin/bash
# Stand-in for the unit's Linux (shared/DESIGN.md "Stand-ins"): runs a command in a private mount
# namespace where /sys/class holds the unit's GPIO value files, /apps and /run/media are folders
# under $DEVICE_LINUX (default /tmp/devicelinux), /apps/webui and /apps/FirmwareManagerService are
# this checkout's front end and 003 build, /opt/dotnet is this machine's dotnet, and sudo,
# ifconfig, route, ethtool, reboot and update-software are the stand-in scripts of tools/, which keep
# their state in $DEVICE_LINUX/state. Nothing reaches this machine's network or reboots it.
# Usage: stubs/devicelinux/run.sh <command> [args...]
here=$(cd "$(dirname "$0")" && pwd)
export DEVICE_LINUX=${DEVICE_LINUX:-/tmp/devicelinux}
if [ "$1" != "--inside" ]; then
    mkdir -p /apps /run/media /opt/dotnet
    exec unshare -m --propagation private "$0" --inside "$@"
fi
shift
root=$DEVICE_LINUX
# A USB stick is plugged in by creating $DEVICE_LINUX/media/usbstick.
mkdir -p "$root/sys/class/gpio" "$root/apps/settings" "$root/apps/SystemsService" "$root/media" "$root/state" "$root/sbin.real"
for pin in $(seq 496 505); do
    mkdir -p "$root/sys/class/gpio/gpio$pin"
    [ -f "$root/sys/class/gpio/gpio$pin/value" ] || echo 0 > "$root/sys/class/gpio/gpio$pin/value"
done
touch "$root/apps/.device-linux"
mount --bind "$root/sys/class" /sys/class
mount --bind "$root/apps" /apps
# The unit's front end and firmware manager are this checkout's.
checkout=$(cd "$here/../.." && pwd)
mkdir -p /apps/webui /apps/FirmwareManagerService "$checkout/003_FirmwareManagerService/bin/Debug/net10.0"
mount --bind "$checkout/stubs/webui" /apps/webui
mount --bind "$checkout/003_FirmwareManagerService/bin/Debug/net10.0" /apps/FirmwareManagerService
mount --bind "$root/media" /run/media
# The unit's dotnet is /opt/dotnet/dotnet.
mount --bind "$(dirname "$(readlink -f "$(command -v dotnet)")")" /opt/dotnet
# /usr/sbin becomes a folder of links to the real tools with the stand-ins in their place.
mount --bind /usr/sbin "$root/sbin.real"
# Another run may be using the folder, so it is refreshed in place.
mkdir -p "$root/sbin"
for tool in "$root"/sbin.real/*; do ln -sfn "$tool" "$root/sbin/$(basename "$tool")"; done
for tool in sudo ifconfig route ethtool reboot update-software; do cp --remove-destination "$here/tools/$tool" "$root/sbin/$tool"; chmod +x "$root/sbin/$tool"; done
mount --bind "$root/sbin" /usr/sbin
export PATH="/usr/sbin:$PATH"
exec "$@"
