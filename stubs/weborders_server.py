#!/usr/bin/env python3
"""Stand-in for the partner's web-order service.

Usage: weborders_server.py PORT [WEBORDERS.xml]   (listens on 127.0.0.1; data defaults to weborders.xml)
GET /orders           the WebOrders document with the orders not yet reported, and NumberOfOrders
GET /status?order=ID  marks order ID reported (kept in memory); 404 for an unknown id
"""
import os, sys
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

PORT = int(sys.argv[1])
DATA = sys.argv[2] if len(sys.argv) > 2 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "weborders.xml")
orders = ET.parse(DATA).getroot().findall("WebOrder")
reported = set()


def order_id(web_order):
    return web_order.findtext("Order/OrderId")


class Handler(BaseHTTPRequestHandler):
    def reply(self, status, text, content_type="text/plain"):
        data = text.encode()
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def do_GET(self):
        url = urlsplit(self.path)
        if url.path == "/orders":
            root = ET.Element("WebOrders")
            pending = [o for o in orders if order_id(o) not in reported]
            ET.SubElement(root, "NumberOfOrders").text = str(len(pending))
            root.extend(pending)
            self.reply(200, ET.tostring(root, encoding="unicode"), "text/xml")
        elif url.path == "/status":
            wanted = parse_qs(url.query).get("order", [""])[0]
            if wanted not in [order_id(o) for o in orders]:
                self.reply(404, "Unknown order " + wanted)
                return
            reported.add(wanted)
            self.reply(200, "OK")
        else:
            self.reply(404, "Not Found")

    def log_message(self, *args):
        pass


ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
