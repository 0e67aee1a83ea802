#!/usr/bin/env bash
# The phone's network: a network namespace whose hosts file maps the portal's names to 127.0.0.1,
# a throwaway CA and a certificate for those names, the portal stand-in (stubs/Portal, built
# beforehand) on port 443 in it, and the command given run in it with SSL_CERT_FILE set to the CA.
# What it started is stopped by process id, and the namespace removed, when the command ends.
set -euo pipefail
here=$(cd "$(dirname "$0")" && pwd)
names="secure.portal.example secure.housingportal.example logger.example www.portal.example"
ns=tellavan-$$
work=$(mktemp -d)
portal=
cleanup() {
  [ -n "$portal" ] && kill "$portal" 2>/dev/null && wait "$portal" 2>/dev/null
  ip netns del "$ns" 2>/dev/null
  rm -rf "/etc/netns/$ns" "$work"
}
trap cleanup EXIT

openssl req -x509 -newkey rsa:2048 -nodes -days 1 -subj "/CN=TellaVan test CA" -keyout "$work/ca.key" -out "$work/ca.pem" 2>/dev/null
openssl req -newkey rsa:2048 -nodes -subj "/CN=secure.portal.example" -keyout "$work/portal.key" -out "$work/portal.csr" 2>/dev/null
echo "subjectAltName=$(printf 'DNS:%s,' $names | sed 's/,$//')" > "$work/san"
openssl x509 -req -days 1 -in "$work/portal.csr" -CA "$work/ca.pem" -CAkey "$work/ca.key" -CAcreateserial -extfile "$work/san" -out "$work/portal.pem" 2>/dev/null

mkdir -p "/etc/netns/$ns"
{ echo "127.0.0.1 localhost"; for name in $names; do echo "127.0.0.1 $name"; done; } > "/etc/netns/$ns/hosts"
ip netns add "$ns"
ip netns exec "$ns" ip link set lo up

ip netns exec "$ns" env ASPNETCORE_URLS=https://0.0.0.0:443 \
  ASPNETCORE_Kestrel__Certificates__Default__Path="$work/portal.pem" \
  ASPNETCORE_Kestrel__Certificates__Default__KeyPath="$work/portal.key" \
  dotnet "$here/Portal/bin/Debug/net10.0/Portal.dll" > "$work/portal.log" 2>&1 &
portal=$!
for _ in $(seq 150); do
  ip netns exec "$ns" bash -c 'exec 3<>/dev/tcp/127.0.0.1/443' 2>/dev/null && break
  sleep 0.2
done

set +e
ip netns exec "$ns" env SSL_CERT_FILE="$work/ca.pem" "$@"
rc=$?
exit $rc
