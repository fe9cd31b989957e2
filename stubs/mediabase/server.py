# Stand-in for the MediaBase media library server, used by MediaBase.Core.MediaBaseClient (019) and through it by
# the console (024), 001, 003, 009, 021 and 034; also serves the track files the console downloads (002) or plays.
# python3 standard library only: python3 server.py PORT  (listens on 127.0.0.1).
# Tracks and directories come from tracks.json beside this file. Every track gets a short generated WAV tone at
# start (its file), so FileName, FileSize and Md5 describe real data.
# Routes (any path prefix before them: MediaServerUri=http://127.0.0.1:PORT or http://127.0.0.1:PORT/mediabase):
#   GET  .../server/ping                     GET .../track/get?id=        POST .../track/list  (["guid", ...])
#   GET  .../filter/tracks?criteria={json}   GET .../filter/count?criteria=   GET .../filter/data?criteria=
#   GET  .../directory/names                 GET .../directory/items?name=
#   GET  .../{track id}                      the track's file (FileDownloadUrl=http://127.0.0.1:PORT/mediadata)
# Replies: {"Status":{"Code":0,"Message":"Success"},"Data":...}; errors carry a MediaBaseError code.
import datetime
import hashlib
import io
import json
import math
import os
import re
import sys
import uuid
import wave
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs, unquote

HERE = os.path.dirname(os.path.abspath(__file__))
EPOCH = datetime.datetime(1970, 1, 1, tzinfo=datetime.timezone.utc)

ERRORS = {
    1: "Не задано имя справочника",
    2: "Справочник не найден",
    5: "Не задан идентификатор трека",
    9: "Трек отсутствует в базе данных",
    12: "Не задан критерий фильтрации",
}

STRING_FIELDS = ["Title", "Artist", "Compositor", "Remixer", "Album", "RecordLabel", "Genre", "Mood", "Tempo",
                 "License", "TypeOfVocal", "FileSource", "Tonality", "Language"]


class ApiError(Exception):
    def __init__(self, code):
        Exception.__init__(self, ERRORS[code])
        self.code = code


def make_tone(index, seconds=1, rate=8000):
    """A short mono 8-bit WAV tone, a different pitch per track."""
    buf = io.BytesIO()
    with wave.open(buf, "wb") as w:
        w.setnchannels(1)
        w.setsampwidth(1)
        w.setframerate(rate)
        freq = 220 + 55 * index
        w.writeframes(bytes(int(128 + 60 * math.sin(2 * math.pi * freq * i / rate)) for i in range(rate * seconds)))
    return buf.getvalue()


def iso_duration(seconds):
    h, rest = divmod(int(seconds), 3600)
    m, s = divmod(rest, 60)
    return "PT" + (("%dH" % h) if h else "") + (("%dM" % m) if m else "") + (("%dS" % s) if s or not (h or m) else "")


def parse_date(text):
    return datetime.datetime.strptime(text, "%Y-%m-%dT%H:%M:%SZ").replace(tzinfo=datetime.timezone.utc)


def to_ms(dt):
    return int((dt - EPOCH).total_seconds() * 1000)


def ms_from_json(value):
    """ '/Date(1700000000000+0300)/' -> milliseconds since the epoch (the zone suffix only annotates the value)."""
    m = re.match(r"/Date\((-?\d+)([+-]\d{4})?\)/", value or "")
    if not m:
        raise ApiError(12)
    return int(m.group(1))


class Library:
    def __init__(self, path):
        with open(path, encoding="utf-8") as f:
            data = json.load(f)
        self.directories = data["directories"]
        self.tracks = []
        self.files = {}
        for i, t in enumerate(data["tracks"]):
            audio = make_tone(i)
            self.files[t["Id"]] = audio
            track = {k: t.get(k) for k in STRING_FIELDS}
            track.update(Id=t["Id"], Year=t.get("Year"), BeatsPerMinute=t.get("BeatsPerMinute"),
                         Tags=t.get("Tags"), IsVideo=bool(t.get("IsVideo")),
                         Duration=iso_duration(t["DurationSeconds"]) if t.get("DurationSeconds") else None,
                         DateAdded="/Date(%d+0000)/" % to_ms(parse_date(t["DateAdded"])),
                         FileName="%s - %s.wav" % (t["Artist"], t["Title"]),
                         FileSize=len(audio), Md5=hashlib.md5(audio).hexdigest())
            track["_added"] = to_ms(parse_date(t["DateAdded"]))
            self.tracks.append(track)
        self.by_id = {t["Id"]: t for t in self.tracks}

    @staticmethod
    def public(track):
        return {k: v for k, v in sorted(track.items()) if not k.startswith("_")}

    @staticmethod
    def criteria(query):
        raw = query.get("criteria", [None])[0]
        if not raw:
            raise ApiError(12)
        try:
            c = json.loads(raw)
        except ValueError:
            raise ApiError(12)
        if not isinstance(c, dict):
            raise ApiError(12)
        return c

    @staticmethod
    def matches(t, c):
        for f in STRING_FIELDS:
            want = c.get(f)
            if want and (t.get(f) or "").lower() != want.lower():
                return False
        tag = c.get("Tag")
        if tag and tag.lower() not in [x.lower() for x in (t.get("Tags") or [])]:
            return False
        for value, lo, hi in (("Year", "BeginYear", "EndYear"),
                              ("BeatsPerMinute", "BeginBeatsPerMinute", "EndBeatsPerMinute")):
            if c.get(lo) is not None and (t.get(value) is None or t[value] < c[lo]):
                return False
            if c.get(hi) is not None and (t.get(value) is None or t[value] > c[hi]):
                return False
        if c.get("BeginAddDate"):
            since = ms_from_json(c["BeginAddDate"])
            # 01.01.0001 (an empty date picker) means no bound.
            if since > -62135596800000 and t["_added"] < since:
                return False
        if c.get("IsVideo") and not t.get("IsVideo"):
            return False
        return True

    def select(self, c):
        found = [t for t in self.tracks if self.matches(t, c)]
        return sorted(found, key=lambda t: ((t.get("Title") or "").lower(), (t.get("Artist") or "").lower()))

    def filter(self, c):
        found = self.select(c)
        offset = max(int(c.get("Offset") or 0), 0)
        count = c.get("Count")
        count = len(found) if count is None else max(int(count), 0)
        return [self.public(t) for t in found[offset:offset + count]]

    def filter_data(self, c):
        found = self.select(c)

        def distinct(field):
            return sorted({t.get(field) for t in found if t.get(field)})

        tags = sorted({x for t in found for x in (t.get("Tags") or []) if x})
        return {"Artists": distinct("Artist"), "Genres": distinct("Genre"), "Moods": distinct("Mood"),
                "Tempos": distinct("Tempo"), "Albums": distinct("Album"), "Compositors": distinct("Compositor"),
                "Titles": distinct("Title"), "Remixers": distinct("Remixer"), "Licenses": distinct("License"),
                "Tags": tags, "TypesOfVocal": distinct("TypeOfVocal"), "FileSources": distinct("FileSource"),
                "Tonalities": distinct("Tonality"), "Languages": distinct("Language"),
                "BeginBeatsPerMinutes": distinct("BeatsPerMinute"), "EndBeatsPerMinutes": distinct("BeatsPerMinute"),
                "BeginYears": distinct("Year"), "EndYears": distinct("Year")}

    def track(self, query):
        raw = query.get("id", [""])[0]
        try:
            key = str(uuid.UUID(raw))
        except ValueError:
            raise ApiError(5)
        if key not in self.by_id:
            raise ApiError(9)
        return self.public(self.by_id[key])

    def track_list(self, body):
        try:
            ids = json.loads(body.decode("utf-8") or "null")
            keys = [str(uuid.UUID(x)) for x in ids]
        except (ValueError, TypeError, AttributeError):
            raise ApiError(5)
        seen, result = set(), []
        for key in keys:
            if key in self.by_id and key not in seen:
                seen.add(key)
                result.append(self.public(self.by_id[key]))
        return result

    def directory_items(self, query):
        name = query.get("name", [""])[0]
        if not name:
            raise ApiError(1)
        if name not in self.directories:
            raise ApiError(2)
        return self.directories[name]


LIBRARY = None


def to_json(obj):
    text = json.dumps(obj, ensure_ascii=False)
    # DataContractJsonSerializer writes and expects dates as "\/Date(...)\/".
    return re.sub(r'"/Date\((-?\d+(?:[+-]\d{4})?)\)/"', r'"\\/Date(\1)\\/"', text)


class Handler(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, fmt, *args):
        sys.stderr.write("mediabase: " + (fmt % args) + "\n")

    def send(self, code, body, ctype):
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        if self.command != "HEAD":
            self.wfile.write(body)

    def reply(self, data=None, has_data=False, code=0, message="Success"):
        obj = {"Status": {"Code": code, "Message": message}}
        if has_data:
            obj["Data"] = data
        self.send(200, to_json(obj).encode("utf-8"), "application/json; charset=utf-8")

    def route(self, method, body):
        parts = urlsplit(self.path)
        path = unquote(parts.path).rstrip("/")
        query = parse_qs(parts.query, keep_blank_values=True)
        m = re.search(r"/([0-9a-fA-F]{8}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{4}-[0-9a-fA-F]{12})$", path)
        if method in ("GET", "HEAD") and m:
            audio = LIBRARY.files.get(m.group(1).lower())
            if audio is None:
                return self.send(404, b"not found", "text/plain")
            return self.send(200, audio, "audio/wav")
        routes = [
            ("GET", "/server/ping", lambda: None, False),
            ("GET", "/track/get", lambda: LIBRARY.track(query), True),
            ("POST", "/track/list", lambda: LIBRARY.track_list(body), True),
            ("GET", "/filter/tracks", lambda: LIBRARY.filter(LIBRARY.criteria(query)), True),
            ("GET", "/filter/count", lambda: len(LIBRARY.select(LIBRARY.criteria(query))), True),
            ("GET", "/filter/data", lambda: LIBRARY.filter_data(LIBRARY.criteria(query)), True),
            ("GET", "/directory/names", lambda: sorted(LIBRARY.directories), True),
            ("GET", "/directory/items", lambda: LIBRARY.directory_items(query), True),
        ]
        for verb, suffix, action, has_data in routes:
            if path.endswith(suffix) and (method == verb or (verb == "GET" and method == "HEAD")):
                try:
                    result = action()
                except ApiError as e:
                    return self.reply(code=e.code, message=str(e))
                return self.reply(result, has_data)
        self.send(404, b"not found", "text/plain")

    def do_GET(self):
        self.route("GET", b"")

    def do_HEAD(self):
        self.route("HEAD", b"")

    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        self.route("POST", self.rfile.read(length))


def main():
    global LIBRARY
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 18081
    LIBRARY = Library(os.path.join(HERE, "tracks.json"))
    server = ThreadingHTTPServer(("127.0.0.1", port), Handler)
    server.daemon_threads = True
    sys.stderr.write("mediabase stand-in on 127.0.0.1:%d, %d tracks\n" % (port, len(LIBRARY.tracks)))
    server.serve_forever()


if __name__ == "__main__":
    main()
