#!/usr/bin/env bash
# Installs what the program needs on Debian (run as root): Mono and its libraries, gcc for the native
# stand-ins (and pkg-config with Mono's embedding library for the split-mode programs), libassimp for the model
# loader, ffmpeg for the microphone, and for the service stand-in a local certificate authority
# (trusted by the system and by Mono) and the services' host names mapped to this machine.
set -euo pipefail
cd "$(dirname "$0")"
export DEBIAN_FRONTEND=noninteractive
need=""
for p in mono-complete libgdiplus libassimp-dev gcc pkg-config ffmpeg python3 openssl ca-certificates procps; do
  dpkg -s "$p" >/dev/null 2>&1 || need="$need $p"
done
if [ -n "$need" ]; then
  apt-get update -qq
  apt-get install -y -qq $need >/dev/null
fi

# The ffmpeg stand-in where the program runs it for a recording: Program Files\ffmpeg\ffmpeg.exe (ScreenShotManager;
# this runtime's Program Files folder is empty, so /ffmpeg). The program copies it there itself only after a screenshot.
install -D -m 755 stubs/lib/VideoCapture/ffmpeg.exe /ffmpeg/ffmpeg.exe

# Host names of the services the scripts call; the service stand-in answers them on this machine.
HOSTS="ai-api.example staging-api.example api.update.example test.update.example log.example
 component.example id-app.staging.portal.example id.app.portal.example scan.portal.example
 www.portal.example livetool.example"
for h in $HOSTS; do
  grep -qE "^127\.0\.0\.1[[:space:]]+$h\$" /etc/hosts || echo "127.0.0.1 $h" >> /etc/hosts
done

# The machine's local certificate authority (one for every checkout, kept outside them, so that each checkout's
# stand-in is trusted) and this checkout's certificate for those names, made anew when that authority did not sign it.
ca=/usr/local/share/game-standin-ca
certs=stubs/servers/certs
mkdir -p "$ca" "$certs"
if [ ! -f "$ca/ca.pem" ]; then
  openssl req -x509 -newkey rsa:2048 -nodes -days 3650 -subj "/CN=Local stand-in CA" \
    -keyout "$ca/ca.key" -out "$ca/ca.pem" 2>/dev/null
fi
if ! openssl verify -CAfile "$ca/ca.pem" "$certs/server.pem" >/dev/null 2>&1; then
  san=$(for h in $HOSTS; do printf 'DNS:%s,' "$h"; done)
  openssl req -newkey rsa:2048 -nodes -subj "/CN=localhost" -keyout "$certs/server.key" -out "$certs/server.csr" 2>/dev/null
  printf 'subjectAltName=%sDNS:localhost,IP:127.0.0.1\n' "$san" > "$certs/ext.cnf"
  openssl x509 -req -in "$certs/server.csr" -CA "$ca/ca.pem" -CAkey "$ca/ca.key" -CAcreateserial -CAserial "$ca/ca.srl" \
    -days 3650 -extfile "$certs/ext.cnf" -out "$certs/server.pem" 2>/dev/null
fi
cp "$ca/ca.pem" /usr/local/share/ca-certificates/game-standin-ca.crt
update-ca-certificates >/dev/null 2>&1
cert-sync /etc/ssl/certs/ca-certificates.crt >/dev/null 2>&1 || true
echo "install: done"
