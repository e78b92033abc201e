#!/usr/bin/env bash
# Builds the back end and starts the SQL Server stand-in, fastcgi-mono-server4 and nginx;
# Ctrl-C stops all three. Ports: SITE_PORT (nginx), FASTCGI_PORT, SQL_PORT.
set -euo pipefail
cd "$(dirname "$0")"
ROOT=$(pwd)
SITE_PORT=${SITE_PORT:-8080}
FASTCGI_PORT=${FASTCGI_PORT:-9071}
SQL_PORT=${SQL_PORT:-14330}
export MONO_IOMAP=all

dotnet build Allabex.sln -nologo -v q
sed -i "s/Data Source=127.0.0.1,[0-9]*;/Data Source=127.0.0.1,$SQL_PORT;/" ASP/web.config

RUN=$(mktemp -d /tmp/allabex-site.XXXXXX)
chmod 755 "$RUN" # nginx's workers keep large request bodies under it
pids=()
stop() {
  trap - INT TERM EXIT
  [ -f "$RUN/nginx.pid" ] && kill "$(cat "$RUN/nginx.pid")" 2>/dev/null || true
  # the default port goes back into web.config; the changed file makes ASP.NET unload the site,
  # which runs Application_End
  sed -i "s/Data Source=127.0.0.1,[0-9]*;/Data Source=127.0.0.1,14330;/" ASP/web.config
  touch ASP/web.config; sleep 2
  for p in "${pids[@]}"; do kill "$p" 2>/dev/null || true; done
  wait 2>/dev/null || true
  echo "Остановлено."
}
trap stop INT TERM EXIT

mono stubs/SqlServer/bin/Debug/net48/SqlServer.exe "$SQL_PORT" &
pids+=($!)
fastcgi-mono-server4 /applications=/:"$ROOT/ASP" /socket=tcp:127.0.0.1:"$FASTCGI_PORT" /printlog=false &
pids+=($!)

cat > "$RUN/nginx.conf" <<CONF
worker_processes 1;
pid $RUN/nginx.pid;
error_log $RUN/error.log;
events { worker_connections 64; }
http {
  access_log off;
  client_body_temp_path $RUN/body;
  client_max_body_size 100m;
  server {
    listen 127.0.0.1:$SITE_PORT;
    root $ROOT/ASP;
    location / {
      fastcgi_split_path_info ^(.+?\.(?:ashx|asmx))(/.*)\$;
      fastcgi_pass 127.0.0.1:$FASTCGI_PORT;
      include /etc/nginx/fastcgi_params;
      fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
      fastcgi_param PATH_INFO \$fastcgi_path_info;
    }
  }
}
CONF
nginx -c "$RUN/nginx.conf"

echo "Сайт:        http://127.0.0.1:$SITE_PORT/app.ashx"
echo "Веб-сервис:  http://127.0.0.1:$SITE_PORT/Service.asmx"
echo "SQL Server (заглушка): 127.0.0.1,$SQL_PORT"
echo "Ctrl-C — остановить."
wait "${pids[@]}"
