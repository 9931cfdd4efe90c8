#!/usr/bin/env bash
# Stand-in for a TWN4 NFC reader plugged into USB, for machines without one: not the device.
#   stubs/twn4.sh COMMAND [ARG...]   plugs the reader in, runs COMMAND in the folder ./twn4, unplugs it
#   stubs/twn4.sh plug [PHONE_HEX]   (within COMMAND) plugs it in again, the phone holding PHONE_HEX
#   stubs/twn4.sh unplug             (within COMMAND) pulls it out
# In ./twn4: registry/ (Mono's HKLM, MONO_REGISTRY_PATH), COM7 (a pseudo-terminal that socat joins to
# the reader program), phone.log (what the phone did), the ioctl shim for LD_PRELOAD and the reader,
# both built here. TWN4_PHONE gives the phone's own message as hex.
set -eu
stubs=$(cd "$(dirname "$0")" && pwd)
usbser=registry/LocalMachine/system/currentcontrolset/services/usbser
device='USB\VID_09D8&amp;PID_0420\STANDIN'

values() {	# values FOLDER [NAME VALUE]: the key, holding one string value or none, written whole
	mkdir -p "$1"
	{
		echo '<values>'
		[ $# -lt 3 ] || printf '<value name="%s"\ntype="string">%s</value>\n' "$2" "$3"
		echo '</values>'
	} >"$1/values.new"
	mv "$1/values.new" "$1/values.xml"
}

plug() {
	cd "$TWN4_DIR"
	socat pty,link=COM7,raw,echo=0 EXEC:"mono twn4reader.exe ${1:-}" </dev/null >/dev/null 2>>phone.log &
	echo $! >socat.pid
	while [ ! -e COM7 ]; do sleep 0.1; done
	values "$usbser/enum" 0 "$device"
}

unplug() {
	cd "$TWN4_DIR"
	# As on Windows, the driver's Enum key stays without the device's value
	values "$usbser/enum"
	kill "$(cat socat.pid)" 2>/dev/null || true
	while [ -e COM7 ]; do sleep 0.1; done
}

case "${1:-}" in
plug) plug "${2:-}" ;;
unplug) unplug ;;
*)
	mkdir -p twn4
	export TWN4_DIR=$PWD/twn4
	rm -rf "$TWN4_DIR/registry" "$TWN4_DIR/COM7" "$TWN4_DIR/phone.log"
	gcc -shared -fPIC -o "$TWN4_DIR/twn4shim.so" "$stubs/twn4shim.c" -ldl
	mcs -nologo -out:"$TWN4_DIR/twn4reader.exe" "$stubs/Twn4Reader.cs"
	values "$TWN4_DIR/registry/LocalMachine/system/currentcontrolset/enum/usb/vid_09d8&pid_0420/standin/device parameters" PortName COM7
	export MONO_REGISTRY_PATH=$TWN4_DIR/registry LD_PRELOAD=$TWN4_DIR/twn4shim.so TWN4_STUB=$stubs/twn4.sh
	plug "${TWN4_PHONE:-}"
	trap unplug EXIT
	"$@"
	;;
esac
