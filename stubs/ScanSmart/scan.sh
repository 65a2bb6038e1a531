#!/usr/bin/env bash
# Stand-in for Mivolix ScanSmart's scan for the receipt manager (`-scan`), not the real app. Instead of a scanner it
# takes the images in the folder that ScanSourceFolder names in its own settings
# ($HOME/Library/Preferences/com.mivolix.scan.Mivolix-ScanSmart.plist), in name order: each image is the front of a
# page, and an image named as the one before it plus "_b" (a.png, a_b.png) is that page's back side. It writes them
# into a new folder under ~/ScanSmart/Scanned as the scanner app does: N_f.tif (colour), N_f_g.tif (grey, the OCR
# target), N_b.tif (back side). Then it hands the folder over, to be moved into the receipts, by the distributed
# notification com.mivolix.scan.ReceiptManager.ReceiptImported (userInfo: folder, actionType): a property-list file
# in $HOME/Library/DistributedNotifications, where the Mac stand-in's NSDistributedNotificationCenter reads them.
# Exit 0; 1 when there is nothing to scan.
set -euo pipefail
prefs="$HOME/Library/Preferences/com.mivolix.scan.Mivolix-ScanSmart.plist"
source=""
if [ -f "$prefs" ]; then
    source="$(python3 -c 'import plistlib, sys; print(plistlib.load(open(sys.argv[1], "rb")).get("ScanSourceFolder", ""))' "$prefs")"
fi
if [ -z "$source" ] || [ ! -d "$source" ]; then
    echo "Mivolix ScanSmart stand-in: no scan: ScanSourceFolder not set in $prefs or not a folder" >&2
    exit 1
fi

mkdir -p "$HOME/ScanSmart/Scanned"
out="$(mktemp -d "$HOME/ScanSmart/Scanned/scan-XXXXXX")"
n=0
front=""
while IFS= read -r -d '' image; do
    base="$(basename "${image%.*}")"
    if [ -n "$front" ] && [ "$base" = "${front}_b" ]; then
        convert "$image" "$out/${n}_b.tif"
        continue
    fi
    n=$((n + 1))
    front="$base"
    convert "$image" "$out/${n}_f.tif"
    convert "$image" -colorspace Gray "$out/${n}_f_g.tif"
done < <(find "$source" -maxdepth 1 -type f -print0 | sort -z)
if [ "$n" = 0 ]; then
    rmdir "$out"
    echo "Mivolix ScanSmart stand-in: no scan: no images in $source" >&2
    exit 1
fi

escape()
{
    local s="${1//&/&amp;}"
    s="${s//</&lt;}"
    printf '%s' "${s//>/&gt;}"
}
notes="$HOME/Library/DistributedNotifications"
mkdir -p "$notes"
name="$(printf '%020d' "$(( $(date +%s%N) / 100 + 621355968000000000 ))")-scansmart-$$"
cat > "$notes/.$name" <<PLIST
<?xml version="1.0" encoding="UTF-8"?>
<!DOCTYPE plist PUBLIC "-//Apple//DTD PLIST 1.0//EN" "http://www.apple.com/DTDs/PropertyList-1.0.dtd">
<plist version="1.0">
<dict>
	<key>Name</key>
	<string>com.mivolix.scan.ReceiptManager.ReceiptImported</string>
	<key>UserInfo</key>
	<dict>
		<key>actionType</key>
		<string>kActionTypeMove</string>
		<key>folder</key>
		<string>$(escape "$out")</string>
	</dict>
</dict>
</plist>
PLIST
mv "$notes/.$name" "$notes/$name.plist"
echo "Mivolix ScanSmart stand-in: scanned $n page(s) into $out" >&2
exit 0
