#!/usr/bin/env python3
"""Stand-in for the signing portal's REST API, the part that TordalorCaller calls.

Usage: portal.py PORT [DATA_FILE]   (listens on 127.0.0.1:PORT; DATA_FILE defaults to
portal-data.json beside this file). Each client of the data file has a token, SNILS, OGRN,
OGRNIP, a balance and documents waiting to be signed. A document's Hash is the base64 SHA-256
of its content, as the crypto plugin stand-in computes GOST R 34.11-2012 256 (see
selderio-plugin.c). Registered certificates, signatures and balances live in memory while it runs.
"""
import base64
import hashlib
import html
import json
import os
import sys
import threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

lock = threading.Lock()


class Portal(BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    clients = {}

    def client(self):
        """The client of the Bearer token, or None for a missing or unknown one."""
        auth = self.headers.get("Authorization", "")
        return self.clients.get(auth[len("Bearer "):].strip().lower()) if auth.startswith("Bearer ") else None

    def answer(self, status, body=None, content_type="application/json; charset=utf-8"):
        data = body if isinstance(body, bytes) else json.dumps(body, ensure_ascii=False).encode()
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        if self.path == "/api/auth":
            return self.answer(200, {"Url": "http://%s/lk" % self.headers["Host"]})
        if self.path == "/lk":
            rows = "".join("<li>%s: %s</li>" % (html.escape(c["name"]), c["token"]) for c in self.clients.values())
            page = "<html><body><h1>Личный кабинет</h1><p>Токены клиентов:</p><ul>%s</ul></body></html>" % rows
            return self.answer(200, page.encode(), "text/html; charset=utf-8")
        if self.path != "/api/user":
            return self.answer(404, {})
        client = self.client()
        if client is None:
            return self.answer(401, {})
        self.answer(200, {"Snils": client["snils"], "Ogrn": client["ogrn"], "Ogrnip": client["ogrnip"]})

    def do_POST(self):
        body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"null")
        client = self.client()
        if self.path not in ("/api/certificates", "/api/bulk-signature/prepare", "/api/bulk-signature/finish"):
            return self.answer(404, {})
        if client is None:
            return self.answer(401, {})
        with lock:
            waiting = [d for d in client["documents"] if "signature" not in d]
            if self.path == "/api/certificates":
                client.setdefault("certificates", []).extend(body["Certificates"])
                return self.answer(200, {})
            if self.path == "/api/bulk-signature/prepare":
                if waiting and client["balance"] <= 0:
                    return self.answer(409, {})
                hashes = [{"Id": d["id"], "Hash": base64.b64encode(hashlib.sha256(d["content"].encode()).digest()).decode()}
                          for d in waiting]
                return self.answer(200, hashes)
            for item in body:
                for document in waiting:
                    if document["id"] == item["Id"] and "signature" not in document:
                        document["signature"] = item["Signature"]
                        client["balance"] -= 1
            self.answer(200, {})


if __name__ == "__main__":
    data_file = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "portal-data.json")
    with open(data_file, encoding="utf-8") as f:
        Portal.clients = {c["token"].lower(): c for c in json.load(f)["clients"]}
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Portal).serve_forever()
