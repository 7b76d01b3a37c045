#!/usr/bin/env bash
# Instala o que falta (Mono, Xvfb, xdotool, gcc, Firebird 3), inicia o servidor Firebird em 127.0.0.1:3050 com
# SYSDBA/masterkey e, se receber um caminho, cria ali o banco com database/schema.sql.
set -e
raiz=$(cd "$(dirname "$0")/.." && pwd)
faltam=""
command -v mono >/dev/null || faltam="$faltam mono-complete"
command -v xvfb-run >/dev/null || faltam="$faltam xvfb xauth"
command -v xdotool >/dev/null || faltam="$faltam xdotool"
command -v gcc >/dev/null || faltam="$faltam gcc"
[ -x /usr/sbin/firebird ] || faltam="$faltam firebird3.0-server"
command -v isql-fb >/dev/null || faltam="$faltam firebird3.0-utils"
if [ -n "$faltam" ]; then
  apt-get update -qq
  DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $faltam >/dev/null
fi
if ! (exec 3<>/dev/tcp/127.0.0.1/3050) 2>/dev/null; then
  echo "alter user sysdba password 'masterkey'; commit;" | isql-fb -q -user sysdba /var/lib/firebird/3.0/system/security3.fdb
  mkdir -p /var/run/firebird
  nohup /usr/sbin/firebird >/dev/null 2>&1 &
  for i in $(seq 50); do (exec 3<>/dev/tcp/127.0.0.1/3050) 2>/dev/null && break; sleep 0.2; done
fi
if [ -n "$1" ] && [ ! -f "$1" ]; then
  mkdir -p "$(dirname "$1")"
  { echo "CREATE DATABASE 'localhost:$1' USER 'SYSDBA' PASSWORD 'masterkey' DEFAULT CHARACTER SET WIN1252;"
    cat "$raiz/database/schema.sql"; } | isql-fb -q -bail
fi
