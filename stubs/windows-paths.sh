#!/bin/sh
# Stand-in for the programs that ship beside the library on Windows: makes, in the folder given
# (the working directory of the program or tests), links at the Windows paths the code names to
# Debian's programs. bin/curl.exe (HttpCURL) runs Debian's curl.
set -e
cd "$1"
mkdir -p bin
ln -sf "$(command -v curl)" bin/curl.exe
