#!/usr/bin/env python3
# Stand-in for the external media player that the console starts for a track preview:
# ExternalMediaPlayer (010) runs CustomPlayerPath with the quoted address of the track, from ReelWidget (024) and
# the mediabase commander (021). This program "plays" by fetching the address it is given (http(s)/file URL or a
# path) and records what it got, one line per run, in .run/player.log of the repository (or $TORROREN_PLAYER_LOG):
#   <time> OK <bytes> <address>   or   <time> FAIL <reason> <address>
# python3 standard library only. Exit code 0 when the whole file was fetched, 1 otherwise.
import datetime
import os
import sys
import urllib.request

HERE = os.path.dirname(os.path.abspath(__file__))
LOG = os.environ.get("TORROREN_PLAYER_LOG") or os.path.join(HERE, "..", "..", ".run", "player.log")


def fetch(address):
    if "://" not in address:
        address = "file://" + os.path.abspath(address)
    with urllib.request.urlopen(address, timeout=30) as reply:
        return len(reply.read())


def main():
    address = sys.argv[1] if len(sys.argv) > 1 else ""
    try:
        if not address:
            raise ValueError("no address given")
        line, code = "OK %d" % fetch(address), 0
    except Exception as e:
        line, code = "FAIL %s" % str(e).replace("\n", " "), 1
    os.makedirs(os.path.dirname(os.path.abspath(LOG)), exist_ok=True)
    with open(LOG, "a", encoding="utf-8") as f:
        f.write("%s %s %s\n" % (datetime.datetime.now().isoformat(timespec="seconds"), line, address))
    print(line, address)
    return code


if __name__ == "__main__":
    sys.exit(main())
