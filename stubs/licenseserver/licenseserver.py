#!/usr/bin/env python3
"""Stand-in for the licence server that WiFiScanner.License.LexLicenseManager posts licence keys
to. It confirms nothing: every activation or deactivation request is refused with a reason.

Listens on 127.0.0.1 only, on the port given as the first argument (0 or none: a free port), and
prints "PORT=<port>" as its first line. Requests: POST <any path>/activations or /deactivations
with a JSON body {"licenseKey": ..., "machine": ...}; answer 403 {"valid": false, "message": ...}.
"""
import json
import sys
import threading
from http.server import BaseHTTPRequestHandler, HTTPServer

REFUSAL = "License key is not valid for this product."


class Handler(BaseHTTPRequestHandler):
    def do_POST(self):
        length = int(self.headers.get("Content-Length") or 0)
        self.rfile.read(length)
        self.answer(403, {"valid": False, "message": REFUSAL})

    def do_GET(self):
        self.answer(404, {"valid": False, "message": "not found"})

    def do_HEAD(self):
        self.send_response(200)
        self.send_header("Content-Length", "0")
        self.end_headers()

    def answer(self, status, body):
        data = json.dumps(body).encode("utf-8")
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, fmt, *args):
        sys.stderr.write("licenseserver: " + (fmt % args) + "\n")


def main():
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 0
    server = HTTPServer(("127.0.0.1", port), Handler)
    print("PORT=%d" % server.server_address[1], flush=True)
    # Never outlives a test run by much, even when nobody stops it.
    threading.Timer(600, server.shutdown).start()
    server.serve_forever()


if __name__ == "__main__":
    main()
