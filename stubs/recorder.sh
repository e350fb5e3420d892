#!/usr/bin/env bash
# Stand-in for the recorder, the device whose own program records the calls into the site's mdr/
# folder. It writes what the recorder would: its databases SecurityV1.mdb, ChannelV1.mdb and
# RecordV1.mdb (SQLite files here, made from stubs/recorder/*.sql when missing), a short WAV
# recording for each record (date-folder layout under mdr/voc, BACKUP records under mdr/backup),
# and the status files st_web.txt and st_ch_web.txt. With --status it keeps rewriting the status
# with the current time, as a running recorder does. It writes neither mdr.cfg nor rcdmark.mk.
# Usage: stubs/recorder.sh SITE [--status]
set -eu
here=$(cd "$(dirname "$0")" && pwd)/recorder
mdr=$1/mdr
mkdir -p "$mdr"

status() {
  local now t
  now=$(date '+%Y-%m-%d %H:%M:%S')
  t=$(date -d '-75 seconds' '+%Y-%m-%d %H:%M:%S')
  printf '%s __REC-1 __%s __admin __5.2 __stand-in __4 __127.0.0.1\r\n' "$now" "$(date -d '-2 hours' '+%Y-%m-%d %H:%M:%S')" > "$mdr/st_web.txt.new"
  {
    printf '01 __1 __3 __%s __%s __1 __ __13800000001 __8001 __ __\r\n' "$t" "$t"
    printf '02 __1 __1 __%s __%s __0 __ __8002 __13900000002 __ __\r\n' "$now" "$now"
    printf '03 __0 __0 __%s __%s __-1 __ __ __ __ __\r\n' "$now" "$now"
    printf '04 __2 __4 __%s __%s __2 __ __ __ __ __line test\r\n' "$now" "$now"
  } > "$mdr/st_ch_web.txt.new"
  mv "$mdr/st_web.txt.new" "$mdr/st_web.txt"
  mv "$mdr/st_ch_web.txt.new" "$mdr/st_ch_web.txt"
}

if [ "${2:-}" = --status ]; then
  while true; do status; sleep 20; done
fi

le16() { printf "\\x$(printf %02x $(($1 & 255)))\\x$(printf %02x $((($1 >> 8) & 255)))"; }
le32() { le16 $(($1 & 65535)); le16 $(($1 >> 16)); }
# wav FILE: one second of a 500 Hz square wave, 8 kHz 16-bit mono
wav() {
  mkdir -p "$(dirname "$1")"
  {
    printf 'RIFF'; le32 16036; printf 'WAVEfmt '; le32 16; le16 1; le16 1; le32 8000; le32 16000; le16 2; le16 16
    printf 'data'; le32 16000
    for _ in $(seq 1000); do printf '\x00\x10\x00\x10\x00\x10\x00\x10\x00\xf0\x00\xf0\x00\xf0\x00\xf0'; done
  } > "$1"
}

for sql in "$here"/*.sql; do
  db=$mdr/$(basename "$sql" .sql)
  [ -f "$db" ] && continue
  sed -e "s/@DAY@/$(date +%Y%m%d)/g; s/@TODAY@/$(date +%Y-%m-%d)/g" \
      -e "s/@YDAY@/$(date -d yesterday +%Y%m%d)/g; s/@YESTERDAY@/$(date -d yesterday +%Y-%m-%d)/g" \
      -e "s|@VOC@|$mdr/voc|g" "$sql" | sqlite3 "$db"
done
sqlite3 -separator '|' "$mdr/RecordV1.mdb" "select VocPath, Fullname from record" | while IFS='|' read -r voc name; do
  [ "$voc" = BACKUP ] && voc=$mdr/backup
  [ -f "$voc/${name:0:8}/$name" ] || wav "$voc/${name:0:8}/$name"
done
status
