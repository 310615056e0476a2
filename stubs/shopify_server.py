#!/usr/bin/env python3
"""Stand-in for a Shopify shop's Admin REST API (2024-01), the routes that stubs/ShopifySharp calls.

Usage: shopify_server.py PORT TOKEN [DATA.json]   (listens on 127.0.0.1; data defaults to shop.json)
The shop is read from the data file at start and kept in memory: created customers and orders get
new ids and are listed by later GETs. Lists page with limit and a page_info cursor that carries the
first request's filter, announced in a Link header with rel="next".
"""
import base64, json, os, re, sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlsplit

PORT, TOKEN = int(sys.argv[1]), sys.argv[2]
DATA = sys.argv[3] if len(sys.argv) > 3 else os.path.join(os.path.dirname(os.path.abspath(__file__)), "shop.json")
with open(DATA) as f:
    shop = json.load(f)
for key in ("products", "locations", "inventory_levels", "price_rules", "collections", "metafields", "customers", "orders"):
    shop.setdefault(key, [])
PREFIX = "/admin/api/2024-01/"


def next_id(items):
    return max([item["id"] for item in items] + [1000]) + 1


def listing(path, query):
    """The list at path, filtered as the query asks, with its JSON key; None for an unknown path."""
    m = re.fullmatch(r"(products|variants)/(\d+)/metafields", path)
    if m:
        return "metafields", [{k: v for k, v in f.items() if k not in ("owner_resource", "owner_id")}
                              for f in shop["metafields"] if f["owner_resource"] == m[1] and f["owner_id"] == int(m[2])]
    m = re.fullmatch(r"collections/(\d+)/products", path)
    if m:
        collection = next((c for c in shop["collections"] if c["id"] == int(m[1])), None)
        if collection is None:
            return None
        return "products", [p for p in shop["products"] if p["id"] in collection["product_ids"]]
    if path == "inventory_levels":
        ids = [int(i) for i in query.get("location_ids", "").split(",") if i]
        return path, [level for level in shop["inventory_levels"] if not ids or level["location_id"] in ids]
    if path in ("products", "locations", "price_rules", "customers", "orders"):
        return path, shop[path]
    return None


class Handler(BaseHTTPRequestHandler):
    def reply(self, status, body, headers=()):
        data = json.dumps(body).encode()
        self.send_response(status)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(data)))
        for name, value in headers:
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(data)

    def route(self):
        url = urlsplit(self.path)
        if self.headers.get("X-Shopify-Access-Token") != TOKEN:
            self.reply(401, {"errors": "[API] Invalid API key or access token (unrecognized login or wrong password)"})
            return None
        if not url.path.startswith(PREFIX) or not url.path.endswith(".json"):
            self.reply(404, {"errors": "Not Found"})
            return None
        return url.path[len(PREFIX):-len(".json")], {k: v[0] for k, v in parse_qs(url.query).items()}

    def do_GET(self):
        routed = self.route()
        if routed is None:
            return
        path, query = routed
        offset = 0
        if "page_info" in query:
            try:
                cursor = json.loads(base64.urlsafe_b64decode(query["page_info"]))
            except ValueError:
                self.reply(400, {"errors": {"page_info": ["Invalid value."]}})
                return
            path, offset, query = cursor["path"], cursor["offset"], dict(cursor["query"], limit=query.get("limit", "50"))
        found = listing(path, query)
        if found is None:
            self.reply(404, {"errors": "Not Found"})
            return
        key, items = found
        limit = min(int(query.get("limit", "50")), 250)
        headers = []
        if offset + limit < len(items):
            cursor = {"path": path, "offset": offset + limit, "query": {k: v for k, v in query.items() if k != "limit"}}
            page_info = base64.urlsafe_b64encode(json.dumps(cursor).encode()).decode()
            headers.append(("Link", f'<http://127.0.0.1:{PORT}{PREFIX}{path}.json?limit={limit}&page_info={page_info}>; rel="next"'))
        self.reply(200, {key: items[offset:offset + limit]}, headers)

    def do_POST(self):
        routed = self.route()
        if routed is None:
            return
        path, _ = routed
        if path not in ("customers", "orders"):
            self.reply(404, {"errors": "Not Found"})
            return
        key = path[:-1]
        body = json.loads(self.rfile.read(int(self.headers.get("Content-Length", 0))) or b"{}")
        if not isinstance(body.get(key), dict):
            self.reply(400, {"errors": {key: "Required parameter missing or invalid"}})
            return
        entity = dict(body[key], id=next_id(shop[path]))
        shop[path].append(entity)
        self.reply(201, {key: entity})

    def log_message(self, *args):
        pass


ThreadingHTTPServer(("127.0.0.1", PORT), Handler).serve_forever()
