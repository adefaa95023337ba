#!/usr/bin/env bash
# Starts or stops the survey site: fastcgi-mono-server4 behind nginx, both on 127.0.0.1.
#   bash site.sh start [site folder] [port]   makes db/zenteren5.mdb from db/zenteren5.sql when there is none, prints the URL
#   bash site.sh stop  [site folder] [port]   stops both by their own pids
set -e
cmd=${1:-start}
site=$(readlink -f "${2:-$(dirname "$0")/web}")
port=${3:-8080}
run=/tmp/zenteren-run-$port
case "$cmd" in
start)
  mkdir -p "$run/tmp" "$site/db"
  # Mono watches each compiled page's folder with its own inotify instance; Debian's default of 128 a user is tight.
  [ "$(cat /proc/sys/fs/inotify/max_user_instances)" -ge 1024 ] || sysctl -qw fs.inotify.max_user_instances=1024 || true
  [ -f "$site/db/zenteren5.mdb" ] || sqlite3 "$site/db/zenteren5.mdb" < "$site/db/zenteren5.sql"
  MONO_IOMAP=all setsid fastcgi-mono-server4 /applications=/:"$site"/ /socket=tcp:127.0.0.1:$((port + 1)) \
    > "$run/fastcgi.log" 2>&1 < /dev/null &
  echo $! > "$run/fastcgi.pid"
  cat > "$run/nginx.conf" <<CONF
pid $run/nginx.pid;
error_log $run/nginx-error.log;
events {}
http {
  access_log off;
  client_body_temp_path $run/tmp; fastcgi_temp_path $run/tmp; proxy_temp_path $run/tmp;
  uwsgi_temp_path $run/tmp; scgi_temp_path $run/tmp;
  client_max_body_size 20m;
  server {
    listen 127.0.0.1:$port;
    root $site;
    location / {
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO "";
      fastcgi_pass 127.0.0.1:$((port + 1));
    }
  }
}
CONF
  nginx -c "$run/nginx.conf"
  for i in $(seq 1 60); do
    curl -sf -o /dev/null "http://127.0.0.1:$port/user/default.aspx" && break
    sleep 1
  done
  echo "http://127.0.0.1:$port/"
  ;;
stop)
  [ -f "$run/nginx.pid" ] && kill "$(cat "$run/nginx.pid")" 2>/dev/null || true
  if [ -f "$run/fastcgi.pid" ]; then
    pid=$(cat "$run/fastcgi.pid")
    kill -- -"$pid" 2>/dev/null || true
    # the port is free again only once the server has gone
    while kill -0 -- -"$pid" 2>/dev/null; do sleep 0.2; done
  fi
  rm -f "$run/nginx.pid" "$run/fastcgi.pid"
  ;;
esac
