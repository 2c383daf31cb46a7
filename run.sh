#!/usr/bin/env bash
# 启动后端：把 SQL 服务的替身（stubs/）编译到 src/bin，fastcgi-mono-server4 运行 src/，
# nginx 在 127.0.0.1:${PORT:-8080} 把 HTTP 转给它。Ctrl-C 停止两者。
set -euo pipefail
cd "$(dirname "$0")"
PORT=${PORT:-8080}
mkdir -p src/bin tmp
mcs -target:library -out:src/bin/WebService_Sql.dll -r:System.Data -r:Mono.Data.Sqlite \
    -resource:stubs/schema.sql,schema.sql stubs/WebService_Sql.cs
printf 'listen 127.0.0.1:%s;\nset $fastcgi 127.0.0.1:%s;\n' "$PORT" "$((PORT + 1))" > tmp/port.conf
fastcgi-mono-server4 /applications=/:"$PWD/src" /socket=tcp:127.0.0.1:$((PORT + 1)) &
fastcgi=$!
nginx -p "$PWD/" -c nginx.conf &
web=$!
trap 'kill $fastcgi $web 2>/dev/null; wait' INT TERM EXIT
wait -n
