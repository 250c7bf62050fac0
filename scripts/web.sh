#!/bin/bash
# Serves the example's web site, examples/web (its web.config, and bin/ filled here from the server's
# build), with Mono's ASP.NET FastCGI server behind nginx on 127.0.0.1:<port>:
#     bash scripts/web.sh start [port]    (8080 unless given; prints the site's address)
#     bash scripts/web.sh stop [port]
# The web services read the database through the SQL Server stand-in on 127.0.0.1:14330.
set -e
cd "$(dirname "$0")/.."
port=${2:-8080}
site=$PWD/examples/web
run=/tmp/draverix-web-$port
case "$1" in
start)
	mkdir -p "$site/bin" "$run"
	cp 005_DraverixServer/bin/Debug/net48/*.dll 005_DraverixServer/bin/Debug/net48/libkernel32.so 005_DraverixServer/bin/Debug/net48/Draverix.SystemFrameworks.dll.config "$site/bin/"
	rm -f "$run/fastcgi.sock"
	cat > "$run/nginx.conf" <<EOF
user $(id -un);
pid $run/nginx.pid;
events { worker_connections 64; }
http {
	access_log off;
	client_body_temp_path $run/body;
	fastcgi_temp_path $run/fastcgi;
	proxy_temp_path $run/proxy;
	uwsgi_temp_path $run/uwsgi;
	scgi_temp_path $run/scgi;
	server {
		listen 127.0.0.1:$port;
		root $site;
		location / {
			fastcgi_split_path_info ^(.+?\.asmx)(/.*)\$;
			include /etc/nginx/fastcgi_params;
			fastcgi_param SCRIPT_NAME \$fastcgi_script_name;
			fastcgi_param SCRIPT_FILENAME \$document_root\$fastcgi_script_name;
			fastcgi_param PATH_INFO \$fastcgi_path_info;
			fastcgi_pass unix:$run/fastcgi.sock;
		}
	}
}
EOF
	fastcgi-mono-server4 /applications=/:"$site" /socket=unix:"$run/fastcgi.sock" > "$run/fastcgi.log" 2>&1 &
	echo $! > "$run/fastcgi.pid"
	for i in $(seq 1 30); do [ -S "$run/fastcgi.sock" ] && break; sleep 1; done
	/usr/sbin/nginx -p "$run" -e "$run/error.log" -c "$run/nginx.conf"
	echo "http://127.0.0.1:$port/"
	;;
stop)
	/usr/sbin/nginx -p "$run" -e "$run/error.log" -c "$run/nginx.conf" -s stop || true
	kill "$(cat "$run/fastcgi.pid")" 2>/dev/null || true
	;;
*)
	echo "usage: bash scripts/web.sh start|stop [port]" >&2
	exit 1
	;;
esac
