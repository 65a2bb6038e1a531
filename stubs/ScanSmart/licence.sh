#!/usr/bin/env bash
# Stand-in for Mivolix ScanSmart's licence screens (`-activate`: enter a licence key, `-licensesetting`: licence
# settings), not the real app. It plays a licence server that refuses every request: it says so on stderr and
# changes nothing, so the licence library stand-in keeps refusing. Exit 0: the request reached the app.
echo "Mivolix ScanSmart stand-in: licence request ${1:-} refused: no licence can be activated" >&2
exit 0
