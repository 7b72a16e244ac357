#!/usr/bin/env bash
# Starts the library site on http://127.0.0.1:8080/ : PostgreSQL (database made when missing),
# the site built into web/bin, fastcgi-mono-server4 on Mono, and nginx in front of it.
#   bash start.sh              the single-school edition
#   bash start.sh datacenter   the multi-school data-centre edition
#   bash start.sh stop         stops what it started
set -e
cd "$(dirname "$0")"
top=$(pwd)
run=$top/.run
port=${PORT:-8080}           # PORT and LIBRARY_DB let several copies run side by side
db=${LIBRARY_DB:-library}
mkdir -p "$run"

stop() {
  [ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null || true
  [ -f "$run/mono.pid" ] && kill "$(cat "$run/mono.pid")" 2>/dev/null || true
  [ -f "$run/mail.pid" ] && kill "$(cat "$run/mail.pid")" 2>/dev/null || true
  [ -f "$run/bookinfo.pid" ] && kill "$(cat "$run/bookinfo.pid")" 2>/dev/null || true
  rm -f "$run"/*.pid
  sleep 1
}
stop
[ "${1:-}" = stop ] && exit 0

# the database
pg_ctlcluster 15 main start 2>/dev/null || true
until su postgres -c "pg_isready -q"; do sleep 1; done
psql_pg() { su postgres -c "psql -qtA -v ON_ERROR_STOP=1 $*"; }
if [ -z "$(psql_pg "-c \"select 1 from pg_roles where rolname='library'\"")" ]; then
  psql_pg "-c \"create role library login password 'library'\""
fi
if [ -z "$(psql_pg "-c \"select 1 from pg_database where datname='$db'\"")" ]; then
  psql_pg "-c 'create database $db owner library'"
  PGPASSWORD=library psql -qX -v ON_ERROR_STOP=1 -h 127.0.0.1 -U library -d "$db" -f db/schema.sql -f db/bookclass.sql
fi

# the site
[ -f web/bin/PublicFun.dll ] || dotnet build Library.slnx -v q -nologo
if [ "${1:-}" = datacenter ]; then sysver=DATACENTER; else sysver=SCHOOL; fi
conn="Provider=SQLOLEDB;Data Source=127.0.0.1;Initial Catalog=$db;User ID=library;Password=library;"
cat > web/local.config <<CFG
<appSettings>
  <add key="sysver" value="$sysver"/>
  <add key="connstr" value="$conn"/>
  <add key="userconnstr" value="$conn"/>
  <add key="regserver" value="http://127.0.0.1:$((port + 2))/book/regCheck.aspx"/>
  <add key="smtpserver" value="127.0.0.1"/>
  <add key="smtpport" value="$((port + 5))"/>
  <add key="wlsearch" value="http://127.0.0.1:$((port + 6))"/>
  <add key="bplisn" value="http://127.0.0.1:$((port + 6))"/>
  <add key="wlweb" value="http://127.0.0.1:$((port + 6))"/>
  <add key="welanimage" value="http://127.0.0.1:$((port + 6))"/>
</appSettings>
CFG

# the mail server (Admin/fpassword): each message is kept in .run/mail/new
/usr/bin/python3 -m aiosmtpd -n -l 127.0.0.1:$((port + 5)) -c aiosmtpd.handlers.Mailbox "$run/mail" > "$run/mail.log" 2>&1 &
echo $! > "$run/mail.pid"

# stand-in for the book-information sites (Admin/InfoFromWeb)
nohup python3 stubs/bookinfo_sites.py $((port + 6)) > "$run/bookinfo.log" 2>&1 &
echo $! > "$run/bookinfo.pid"

export LD_LIBRARY_PATH=$top/web/bin${LD_LIBRARY_PATH:+:$LD_LIBRARY_PATH}
export MONO_IOMAP=all
nohup fastcgi-mono-server4 /applications=/:"$top/web/" /socket=tcp:127.0.0.1:$((port + 1000)) /printlog=false \
  > "$run/mono.log" 2>&1 &
echo $! > "$run/mono.pid"

cat > "$run/nginx.conf" <<CFG
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
  access_log off;
  include /etc/nginx/mime.types;
  client_body_temp_path $run; fastcgi_temp_path $run;
  client_max_body_size 20m;
  server {
    listen 127.0.0.1:$port;
    root $top/web;
    location / {
      index Default.aspx default.aspx index.html;
      try_files \$uri \$uri/ @mono;
    }
    location ~ \.(aspx|ashx)$ { try_files /nonexistent @mono; }
    location ~ ^/(bin|db)/ { deny all; }
    location @mono {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:$((port + 1000));
    }
  }
  server {  # the licence-server stand-in: always refuses (stubs/regCheck.xml)
    listen 127.0.0.1:$((port + 2));
    location = /book/regCheck.aspx { default_type text/xml; alias $top/stubs/regCheck.xml; }
  }
}
CFG
nginx -c "$run/nginx.conf"

# wait until the site answers (the first request compiles the pages)
for i in $(seq 1 120); do
  code=$(curl -s -o /dev/null -w '%{http_code}' "http://127.0.0.1:$port/Default.aspx" || true)
  [ "$code" != 000 ] && [ "$code" != 502 ] && break
  sleep 1
done
echo "The library ($sysver edition) is at http://127.0.0.1:$port/"
