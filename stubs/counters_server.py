#!/usr/bin/env python3
"""Stand-in for the servers the listener talks to (services outside this code), in one, sharing one
data tree: the Firebase Realtime Database, the counters functions and the hosts SOAP web service.

    python3 stubs/counters_server.py PORT [HOSTNAME=IP ...]

HTTP on 127.0.0.1:PORT; prints "listening on PORT" once bound.
- Database (the REST API): GET, PUT, PATCH and DELETE of /<path>.json with JSON bodies. A GET
  with Accept: text/event-stream stays open: a "put" of the subtree at path "/", then each change
  as it comes ("put", or "patch" for a PATCH at or below the path), and a "keep-alive" every 20 s.
- Functions: GET /CheckServerAlive?SiteKey=K sets UpdateClient/K/ServerAlive to "true",
  /UncheckServerAlive?SiteKey=K sets it to "false", /DeleteRefreshPrinters?SiteKey=K&MacArr=[...]
  deletes those children of RefreshPrinter/K. Each answers {"Code":200,"Message":...}, or
  {"Code":400,...} without a SiteKey.
- Hosts: a SOAP 1.1 GetHosts call POSTed to any path (hosts.asmx) answers the HOSTNAME=IP pairs.
"""
import http.server
import json
import queue
import sys
import threading
from urllib.parse import parse_qs, urlsplit
from xml.sax.saxutils import escape

LOCK = threading.Lock()
TREE = {"root": None}
STREAMS = []  # (path keys, queue of (event, path, data))
HOSTS = []


def keys_of(path):
    return [k for k in path.split("/") if k]


def get(keys):
    node = TREE["root"]
    for k in keys:
        node = node.get(k) if isinstance(node, dict) else None
    return node


def pruned(value):
    """Firebase keeps no nulls and no empty objects."""
    if isinstance(value, dict):
        value = {k: v for k, v in ((k, pruned(v)) for k, v in value.items()) if v is not None}
        return value or None
    return value


def replaced(node, keys, value):
    if not keys:
        return value
    node = dict(node) if isinstance(node, dict) else {}
    node[keys[0]] = replaced(node.get(keys[0]), keys[1:], value)
    return node


def change(keys, value, patch=False):
    """Puts the value at keys (None deletes it), or for a patch each of its children, and tells
    the streams. Call with LOCK held."""
    for k, v in (value.items() if patch else [(None, value)]):
        TREE["root"] = pruned(replaced(TREE["root"], keys + [k] if patch else keys, v))
    value = value if patch else pruned(value)
    for skeys, q in STREAMS:
        if keys[:len(skeys)] == skeys:
            q.put(("patch" if patch else "put", "/" + "/".join(keys[len(skeys):]), value))
        elif skeys[:len(keys)] == keys and (not patch or skeys[len(keys)] in value):
            q.put(("put", "/", get(skeys)))


def function(name, query):
    site = query.get("SiteKey", [""])[0]
    if not site:
        return {"Code": 400, "Message": "SiteKey is missing"}
    if name in ("CheckServerAlive", "UncheckServerAlive"):
        value = "true" if name == "CheckServerAlive" else "false"
        change(["UpdateClient", site, "ServerAlive"], value)
        return {"Code": 200, "Message": "ServerAlive of " + site + " set to " + value}
    try:
        macs = json.loads(query.get("MacArr", ["[]"])[0])
    except ValueError:
        return {"Code": 400, "Message": "MacArr is not a JSON array"}
    for mac in macs:
        change(["RefreshPrinter", site, str(mac)], None)
    return {"Code": 200, "Message": "%d printers deleted" % len(macs)}


class Handler(http.server.BaseHTTPRequestHandler):
    def answer(self, code, body, ctype="application/json"):
        data = body.encode()
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def body(self):
        return self.rfile.read(int(self.headers.get("Content-Length") or 0))

    def database(self, method):
        url = urlsplit(self.path)
        keys = keys_of(url.path[:-len(".json")])
        if method == "GET" and "text/event-stream" in (self.headers.get("Accept") or ""):
            return self.stream(keys)
        try:
            value = json.loads(self.body() or "null") if method in ("PUT", "PATCH") else None
        except ValueError:
            return self.answer(400, json.dumps({"error": "Invalid data; couldn't parse JSON object."}))
        with LOCK:
            if method == "PATCH" and not isinstance(value, dict):
                return self.answer(400, json.dumps({"error": "Invalid data; PATCH takes an object."}))
            if method == "GET":
                value = get(keys)
            else:
                change(keys, value, method == "PATCH")
        self.answer(200, json.dumps(value))

    def stream(self, keys):
        q = queue.Queue()
        with LOCK:
            STREAMS.append((keys, q))
            q.put(("put", "/", get(keys)))
        try:
            self.send_response(200)
            self.send_header("Content-Type", "text/event-stream")
            self.send_header("Cache-Control", "no-cache")
            self.end_headers()
            while True:
                try:
                    event, path, data = q.get(timeout=20)
                    data = json.dumps({"path": path, "data": data})
                except queue.Empty:
                    event, data = "keep-alive", "null"
                self.wfile.write(("event: %s\ndata: %s\n\n" % (event, data)).encode())
                self.wfile.flush()
        except OSError:
            pass
        finally:
            with LOCK:
                STREAMS.remove((keys, q))

    def do_GET(self):
        url = urlsplit(self.path)
        if url.path.endswith(".json"):
            return self.database("GET")
        name = url.path.strip("/")
        if name not in ("CheckServerAlive", "UncheckServerAlive", "DeleteRefreshPrinters"):
            return self.answer(404, json.dumps({"Code": 404, "Message": "No function " + name}))
        with LOCK:
            self.answer(200, json.dumps(function(name, parse_qs(url.query))))

    def do_PUT(self):
        self.database("PUT")

    def do_PATCH(self):
        self.database("PATCH")

    def do_DELETE(self):
        self.database("DELETE")

    def do_POST(self):
        if b"GetHosts" not in self.body():
            return self.answer(500, "Only GetHosts is served", "text/plain")
        hosts = "".join("<Host><HostName>%s</HostName><HostIPaddress>%s</HostIPaddress></Host>"
                        % (escape(name), escape(ip)) for name, ip in HOSTS)
        self.answer(200, '<?xml version="1.0" encoding="utf-8"?>'
                    '<soap:Envelope xmlns:soap="http://schemas.xmlsoap.org/soap/envelope/"><soap:Body>'
                    '<GetHostsResponse xmlns="http://tempuri.org/"><GetHostsResult>%s</GetHostsResult>'
                    '</GetHostsResponse></soap:Body></soap:Envelope>' % hosts, "text/xml; charset=utf-8")

    def log_message(self, *args):
        pass


def main():
    port = int(sys.argv[1])
    HOSTS.extend(tuple(arg.split("=", 1)) for arg in sys.argv[2:])
    server = http.server.ThreadingHTTPServer(("127.0.0.1", port), Handler)
    server.daemon_threads = True
    print("listening on %d" % port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
