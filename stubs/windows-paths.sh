#!/bin/sh
# Stand-in for the programs that ship beside the library on Windows: makes, in the folder given
# (the working directory of the program or tests), links at the Windows paths the code names to
# Debian's programs. bin/curl.exe (HttpCURL) runs Debian's curl; Tesseract's quoted install path
# (TesseractHelpers) runs Debian's tesseract: Mono checks a file with exactly that name, then
# runs the name with / for \, below a folder named '"C:'.
set -e
cd "$1"
mkdir -p bin
ln -sf "$(command -v curl)" bin/curl.exe
tesseract="$(command -v tesseract)"
ln -sf "$tesseract" '"C:\Program Files\Tesseract-OCR\tesseract.exe"'
mkdir -p '"C:/Program Files/Tesseract-OCR'
ln -sf "$tesseract" '"C:/Program Files/Tesseract-OCR/tesseract.exe"'
