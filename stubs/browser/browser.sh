#!/bin/sh
# Stand-in for the default web browser: records each URL it is asked to open, one per line.
# The log is $STUB_BROWSER_LOG, or visited.log beside this script when that is not set.
log="${STUB_BROWSER_LOG:-$(dirname "$0")/visited.log}"
printf '%s\n' "$1" >> "$log"
