#!/bin/bash
# Compila y ejecuta window-focus como sus usuarios, sobre escritorios de prueba (stubs/user32.c).
cd "$(dirname "$0")/.." && dotnet build src -nologo -v q || exit 1
B=$PWD/src/bin/Debug/net10.0/window-focus T=$(mktemp -d) pass=0 fail=0
desk() { printf '%s\n' "$@" > "$T/d"; : > "$T/log"; }
wf() { DESKTOP="$T/d" "$B" "$@" "$T/log"; rc=$?; }
has() { grep -q "$1" "$T/${2:-d}"; }
ok() { if eval "$2"; then pass=$((pass+1)); else fail=$((fail+1)); echo "FAIL $1 (rc=$rc)"; cat "$T/d" "$T/log"; fi; }
OTHER="900 7 9 Notepad 1 0 0 0"

desk "900 0" "100 42 1 Chrome_WidgetWin_1 0 0 0 0" "101 42 1 Chrome_WidgetWin_1 1 0 900 0" \
  "102 42 1 Chrome_WidgetWin_1 1 0 0 128" "103 42 1 Notepad 1 0 0 0" \
  "104 42 1 Chrome_WidgetWin_1 1 1 0 0" "105 42 1 Chrome_WidgetWin_1 1 1 0 0" "$OTHER"
wf x 42
ok por-pid '[ $rc = 0 ] && has "^104 0$" && [ $(grep -c "^10[45] .* 1 0 0 0$" $T/d) = 2 ] && has "shown hwnd=104 of 2" log'

mkdir "$T/p" && cp /bin/sleep "$T/p/chrome.exe"
"$T/p/chrome.exe" 30 & P=$! M=$(basename "$T"); sleep 0.2
desk "900 0" "$OTHER" "300 $P 5 MozillaWindowClass 1 0 0 0"
wf "$M" 42
ok por-marker '[ $rc = 0 ] && has "^300 0$"'
kill "$P"; wait "$P" 2>/dev/null

desk "900 1" "$OTHER" "400 42 1 Chrome_WidgetWin_1 1 0 0 0"
wf x 42
ok lock-attach '[ $rc = 0 ] && has "^400 1$" && [ "$(sed -n 2p $T/d)" = "400 42 1 Chrome_WidgetWin_1 1 0 0 0" ]'
desk "0 1" "400 42 1 Chrome_WidgetWin_1 1 0 0 0"
wf x 42
ok lock-refused '[ $rc = 4 ] && has "^0 1$" && has "shown, focus refused hwnd=400 of 1" log'

"$B" x; rc=$?
ok pocos-args '[ $rc = 2 ]'
desk "900 0" "$OTHER"
wf no-such-profile 0
ok sin-ventana '[ $rc = 3 ] && has "no window for pid 0" log'

rm -rf "$T"
echo "$pass passed, $fail failed"
[ $fail = 0 ]
