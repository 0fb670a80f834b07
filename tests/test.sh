#!/usr/bin/env bash
# End-to-end tests: posts WebForm2 back as a browser does, through nginx and Mono.
U=http://127.0.0.1:8080/WebForm2.aspx T=$(mktemp -d) pass=0 fail=0
ok() { if "${@:2}"; then pass=$((pass+1)); else fail=$((fail+1)); echo "FAIL: $1"; fi; }
has() { grep -qF "$1" $T/out; }
get() { curl -s --retry 30 --retry-connrefused --retry-delay 1 -m 120 $U >$T/out; }
post() { # post BUTTON [FILE]: clicks the button on the last page, sending FILE in FileUpload1
  vs=$(sed -n 's/.*id="__VIEWSTATE" value="\([^"]*\)".*/\1/p' $T/out)
  ev=$(sed -n 's/.*id="__EVENTVALIDATION" value="\([^"]*\)".*/\1/p' $T/out)
  curl -s $U -F "__VIEWSTATE=$vs" -F "__EVENTVALIDATION=$ev" -F "$1=$1" ${2:+-F FileUpload1=@$2} >$T/out
}
base64 -d >$T/t.png <<<iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8DwHwAFBQIAX8jx0gAAAABJRU5ErkJggg==
rm -f src/Uploads/t.png; echo text >$T/text.png; cp $T/t.png $T/t.jpg
bad="Application Error : The selected file is not a supported image."
get; ok "page opens" has 'id="FileUpload1"'
post btnUpload $T/text.png; ok "text named .png refused" has "$bad"
get; post btnUpload $T/t.jpg; ok "PNG named .jpg refused" has "$bad"
get; post btnUpload $T/t.png; ok "PNG upload previewed" has 'id="Image1" src="Uploads/t.png"'
ok "saved file equals the one sent" cmp -s $T/t.png src/Uploads/t.png
rows() { [ "$(sqlite3 $DB "select count(*) from ImageUpload where Pictures='Uploads/t.png'")" = $1 ]; }
post btnSave; ok "path saved" rows 1; ok "no error on save" has '<span id="Label1"></span>'
post btnSave; ok "same path alerts" has "alert('This Image Already Exist.');"; ok "no second row" rows 1
sqlite3 $DB "drop table ImageUpload"
post btnSave; ok "SQL error shows" has "Application Error.SQLite Error 1: 'no such table: ImageUpload'"
post btnSave; ok "failed save frees its connection" [ $(grep -c ':0599 01 ' /proc/net/tcp) = 1 ]
kill $SQL_PID; sleep 1
post btnSave; ok "no database shows error" has '<span id="Label1" style="color:Red;">Application Error.'
echo "$pass passed, $fail failed"; rm -rf $T; [ $fail = 0 ]
