#!/bin/bash
# Stand-in for a remote Linux capture board (a small board with a USB Wi-Fi adapter wlan0, sudo,
# iw, iwlist, ifconfig and tcpdump) as the program reaches it over SSH. sshd runs this as the
# ForceCommand of the test user: an exec request arrives in SSH_ORIGINAL_COMMAND, a shell request
# reads typed lines from the pty. It answers the commands of SSHDeviceConfigChecker and SSHDevice
# only. Files beside it: "missing" lists tools to report as not installed (one a line),
# "capture.pcap" is what the capture command streams, "commands.log" records what was asked.
DIR="$(cd "$(dirname "$0")" && pwd)"
IFACE=wlan0

is_missing() {
    [ -f "$DIR/missing" ] && grep -qx "$1" "$DIR/missing"
}

# Prints $2 unless the tool $1 is listed as missing, then fails as bash does.
tool() {
    if is_missing "$1"; then
        echo "bash: line 1: $1: command not found" >&2
        return 127
    fi
    printf '%b\n' "$2"
}

answer() {
    local cmd="$1"
    echo "$cmd" >> "$DIR/commands.log"
    case "$cmd" in
        "cat /proc/device-tree/model ")
            printf 'WFS test board rev 1.0\0' ;;
        "groups '"*"'")
            echo "$USER : $USER adm sudo" ;;
        "getent group root wheel adm admin | grep -i '"*"'")
            echo "adm:x:4:$USER" ;;
        "sudo iw")
            tool iw "Usage:\tiw [options] command" ;;
        "iwlist")
            tool iwlist "Usage: iwlist [interface] scanning [essid NNN] [last]" ;;
        "ifconfig")
            tool ifconfig "eth0: flags=4163<UP,BROADCAST,RUNNING,MULTICAST>  mtu 1500" ;;
        "sudo tcpdump -D")
            tool tcpdump "1.$IFACE [Up, Running, Wireless]\n2.eth0 [Up, Running, Connected]" ;;
        "sudo ip -o link show | awk -F': ' '{print \$2}'")
            printf 'lo\neth0\n%s\n' "$IFACE" ;;
        "ifconfig '"*"' | grep -i \"inet\" | grep -i \"netmask\"")
            ;;
        "cls")
            echo "bash: cls: command not found" ;;
        "lsusb")
            tool lsusb "Bus 002 Device 001: ID 1d6b:0003 Linux Foundation 3.0 root hub\nBus 001 Device 003: ID 0bda:8812 Wireless Network Adapter 802.11ac\nBus 001 Device 001: ID 1d6b:0002 Linux Foundation 2.0 root hub" ;;
        "sudo iw dev '$IFACE' set type monitor > /dev/null")
            tool iw "" > /dev/null ;;
        "sudo iw '$IFACE' set channel 1 HT20 > /dev/null && tcpdump -i '$IFACE' "*)
            tool tcpdump "tcpdump: verbose output suppressed, use -v[v]... for full protocol decode\nlistening on $IFACE, link-type IEEE802_11_RADIO (802.11 plus radiotap header), snapshot length 262144 bytes\n5 packets captured\n5 packets received by filter\n0 packets dropped by kernel" ;;
        "iwlist '$IFACE' channel")
            tool iwlist "$IFACE     4 channels in total; available frequencies :\n          Channel 01 : 2.412 GHz\n          Channel 06 : 2.437 GHz\n          Channel 36 : 5.18 GHz\n          Channel 40 : 5.2 GHz" ;;
        "sudo iw phy phy0 channels")
            tool iw "Band 1:\n\t* 2412 MHz [1]\nBand 4:\n\t* 5955 MHz [1]\n\t* 6135 MHz [37]" ;;
        # Scan commands of SSHDevice (see SSHDevice's SSHConfig Command_* values).
        "sudo ifconfig '$IFACE' down"|"sudo ifconfig '$IFACE' up")
            tool ifconfig "" > /dev/null ;;
        "sudo iw dev '$IFACE' set type monitor")
            tool iw "" > /dev/null ;;
        "sudo iw '$IFACE' set channel "*" HT20 > /dev/null && sudo timeout "*" tcpdump -i '$IFACE' -U -w - "*)
            if is_missing tcpdump; then
                echo "bash: line 1: tcpdump: command not found" >&2
                return 127
            fi
            echo "listening on $IFACE, link-type IEEE802_11_RADIO (802.11 plus radiotap header)" >&2
            cat "$DIR/capture.pcap" ;;
        "")
            ;;
        *)
            echo "bash: line 1: ${cmd%% *}: command not found" >&2
            return 127 ;;
    esac
}

if [ -n "$SSH_ORIGINAL_COMMAND" ]; then
    answer "$SSH_ORIGINAL_COMMAND"
    exit $?
fi

# Shell request: a banner and a prompt, then one answer per typed line (the pty echoes it).
echo "Linux wfsboard (stand-in)"
while true; do
    printf '%s@wfsboard:~$ ' "$USER"
    IFS= read -r line || exit 0
    line="${line%$'\r'}"
    [ "$line" = "exit" ] && exit 0
    answer "$line" 2>&1
done
