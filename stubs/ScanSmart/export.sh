#!/usr/bin/env bash
# Stand-in for Mivolix ScanSmart's save as image/PDF (`-s <files...>`), not the real app. The
# receipt manager hands it TIFF pages, each with a ".plist" sidecar of the receipt's fields.
# Instead of asking where to save, it copies each file (and its sidecar) into the export folder
# ($SCANSMART_EXPORT_DIR, else ~/ScanSmart/Exported) and appends one line per call to
# received.txt there: the paths it was given, tab-separated. Exit 0.
out="${SCANSMART_EXPORT_DIR:-$HOME/ScanSmart/Exported}"
mkdir -p "$out"
for f in "$@"; do
    cp -f -- "$f" "$out/"
    [ -f "$f.plist" ] && cp -f -- "$f.plist" "$out/"
done
(IFS=$'\t'; printf '%s\n' "$*") >> "$out/received.txt"
exit 0
