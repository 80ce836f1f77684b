#!/usr/bin/env python3
"""Stand-in for the HP printer's embedded web server (a device, not rebuilt).

Serves the usage page and the device status page from a folder of page files over HTTPS on
127.0.0.1, with a self-signed certificate it makes at start (CollectCounters accepts any).

    python3 stubs/printer_web.py PORT [PAGES_FOLDER]

PAGES_FOLDER defaults to stubs/printer_pages, the pages of a colour device in English.
"""
import http.server
import os
import ssl
import subprocess
import sys
import tempfile

PAGES = {
    "/hp/device/InternalPages/Index?id=UsagePage": "UsagePage.html",
    "/hp/device/DeviceStatus/Index": "DeviceStatus.html",
}


class Handler(http.server.BaseHTTPRequestHandler):
    folder = ""

    def do_GET(self):
        name = PAGES.get(self.path)
        path = os.path.join(self.folder, name) if name else ""
        if not os.path.isfile(path):
            self.send_error(404)
            return
        with open(path, "rb") as f:
            body = f.read()
        self.send_response(200)
        self.send_header("Content-Type", "text/html; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def log_message(self, *args):
        pass


def self_signed(folder):
    cert, key = os.path.join(folder, "cert.pem"), os.path.join(folder, "key.pem")
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "2",
                    "-subj", "/CN=127.0.0.1", "-keyout", key, "-out", cert],
                   check=True, capture_output=True)
    return cert, key


def main():
    port = int(sys.argv[1])
    Handler.folder = sys.argv[2] if len(sys.argv) > 2 else os.path.join(
        os.path.dirname(os.path.abspath(__file__)), "printer_pages")
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.minimum_version = ssl.TLSVersion.TLSv1_2
    with tempfile.TemporaryDirectory() as tmp:
        context.load_cert_chain(*self_signed(tmp))
    server = http.server.ThreadingHTTPServer(("127.0.0.1", port), Handler)
    server.socket = context.wrap_socket(server.socket, server_side=True)
    print("listening on https://127.0.0.1:%d" % port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
