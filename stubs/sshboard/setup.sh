#!/bin/bash
# Stand-in host for the remote Linux capture board: Debian's openssh-server on 127.0.0.1 with its
# own config, a generated host key and a test user whose every command goes to board.sh.
#   setup.sh install          installs openssh-server when /usr/sbin/sshd is missing (root, apt)
#   setup.sh start STATE_DIR  starts sshd on a free loopback port; prints PORT=, USER=, PASSWORD=,
#                             KEY= (private ed25519 key file) and PID= lines
#   setup.sh stop STATE_DIR   stops that sshd
# board.sh is copied into STATE_DIR; its "missing" and "capture.pcap" files go there too.
set -e
HERE="$(cd "$(dirname "$0")" && pwd)"
BOARD_USER=wfsboard

case "$1" in
install)
    if [ ! -x /usr/sbin/sshd ]; then
        apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq --no-install-recommends openssh-server
    fi
    ;;
start)
    STATE="$2"
    [ -n "$STATE" ] || { echo "usage: $0 start STATE_DIR" >&2; exit 2; }
    [ -x /usr/sbin/sshd ] || { echo "sshd is not installed" >&2; exit 3; }
    [ "$(id -u)" = 0 ] || { echo "root is needed to add the test user" >&2; exit 3; }
    mkdir -p "$STATE" /run/sshd
    STATE="$(cd "$STATE" && pwd)"
    chmod 755 "$STATE"
    if ! id "$BOARD_USER" > /dev/null 2>&1; then
        useradd -m -s /bin/bash "$BOARD_USER"
    fi
    PASSWORD="$(head -c 18 /dev/urandom | base64 | tr -dc 'A-Za-z0-9')"
    echo "$BOARD_USER:$PASSWORD" | chpasswd
    cp "$HERE/board.sh" "$STATE/board.sh"
    chmod 755 "$STATE/board.sh"
    touch "$STATE/commands.log"
    chmod 666 "$STATE/commands.log"
    rm -f "$STATE/ssh_host_ed25519_key" "$STATE/id_ed25519" "$STATE/id_ed25519.pub"
    ssh-keygen -q -t ed25519 -N "" -f "$STATE/ssh_host_ed25519_key"
    ssh-keygen -q -t ed25519 -N "" -f "$STATE/id_ed25519"
    cp "$STATE/id_ed25519.pub" "$STATE/authorized_keys"
    chmod 644 "$STATE/authorized_keys"
    PORT="$(python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1", 0)); print(s.getsockname()[1])')"
    cat > "$STATE/sshd_config" <<CFG
ListenAddress 127.0.0.1
Port $PORT
HostKey $STATE/ssh_host_ed25519_key
PidFile $STATE/sshd.pid
PasswordAuthentication yes
KbdInteractiveAuthentication no
PubkeyAuthentication yes
UsePAM yes
PermitRootLogin no
AuthorizedKeysFile $STATE/authorized_keys
StrictModes no
AllowUsers $BOARD_USER
X11Forwarding no
AllowTcpForwarding no
Match User $BOARD_USER
    ForceCommand $STATE/board.sh
CFG
    /usr/sbin/sshd -f "$STATE/sshd_config" -E "$STATE/sshd.log"
    for _ in $(seq 1 50); do
        [ -s "$STATE/sshd.pid" ] && break
        sleep 0.1
    done
    [ -s "$STATE/sshd.pid" ] || { cat "$STATE/sshd.log" >&2; exit 4; }
    echo "PORT=$PORT"
    echo "USER=$BOARD_USER"
    echo "PASSWORD=$PASSWORD"
    echo "KEY=$STATE/id_ed25519"
    echo "PID=$(cat "$STATE/sshd.pid")"
    ;;
stop)
    STATE="$2"
    if [ -s "$STATE/sshd.pid" ]; then
        kill "$(cat "$STATE/sshd.pid")" 2> /dev/null || true
        rm -f "$STATE/sshd.pid"
    fi
    ;;
*)
    echo "usage: $0 install | start STATE_DIR | stop STATE_DIR" >&2
    exit 2
    ;;
esac
