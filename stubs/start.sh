#!/usr/bin/env bash
# Builds MusicBox, starts the stand-in servers (stubs/server.py) on 127.0.0.1 and runs the program
# under Mono with the web addresses of its settings pointed at them. UPDATE_VERSION is the version
# that the stand-in update server offers (default 0.0.0: no update); STUB_PORT its port.
set -eu
cd "$(dirname "$0")/.."
dotnet build MusicBox.slnx -v q -nologo
app=src/bin/Debug/net48
port=${STUB_PORT:-8741}
python3 stubs/server.py --port "$port" --reports "$app/reports-received" --version "${UPDATE_VERSION:-0.0.0}" \
  --updater stubs/FennozoUpdater/bin/Debug/net48/FennozoUpdater.exe &
trap 'kill $!' EXIT
sed -i -E "s#<value>https?://[^/<]+/#<value>http://127.0.0.1:$port/#" "$app/MusicBox.exe.config"
export YANDEX_MUSIC_API=http://127.0.0.1:$port/
sleep 1
mono "$app/MusicBox.exe"
