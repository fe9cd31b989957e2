# A stand-in for the FreshCRM OData-style JSON API used by 013 FreshCrmDataProvider (TorroRen CMS company picker).
# python3 server.py PORT [DATAFILE]; listens on 127.0.0.1 only. Accounts and companies come from companies.json.
# GET <any prefix>/api/companies[?$expand=contacts,phones,emails] needs HTTP basic authentication with an account of the
# data file: no or wrong credentials answer 401 with a Basic challenge. The answer is {"d":{"results":[company...]}};
# an expanded list is {"results":[...]}, one not expanded is {"__deferred":{"uri":...}}.
import base64
import json
import os
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

HERE = os.path.dirname(os.path.abspath(__file__))
DATA = sys.argv[2] if len(sys.argv) > 2 else os.path.join(HERE, "companies.json")
NESTED = ("contacts", "phones", "emails")


def load():
	with open(DATA, encoding="utf-8") as f:
		return json.load(f)


def authorized(header, accounts):
	if not header or not header.startswith("Basic "):
		return False
	try:
		user, _, password = base64.b64decode(header[6:].strip()).decode("utf-8").partition(":")
	except ValueError:
		return False
	return any(a["id"] == user and a["password"] == password for a in accounts)


def company_record(company, expand, base_uri):
	record = {k: v for k, v in company.items() if k not in NESTED}
	for name in NESTED:
		if name in expand:
			record[name] = {"results": [dict(item, company_id=company["id"]) for item in company.get(name, [])]}
		else:
			record[name] = {"__deferred": {"uri": "%s(%d)/%s" % (base_uri, company["id"], name)}}
	return record


class Handler(BaseHTTPRequestHandler):
	def answer(self, status, payload, headers=()):
		body = json.dumps(payload, ensure_ascii=False).encode("utf-8")
		self.send_response(status)
		for name, value in headers:
			self.send_header(name, value)
		self.send_header("Content-Type", "application/json; charset=utf-8")
		self.send_header("Content-Length", str(len(body)))
		self.end_headers()
		self.wfile.write(body)

	def do_GET(self):
		data = load()
		if not authorized(self.headers.get("Authorization"), data["accounts"]):
			return self.answer(401, {"error": {"message": "Authorization required"}},
				[("WWW-Authenticate", 'Basic realm="FreshCRM API"')])
		url = urlsplit(self.path)
		if not url.path.rstrip("/").endswith("/api/companies"):
			return self.answer(404, {"error": {"message": "Resource not found: " + url.path}})
		query = parse_qs(url.query)
		expand = {name.strip() for value in query.get("$expand", []) for name in value.split(",")}
		base_uri = "http://%s%s" % (self.headers.get("Host", ""), url.path.rstrip("/"))
		self.answer(200, {"d": {"results": [company_record(c, expand, base_uri) for c in data["companies"]]}})


if __name__ == "__main__":
	ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Handler).serve_forever()
