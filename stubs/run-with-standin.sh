#!/usr/bin/env bash
# Starts OPC3 beside the USB-ISS / OPC-R1 stand-in (port COM7 in the program's port list).
# The stand-in ends when the program ends. Build first: dotnet build tests/OPC3.Tests
set -e
root=$(cd "$(dirname "$0")/.." && pwd)
cd "$root/src/bin/Debug/net48"
LD_PRELOAD="$root/stubs/UsbIss/bin/libptyshim.so" mono OPC3.exe | mono "$root/stubs/UsbIss/bin/Debug/net48/UsbIssStandIn.exe" 7
