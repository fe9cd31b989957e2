# A stand-in for the Google geocoding API and the MapQuest static map API used by 014 GeoProviderBase
# (stubs/Geocoding GoogleGeocoder for the player card's "coordinates from address"; MapQuestStaticMapRequest).
# python3 server.py PORT [GAZETTEER]; listens on 127.0.0.1 only. Places come from gazetteer.tsv next to this file.
# GET <any prefix>/xml?address=...  (or .../json?address=...): a place matches when every word of the address is a
#   word of its name or other names (street/house abbreviations such as "ул." or "д." are ignored); results are
#   ordered by closeness. status OK, ZERO_RESULTS, or INVALID_REQUEST without an address.
# GET <any prefix>/getmap?key=K&center=lat,lng&zoom=Z&size=W,H&imagetype=jpeg&pois=1,lat,lng,dx,dy
#   (or xis=url,1,c,lat,lng,dx,dy): a W x H JPEG drawn here: a Web Mercator street grid around the centre at that
#   zoom and a red marker at the point moved by dx,dy pixels.
import json
import math
import os
import re
import struct
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit
from xml.sax.saxutils import escape

HERE = os.path.dirname(os.path.abspath(__file__))
DATA = sys.argv[2] if len(sys.argv) > 2 else os.path.join(HERE, "gazetteer.tsv")

# Words dropped or spelled one way before matching.
SYNONYMS = {"ул": "", "улица": "", "д": "", "дом": "", "г": "", "город": "", "street": "", "st": "",
	"пр": "проспект", "просп": "проспект", "prospekt": "проспект", "пл": "площадь", "обл": "область",
	"респ": "республика"}


def words(text):
	result = set()
	for word in re.findall(r"\w+", text.lower().replace("ё", "е")):
		word = SYNONYMS.get(word, word)
		if word:
			result.add(word)
	return result


def load_places():
	places = []
	with open(DATA, encoding="utf-8") as f:
		for line in f:
			if not line.strip() or line.startswith("#"):
				continue
			cols = line.rstrip("\n").split("\t")
			names = [cols[3]] + [n for n in (cols[4].split(";") if len(cols) > 4 else []) if n.strip()]
			places.append({"type": cols[0], "lat": float(cols[1]), "lng": float(cols[2]), "formatted_address": cols[3],
				"names": [words(n) for n in names]})
	return places


def geocode(address):
	query = words(address)
	if not query:
		return []
	found = []
	for order, place in enumerate(load_places()):
		if any(query <= name for name in place["names"]):
			found.append((len(words(place["formatted_address"]) - query), order, place))
	return [place for _, _, place in sorted(found, key=lambda x: x[:2])]


def geocode_xml(status, places):
	parts = ["<?xml version=\"1.0\" encoding=\"UTF-8\"?>\n<GeocodeResponse>\n <status>%s</status>\n" % status]
	for p in places:
		parts.append(" <result>\n  <type>%s</type>\n  <formatted_address>%s</formatted_address>\n  <geometry>\n"
			"   <location>\n    <lat>%.7f</lat>\n    <lng>%.7f</lng>\n   </location>\n"
			"   <location_type>%s</location_type>\n  </geometry>\n </result>\n"
			% (p["type"], escape(p["formatted_address"]), p["lat"], p["lng"], location_type(p)))
	parts.append("</GeocodeResponse>\n")
	return "".join(parts)


def geocode_json(status, places):
	return json.dumps({"results": [{"types": [p["type"]], "formatted_address": p["formatted_address"],
		"geometry": {"location": {"lat": p["lat"], "lng": p["lng"]}, "location_type": location_type(p)}}
		for p in places], "status": status}, ensure_ascii=False, indent=1)


def location_type(place):
	return "ROOFTOP" if place["type"] == "street_address" else "APPROXIMATE"


# ---- static map: a baseline JPEG made of flat 8x8 blocks (only DC coefficients, quantiser 1) ----

DC_BITS = [0, 1, 5, 1, 1, 1, 1, 1, 1, 0, 0, 0, 0, 0, 0, 0]  # the standard luminance DC table
DC_VALS = list(range(12))
AC_BITS = [1] + [0] * 15  # a single code: end of block
AC_VALS = [0]


def huffman_codes(bits, vals):
	codes, code, k = {}, 0, 0
	for length in range(1, 17):
		for _ in range(bits[length - 1]):
			codes[vals[k]] = (code, length)
			code += 1
			k += 1
		code <<= 1
	return codes


def segment(marker, payload):
	return struct.pack(">BBH", 0xFF, marker, len(payload) + 2) + payload


def encode_jpeg(width, height, block_rgb):
	"""block_rgb(bx, by) gives the (r, g, b) colour of the 8x8 block at block column bx, row by."""
	dc, ac = huffman_codes(DC_BITS, DC_VALS), huffman_codes(AC_BITS, AC_VALS)
	out, acc, nbits = bytearray(), 0, 0

	def put(value, length):
		nonlocal acc, nbits
		acc, nbits = (acc << length) | value, nbits + length
		while nbits >= 8:
			byte = (acc >> (nbits - 8)) & 0xFF
			out.append(byte)
			if byte == 0xFF:
				out.append(0)
			nbits -= 8
			acc &= (1 << nbits) - 1

	previous = [0, 0, 0]
	for by in range((height + 7) // 8):
		for bx in range((width + 7) // 8):
			r, g, b = block_rgb(bx, by)
			ycc = (0.299 * r + 0.587 * g + 0.114 * b,
				128 - 0.168736 * r - 0.331264 * g + 0.5 * b,
				128 + 0.5 * r - 0.418688 * g - 0.081312 * b)
			for c in range(3):
				value = 8 * (int(round(ycc[c])) - 128)
				diff, previous[c] = value - previous[c], value
				size = abs(diff).bit_length()
				put(*dc[size])
				if size:
					put(diff if diff > 0 else diff + (1 << size) - 1, size)
				put(*ac[0])
	if nbits:
		put((1 << (8 - nbits)) - 1, 8 - nbits)
	header = b"\xff\xd8" + segment(0xE0, b"JFIF\x00\x01\x01\x00\x00\x01\x00\x01\x00\x00")
	header += segment(0xDB, b"\x00" + b"\x01" * 64)
	header += segment(0xC0, struct.pack(">BHHB", 8, height, width, 3) + b"\x01\x11\x00\x02\x11\x00\x03\x11\x00")
	for table_class, bits, vals in ((0, DC_BITS, DC_VALS), (1, AC_BITS, AC_VALS)):
		header += segment(0xC4, bytes([table_class << 4]) + bytes(bits) + bytes(vals))
	header += segment(0xDA, b"\x03\x01\x00\x02\x00\x03\x00\x00\x3f\x00")
	return header + bytes(out) + b"\xff\xd9"


def world_pixel(lat, lng, zoom):
	scale = 256 * 2 ** zoom
	s = math.sin(math.radians(max(-85.05112878, min(85.05112878, lat))))
	return ((lng + 180) / 360 * scale, (0.5 - math.log((1 + s) / (1 - s)) / (4 * math.pi)) * scale)


def static_map(query):
	def numbers(name, count):
		values = [float(v) for v in query[name][0].split(",")[-count:]]
		if len(values) != count:
			raise ValueError(name)
		return values

	if not query.get("key", [""])[0].strip():
		raise PermissionError("An application key is required")
	if query.get("imagetype", ["jpeg"])[0] not in ("jpeg", "jpg"):
		raise ValueError("only jpeg images are made here")
	lat, lng = numbers("center", 2)
	zoom = int(query.get("zoom", ["15"])[0])
	width, height = (int(v) for v in numbers("size", 2)) if "size" in query else (512, 512)
	if not (1 <= width <= 2048 and 1 <= height <= 2048 and 0 <= zoom <= 20):
		raise ValueError("size or zoom out of range")
	cx, cy = world_pixel(lat, lng, zoom)
	left, top = cx - width / 2, cy - height / 2
	marker = None
	for name in ("xis", "pois"):
		if name in query:
			mlat, mlng, dx, dy = numbers(name, 4)
			mx, my = world_pixel(mlat, mlng, zoom)
			marker = (mx - left + dx, my - top + dy)
			break

	def block_rgb(bx, by):
		px, py = bx * 8 + 4, by * 8 + 4
		if marker and abs(px - marker[0]) <= 8 and abs(py - marker[1]) <= 8:
			return (220, 30, 30)
		wx, wy = left + px, top + py
		if wx % 128 < 8 or wy % 128 < 8:
			return (255, 255, 255)
		return (236, 229, 214) if (int(wx // 128) + int(wy // 128)) % 2 else (226, 236, 214)

	return encode_jpeg(width, height, block_rgb)


class Handler(BaseHTTPRequestHandler):
	def answer(self, status, body, content_type):
		if isinstance(body, str):
			body = body.encode("utf-8")
		self.send_response(status)
		self.send_header("Content-Type", content_type)
		self.send_header("Content-Length", str(len(body)))
		self.end_headers()
		self.wfile.write(body)

	def do_GET(self):
		url = urlsplit(self.path)
		query = parse_qs(url.query)
		last = url.path.rstrip("/").rsplit("/", 1)[-1]
		if last in ("xml", "json"):
			address = query.get("address", [""])[0]
			places = geocode(address)
			status = "INVALID_REQUEST" if not address.strip() else "OK" if places else "ZERO_RESULTS"
			if last == "xml":
				return self.answer(200, geocode_xml(status, places), "text/xml; charset=UTF-8")
			return self.answer(200, geocode_json(status, places), "application/json; charset=UTF-8")
		if last == "getmap":
			try:
				return self.answer(200, static_map(query), "image/jpeg")
			except PermissionError as e:
				return self.answer(403, str(e), "text/plain; charset=UTF-8")
			except (KeyError, ValueError) as e:
				return self.answer(400, "Bad request: %s" % e, "text/plain; charset=UTF-8")
		self.answer(404, "Not found: " + url.path, "text/plain; charset=UTF-8")


if __name__ == "__main__":
	ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
