# A stand-in for the play-logs server used by 023 CPlayLogsClient (TorroRen CMS play-log tab).
# python3 server.py PORT [DATAFILE]; listens on 127.0.0.1 only. Records come from playlogs.csv next to this file.
# POST <any prefix>/read with a PascalCase SearchParams JSON body answers a PagedList of PlayLogEntry:
# filtered by PlayerIds, PlaylistIds, TrackIds (null = no filter) and DateFrom/DateTo (inclusive, 0001-01-01 = no
# bound), paged by PageNum (1-based, null = 1) and ItemsPerPage (null = all). Order is by PlayedAt ascending, except
# when only DateTo is set: then the latest entries before it come first.
import csv
import datetime
import json
import os
import re
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

HERE = os.path.dirname(os.path.abspath(__file__))
DATA = sys.argv[2] if len(sys.argv) > 2 else os.path.join(HERE, "playlogs.csv")

_date_re = re.compile(r"^(\d{4})-(\d\d)-(\d\d)(?:[T ](\d\d):(\d\d)(?::(\d\d)(?:\.(\d+))?)?)?(Z|[+-]\d\d:?\d\d)?$")


def parse_date(text):
	"""ISO 8601 date as sent by RestSharp/Newtonsoft; None for null or an unset DateTime (year 1)."""
	if text is None:
		return None
	m = _date_re.match(str(text).strip())
	if not m:
		raise ValueError("bad date: %r" % text)
	y, mo, d, h, mi, s, frac, tz = m.groups()
	if int(y) <= 1:
		return None
	value = datetime.datetime(int(y), int(mo), int(d), int(h or 0), int(mi or 0), int(s or 0),
		int((frac or "0")[:6].ljust(6, "0")))
	if tz and tz != "Z":
		sign = 1 if tz[0] == "+" else -1
		digits = tz[1:].replace(":", "")
		value -= sign * datetime.timedelta(hours=int(digits[:2]), minutes=int(digits[2:]))
	return value


def load_records():
	records = []
	with open(DATA, encoding="utf-8") as f:
		for row in csv.reader(line for line in f if line.strip() and not line.startswith("#")):
			records.append({"PlayedAt": parse_date(row[0]), "PlayerId": row[1].strip().lower(),
				"PlaylistId": row[2].strip().lower(), "TrackId": row[3].strip().lower()})
	return records


def id_set(value):
	return None if value is None else {str(x).lower() for x in value}


def search(params):
	records = load_records()
	date_from = parse_date(params.get("DateFrom"))
	date_to = parse_date(params.get("DateTo"))
	filters = [(key, id_set(params.get(key + "s"))) for key in ("PlayerId", "PlaylistId", "TrackId")]
	found = [r for r in records
		if all(ids is None or r[key] in ids for key, ids in filters)
		and (date_from is None or r["PlayedAt"] >= date_from)
		and (date_to is None or r["PlayedAt"] <= date_to)]
	found.sort(key=lambda r: r["PlayedAt"], reverse=date_from is None and date_to is not None)
	page = params.get("PageNum") or 1
	per_page = params.get("ItemsPerPage")
	items = found if per_page is None else found[(page - 1) * per_page:page * per_page]
	return {
		"Items": [dict(r, PlayedAt=r["PlayedAt"].strftime("%Y-%m-%dT%H:%M:%SZ")) for r in items],
		"PageNum": page,
		"ItemsPerPage": per_page if per_page is not None else len(found),
		"TotalItems": len(found),
	}


class Handler(BaseHTTPRequestHandler):
	def answer(self, status, payload):
		body = json.dumps(payload, ensure_ascii=False).encode("utf-8")
		self.send_response(status)
		self.send_header("Content-Type", "application/json; charset=utf-8")
		self.send_header("Content-Length", str(len(body)))
		self.end_headers()
		self.wfile.write(body)

	def do_POST(self):
		if not self.path.split("?")[0].rstrip("/").endswith("/read"):
			return self.answer(404, {"Message": "No route for " + self.path})
		raw = self.rfile.read(int(self.headers.get("Content-Length") or 0))
		try:
			params = {k[:1].upper() + k[1:]: v for k, v in json.loads(raw.decode("utf-8-sig") or "{}").items()}
			result = search(params)
		except (ValueError, TypeError, AttributeError) as e:
			return self.answer(400, {"Message": str(e)})
		self.answer(200, result)

	def do_GET(self):
		self.answer(405, {"Message": "Only POST .../read is served"})


if __name__ == "__main__":
	ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
