#!/usr/bin/env bash
# One short test a job of Program.cs, each starting the program through `make run`.
cd "$(dirname "$0")/.."
pass=0 fail=0

put() { printf '%s\n' "$2" > "$1.tmp" && mv "$1.tmp" "$1"; }
set_key() { put "$RUN/csharp.ini" "$(sed "s/^$1=.*/$1=$2/" "$RUN/csharp.ini")"; }
# start KEY=VALUE... : writes the INI into a new RUN folder and starts the program there.
start() {
    RUN=$(mktemp -d) && mkdir "$RUN/lpt"
    put "$RUN/csharp.ini" "$(printf '[Handle]\n'; printf '%s\n' "$@")"
    make -s run RUN="$RUN" > "$RUN/out" 2>&1 & PID=$!
}
# posted: the messages so far as hWnd:lParam, one space after each.
posted() { sed -n 's/^PostMessage hWnd=\([0-9]*\) Msg=0x111 wParam=0 lParam=\([0-9]*\)$/\1:\2/p' "$RUN/out" | tr '\n' ' '; }
expect() {
    for _ in $(seq 300); do [ "$(posted)" = "$1" ] && return; sleep 0.1; done
    echo "  want: $1"; echo "  got:  $(posted)"; cat "$RUN/out"; return 1
}
ended() {
    for _ in $(seq 300); do kill -0 $PID 2> /dev/null || { wait $PID; return; }; sleep 0.1; done
    echo "  still running"; return 1
}

test_start() {
    start rclpt1=77 csharp_start=5 pinoff10=9
    expect "77:5 77:9 "
}
test_quit_without_stop_or_start() {
    start rclpt1=77 csharp_start=0 csharp_stop=8 pinoff10=9
    expect "77:9 " && set_key rclpt1 0 && ended && expect "77:9 "
}
test_status_pins() {
    start rclpt1=42 adress=600 pin10=10 pinoff10=11 pin11=0 pin13=13 pinoff13=14
    put "$RUN/lpt/601" 128
    expect "42:11 42:14 " || return 1
    put "$RUN/lpt/601" 192 && expect "42:11 42:14 42:10 " || return 1
    put "$RUN/lpt/601" 208 && expect "42:11 42:14 42:10 42:13 " || return 1
    put "$RUN/lpt/601" 144 && expect "42:11 42:14 42:10 42:13 42:11 "
}
test_control_pins() {
    start rclpt1=42 adress=888 pin1=1 pinoff1=2 pin16=16 pinoff16=17
    expect "42:2 42:17 " || return 1
    put "$RUN/lpt/890" 1 && expect "42:2 42:17 42:1 " || return 1
    put "$RUN/lpt/890" 5 && expect "42:2 42:17 42:1 42:16 " || return 1
    put "$RUN/lpt/890" 4 && expect "42:2 42:17 42:1 42:16 42:2 "
}
test_stop_after_error() {
    start rclpt1=55 adress=888 csharp_stop=8 pin1=4 pinoff1=3
    expect "55:3 " && set_key rclpt1 66 && put "$RUN/lpt/890" 1 && expect "55:3 66:4 " || return 1
    set_key rclpt1 x && expect "55:3 66:4 66:8 " && ended
}

for t in test_start test_quit_without_stop_or_start test_status_pins test_control_pins test_stop_after_error; do
    if $t; then pass=$((pass + 1)); echo "ok $t"; else fail=$((fail + 1)); echo "FAIL $t"; fi
    kill -0 $PID 2> /dev/null && set_key rclpt1 0 && ended > /dev/null
    rm -rf "$RUN"
done
echo "$pass passed, $fail failed"
[ $fail = 0 ]
