#!/usr/bin/env bash
# Installs what the stand-ins in stubs/ need. Idempotent; runs as root.
set -euo pipefail
cd "$(dirname "$0")/.."

APT_UPDATED=0
apt_install()
{
    local missing=()
    for p in "$@"; do
        dpkg -s "$p" >/dev/null 2>&1 || missing+=("$p")
    done
    [ ${#missing[@]} -eq 0 ] && return 0
    if [ "$APT_UPDATED" = 0 ]; then
        apt-get update -qq
        APT_UPDATED=1
    fi
    DEBIAN_FRONTEND=noninteractive apt-get install -y -qq "${missing[@]}" >/dev/null
}

# (each stand-in adds its block below)

# --- licence library stand-in (007 UnsafeNativeMethods; always refuses) ---
apt_install gcc libc6-dev
if [ ! -f /usr/local/lib/libLicenseManager.so ] || [ stubs/licence/licence.c -nt /usr/local/lib/libLicenseManager.so ]; then
    gcc -shared -fPIC -O2 -o /usr/local/lib/libLicenseManager.so stubs/licence/licence.c
    ldconfig
fi
# --- end licence library stand-in ---

# --- OCR engine stand-in (stubs/chrinfo): tesseract in place of the chrinfo engine -------------
apt_install python3 tesseract-ocr tesseract-ocr-eng tesseract-ocr-fra imagemagick fonts-dejavu-core
OCR_RES="/Applications/Mivolix Software/Mivolix ScanSmart.app/Contents/Resources"
install -D -m 755 stubs/chrinfo/chrinfo "$OCR_RES/chrinfo.app/Contents/MacOS/chrinfo"
install -D -m 644 stubs/chrinfo/setting.ini "$OCR_RES/setting.ini"
mkdir -p "$OCR_RES/NuanceSDKHelper.app/Contents/Resources"
# --- end OCR engine stand-in ----------------------------------------------------------------------

# --- companion app stand-in (stubs/ScanSmart): the dispatcher and its parts, beside each other ---
SS_MACOS="/Applications/Mivolix Software/Mivolix ScanSmart.app/Contents/MacOS"
install -D -m 755 stubs/ScanSmart/ScanSmart "$SS_MACOS/Mivolix ScanSmart"
for part in stubs/ScanSmart/*.sh; do
    install -D -m 755 "$part" "$SS_MACOS/$(basename "$part")"
done
# --- end companion app stand-in -------------------------------------------------------------------

# --- PDF import tests (007, add from files): ghostscript writes the test PDFs ----------------------------------
apt_install ghostscript
# --- end PDF import tests -------------------------------------------------------------------------
