#!/usr/bin/env bash
# Starts the call-recording site on this machine: builds what is missing, sets up the stand-ins
# (Access driver, codec libraries, recorder files) and the site's databases, then runs Debian's
# mono-fastcgi-server4 behind nginx on 127.0.0.1. Ctrl-C or TERM stops both.
# Usage: ./start.sh [site folder, default web/] [port, default 8080]
set -eu
root=$(cd "$(dirname "$0")" && pwd)
site=$(cd "${1:-$root/web}" && pwd)
port=${2:-8080}
build=$root/build
# the SQLite ODBC driver, wherever this machine's package put it
odbc=$(dpkg -L libsqliteodbc | grep '/libsqlite3odbc\.so$' | head -n 1)
mkdir -p "$build"

# the site's DLL
if [ ! -f "$root/web/bin/RecordWeb.dll" ] || [ -n "$(find "$root/src" "$root/stubs" -name '*.cs' -newer "$root/web/bin/RecordWeb.dll")" ]; then
  dotnet build "$root/RecordWeb.csproj" -nologo -v q >&2
fi
if [ "$site" != "$root/web" ]; then
  mkdir -p "$site/bin" && cp "$root"/web/bin/RecordWeb.* "$site/bin/"
fi

# native stand-ins: the Access driver on SQLite ODBC, and the codec libraries
if [ ! -f "$build/libaccessodbc.so" ] || [ "$root/stubs/accessodbc.c" -nt "$build/libaccessodbc.so" ]; then
  gcc -shared -fPIC -O2 -DSQLITE_ODBC="\"$odbc\"" -o "$build/libaccessodbc.so" "$root/stubs/accessodbc.c" \
    -Wl,--no-as-needed "$odbc" -Wl,-rpath,"$(dirname "$odbc")" -ldl
fi
if [ ! -f "$build/libcodec.so" ] || [ "$root/stubs/codec.c" -nt "$build/libcodec.so" ]; then
  gcc -shared -fPIC -O2 -o "$build/libcodec.so" "$root/stubs/codec.c"
fi
printf '[Microsoft Access Driver (*.mdb)]\nDescription=Access driver stand-in on SQLite ODBC\nDriver=%s\n' \
  "$build/libaccessodbc.so" > "$build/odbcinst.ini"
{
  echo '<configuration>'
  for dll in VoiceCvt fihocodec VoiceBoost SolsaLinCodec wavkit; do
    echo "  <dllmap dll=\"$dll.dll\" target=\"$build/libcodec.so\" />"
  done
  echo '</configuration>'
} > "$site/bin/RecordWeb.dll.config"

# the site's databases, and the recorder's files
for sql in "$root"/db/*.sql; do
  db=$site/$(basename "$sql" .sql)
  [ -f "$db" ] || sqlite3 "$db" < "$sql"
done
bash "$root/stubs/recorder.sh" "$site"

# the host
export ODBCSYSINI=$build MONO_IOMAP=all LANG=C.UTF-8 LC_ALL=C.UTF-8
run=$(mktemp -d)
cat > "$run/nginx.conf" <<EOF
$( [ "$(id -u)" = 0 ] && echo "user root;" )
worker_processes 1;
pid $run/nginx.pid;
error_log $run/error.log;
events { worker_connections 64; }
http {
  access_log off;
  client_body_temp_path $run/body;
  fastcgi_temp_path $run/fastcgi;
  proxy_temp_path $run/proxy;
  uwsgi_temp_path $run/uwsgi;
  scgi_temp_path $run/scgi;
  client_max_body_size 10m;
  server {
    listen 127.0.0.1:$port;
    root $site;
    location / {
      index Login.aspx;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass unix:$run/fcgi.sock;
    }
  }
}
EOF
fastcgi-mono-server4 --applications=/:"$site" --socket=unix --filename="$run/fcgi.sock" > "$run/mono.log" 2>&1 &
mono_pid=$!
nginx -c "$run/nginx.conf" -g 'daemon off;' &
nginx_pid=$!
bash "$root/stubs/recorder.sh" "$site" --status &
status_pid=$!
stop() {
  kill $nginx_pid $mono_pid $status_pid 2>/dev/null || true
  wait 2>/dev/null || true
  rm -rf "$run"
}
trap 'stop; exit 0' INT TERM
trap stop EXIT
echo "http://127.0.0.1:$port/Login.aspx"
wait
