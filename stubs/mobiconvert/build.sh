#!/bin/sh
# Builds the Linux stand-in for the native mobiconvert.dll (see mobiconvert.c).
# Usage: build.sh OUTPUT_FILE (default ./libmobiconvert.dll.so). On Linux .NET's
# DllImport("mobiconvert.dll") finds libmobiconvert.dll.so beside the app's assemblies.
# Needs gcc; at run time mobitool (Debian package libmobi-tools).
set -e
cd "$(dirname "$0")"
gcc -shared -fPIC -O2 -Wall -o "${1:-libmobiconvert.dll.so}" mobiconvert.c
