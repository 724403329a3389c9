#!/usr/bin/env bash
# ./run.sh start: builds the site and serves it at http://127.0.0.1:8080/index.html until Ctrl-C.
# ./run.sh test: the same, then runs the tests in tests/ and stops what it started.
# Serves: the SQL Server stand-in (stubs/) on port 14330 as web.config says, fastcgi-mono-server4, nginx.
set -e
cd "$(dirname "$0")"
dotnet build src -nologo -v q
run=$(mktemp -d)
trap 'kill $(jobs -p) 2>/dev/null; wait; rm -rf "$run"' EXIT
trap 'exit 130' INT TERM
python3 stubs/sqlserver.py 14330 db/schema.sql db/sample.sql &
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:9000 > "$run/fastcgi.log" &
cat > "$run/nginx.conf" <<CONF
daemon off; pid $run/nginx.pid; error_log stderr;
events {}
http {
  include /etc/nginx/mime.types; charset utf-8; access_log off;
  server {
    listen 127.0.0.1:8080; root $PWD/src;
    location ~ \.aspx$ { include /etc/nginx/fastcgi.conf; fastcgi_param PATH_INFO ""; fastcgi_pass 127.0.0.1:9000; }
  }
}
CONF
nginx -c "$run/nginx.conf" &
for i in $(seq 120); do curl -sf -o /dev/null http://127.0.0.1:8080/Yx_FindPass.aspx && break; sleep 1; done
if [ "$1" = test ]; then
  dotnet test tests
else
  echo "The site: http://127.0.0.1:8080/index.html (Ctrl-C stops it)"
  wait
fi
