#!/usr/bin/env bash
# Starts the stand-ins a run needs here, in the background, with their output in $STUB_LOGS:
# moto_server on 127.0.0.1:5000 (AWS SQS, S3, Cognito), the cloud print API stand-in on
# localhost:3333 (cloud_api.py) and cupsd with the cups-pdf printer PDF (the Windows printers).
# As root it first installs what is missing (libgdiplus, cups, cups-pdf, mosquitto-clients).
# Stop them with: stubs/start.sh stop
set -u
here=$(cd "$(dirname "$0")" && pwd)
logs=${STUB_LOGS:-/tmp/zalbelia-stubs}
mkdir -p "$logs"

if [ "${1:-}" = stop ]; then
  for pid in "$logs"/*.pid; do [ -f "$pid" ] && kill "$(cat "$pid")" 2>/dev/null; rm -f "$pid"; done
  exit 0
fi

if [ "$(id -u)" = 0 ]; then
  missing=""
  for pkg in libgdiplus cups printer-driver-cups-pdf mosquitto-clients; do
    dpkg -s "$pkg" >/dev/null 2>&1 || missing="$missing $pkg"
  done
  if [ -n "$missing" ]; then
    apt-get update -qq && DEBIAN_FRONTEND=noninteractive apt-get install -y -qq $missing >"$logs/apt.log" 2>&1
  fi
  if ! lpstat -r 2>/dev/null | grep -q "is running"; then
    /usr/sbin/cupsd
    for _ in $(seq 1 50); do lpstat -r 2>/dev/null | grep -q "is running" && break; sleep 0.2; done
  fi
  if ! lpstat -p PDF >/dev/null 2>&1; then
    lpadmin -p PDF -E -v cups-pdf:/ -P /usr/share/ppd/cups-pdf/CUPS-PDF_opt.ppd && lpadmin -d PDF
  fi
fi

wait_for() { for _ in $(seq 1 100); do curl -s -o /dev/null "$1" && return 0; sleep 0.2; done; echo "not up: $1" >&2; return 1; }

if ! curl -s -o /dev/null http://127.0.0.1:5000/moto-api/; then
  nohup moto_server -H 127.0.0.1 -p 5000 >"$logs/moto.log" 2>&1 &
  echo $! >"$logs/moto.pid"
fi
wait_for http://127.0.0.1:5000/moto-api/ || exit 1

if ! curl -s -o /dev/null http://localhost:3333/cloudbridge/cloud_version_file.json; then
  AWS_ENDPOINT_URL=http://127.0.0.1:5000 nohup python3 "$here/cloud_api.py" 3333 >"$logs/cloud_api.log" 2>&1 &
  echo $! >"$logs/cloud_api.pid"
fi
wait_for http://localhost:3333/cloudbridge/cloud_version_file.json || exit 1
echo "stand-ins up; logs in $logs"
