#!/usr/bin/env bash
# Stand-in helper for the service's public certificate: makes a local CA and a server certificate
# for the stub server (CN localhost, SAN DNS:localhost, IP:127.0.0.1) in stubs/.certs/ (server.pfx
# without password, plus the PEM files), and trusts the CA in the system store that .NET on Linux
# reads (/usr/local/share/ca-certificates + update-ca-certificates). Idempotent: an existing,
# still valid certificate and an installed CA are kept.
set -euo pipefail
dir="$(cd "$(dirname "$0")" && pwd)/.certs"
mkdir -p "$dir"
cd "$dir"
if [ ! -f server.pfx ] || ! openssl x509 -checkend 86400 -noout -in server.crt >/dev/null 2>&1; then
  openssl req -x509 -newkey rsa:2048 -nodes -sha256 -days 3650 -keyout ca.key -out ca.crt \
    -subj "/CN=FenleLio Stub Local CA" -addext "basicConstraints=critical,CA:TRUE" \
    -addext "keyUsage=critical,keyCertSign,cRLSign" 2>/dev/null
  openssl req -newkey rsa:2048 -nodes -sha256 -keyout server.key -out server.csr -subj "/CN=localhost" 2>/dev/null
  printf '%s\n' "subjectAltName=DNS:localhost,IP:127.0.0.1" "basicConstraints=CA:FALSE" \
    "keyUsage=critical,digitalSignature,keyEncipherment" "extendedKeyUsage=serverAuth" > server.ext
  openssl x509 -req -sha256 -days 825 -in server.csr -CA ca.crt -CAkey ca.key -CAcreateserial \
    -extfile server.ext -out server.crt 2>/dev/null
  openssl pkcs12 -export -inkey server.key -in server.crt -certfile ca.crt -out server.pfx -passout pass:
  rm -f server.csr server.ext
  echo "certs.sh: made the CA and the server certificate in $dir"
fi
target=/usr/local/share/ca-certificates/fenlelio-stub-ca.crt
if ! cmp -s ca.crt "$target"; then
  sudo=""
  [ "$(id -u)" -ne 0 ] && sudo=sudo
  $sudo mkdir -p "$(dirname "$target")"
  $sudo cp ca.crt "$target"
  $sudo update-ca-certificates >/dev/null 2>&1
  echo "certs.sh: trusted the CA ($target)"
fi
