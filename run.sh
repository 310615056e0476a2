#!/usr/bin/env bash
# Builds QuanoDex if needed, starts the stand-in shop, the stand-in web-order service and an FTP
# server on 127.0.0.1, prints what to type in each tab, runs the program on the current display
# and stops the servers when it exits.
set -euo pipefail
cd "$(dirname "$0")"
exe=src/bin/Debug/net48/QuanoDex.exe
if [ ! -f "$exe" ] || [ -n "$(find src stubs -newer "$exe" \( -name '*.cs' -o -name '*.csproj' -o -name '*.resx' \) | head -1)" ]; then
  dotnet build src/QuanoDex.csproj -v q -nologo -clp:ErrorsOnly
fi
free_port() { /usr/bin/python3 -c 'import socket; s=socket.socket(); s.bind(("127.0.0.1",0)); print(s.getsockname()[1])'; }
shop_port=$(free_port); orders_port=$(free_port); ftp_port=$(free_port)
token=shpat_local_test_token
ftp_dir=$(mktemp -d)
pids=()
trap 'kill "${pids[@]}" 2>/dev/null || true' EXIT
/usr/bin/python3 stubs/shopify_server.py "$shop_port" "$token" & pids+=($!)
/usr/bin/python3 stubs/weborders_server.py "$orders_port" & pids+=($!)
/usr/bin/python3 -m pyftpdlib -i 127.0.0.1 -p "$ftp_port" -u partner -P partnerpass -d "$ftp_dir" -w >/dev/null 2>&1 & pids+=($!)
cat <<INFO
Shopify Settings       URL: http://127.0.0.1:$shop_port   Token Key: $token
FTP Settings           Server: 127.0.0.1:$ftp_port   Username: partner   Password: partnerpass
                       (catsync.zip lands in $ftp_dir)
Order Import Settings  Download Order URL: http://127.0.0.1:$orders_port/orders
                       Update Order Status URL: http://127.0.0.1:$orders_port/status?order=
                       (orders created in the shop: http://127.0.0.1:$shop_port/admin/api/2024-01/orders.json with the token)
INFO
MONO_IOMAP=all mono "$exe"
