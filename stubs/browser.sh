#!/bin/sh
# Stands in for the user's web browser: xdg-open runs it with the address to open when BROWSER names it
# (BROWSER=/abs/path/stubs/browser.sh). It requests the address and follows its redirects, as a
# browser does with the platform stand-in's authorize page, which sends it straight back to the
# sign-in's listener with a code.
exec curl -sSfL -o /dev/null "$1"
