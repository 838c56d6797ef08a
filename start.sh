#!/usr/bin/env bash
# Builds the game with its host program and starts it in the main menu. The user's actions come from
# standard input, one a line (see README.md); the screen goes to standard output, the game's log to
# standard error. TELDALIN_DATA names the folder of the player's data (default ~/.local/share/TeldaLin).
# The server stand-in is started in the background on port 443 when nothing listens there, with the
# account TELDALIN_USER (email:password:nickname, default pilot@example.com:secret:Pilot); its log is
# /tmp/teldalin-server.log. The game's host names are pointed at this machine.
set -euo pipefail
cd "$(dirname "$0")"
pem=/tmp/teldalin-server.pem
dotnet build example/Example.csproj -nologo -v q -clp:ErrorsOnly >&2

grep -q " api.example" /etc/hosts || echo "127.0.0.1 api.example multiplayer.example radio.example" >> /etc/hosts \
    || echo "start.sh: add '127.0.0.1 api.example multiplayer.example radio.example' to /etc/hosts for online play" >&2

listening() { (exec 3<>/dev/tcp/127.0.0.1/443) 2>/dev/null; }
if ! listening; then
    dotnet build stubs/Server/Server.csproj -nologo -v q -clp:ErrorsOnly >&2
    rm -f "$pem"
    setsid nohup dotnet run --no-build --project stubs/Server/Server.csproj -- --port 443 --cert-pem "$pem" \
        --user "${TELDALIN_USER:-pilot@example.com:secret:Pilot}" >/tmp/teldalin-server.log 2>&1 < /dev/null &
    for _ in $(seq 100); do
        listening && [[ -s $pem ]] && break
        sleep 0.1
    done
    listening || echo "start.sh: the server stand-in did not start, see /tmp/teldalin-server.log" >&2
fi

# Only the game trusts the server's certificate (the builds above must still trust the package registry).
SSL_CERT_FILE=$pem exec dotnet run --no-build --project example/Example.csproj
