#!/usr/bin/env bash
# Stand-in for Active Directory: starts a private slapd (Debian's slapd package) on 127.0.0.1:PORT
# with the schema ad.schema and the entries of data.ldif, in a new temporary directory; the system's
# slapd configuration is not touched. Runs in the foreground; Ctrl-C or SIGTERM stops slapd and
# removes the directory. Writes as cn=admin,dc=firma,dc=test with the password "geheim".
# Usage: bash start-slapd.sh PORT
set -e
port=${1:?usage: start-slapd.sh PORT}
here=$(cd "$(dirname "$0")" && pwd)
tmp=$(mktemp -d)
pid=
trap '[ -n "$pid" ] && kill $pid 2>/dev/null && wait $pid 2>/dev/null; rm -rf "$tmp"' EXIT
trap 'exit 0' INT TERM
mkdir "$tmp/db"
sed "s|@DIR@|$tmp|g; s|@HERE@|$here|g" "$here/slapd.conf.in" > "$tmp/slapd.conf"
slapadd -q -f "$tmp/slapd.conf" -l "$here/data.ldif"
slapd -f "$tmp/slapd.conf" -h "ldap://127.0.0.1:$port/" -d 0 &
pid=$!
echo "slapd: ldap://127.0.0.1:$port/ base dc=firma,dc=test (pid $pid)"
wait $pid
