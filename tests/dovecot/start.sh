#!/bin/sh
# Seeds the maildir in DIR (default /tmp/ppcmcheck-pop3) with mail/*.eml and starts
# Dovecot on 127.0.0.1:110 (user alice, password secret) unless it runs already. As root.
set -e
here=$(cd "$(dirname "$0")" && pwd)
dir=${1:-/tmp/ppcmcheck-pop3}
rm -rf "$dir/Maildir"
mkdir -p "$dir/Maildir/new" "$dir/Maildir/cur" "$dir/Maildir/tmp"
n=0
for f in "$here"/mail/*.eml; do
	n=$((n + 1))
	cp "$f" "$dir/Maildir/new/$n.ppcmcheck"
done
sed "s|@DIR@|$dir|g" "$here/dovecot.conf" > "$dir/dovecot.conf"
cp "$here/users" "$dir/users"
chown -R dovecot:dovecot "$dir/Maildir"
[ -f "$dir/run/master.pid" ] && kill -0 "$(cat "$dir/run/master.pid")" 2>/dev/null || dovecot -c "$dir/dovecot.conf"
