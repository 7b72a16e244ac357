#!/usr/bin/env python3
# Stand-in for the book-information web sites Admin/InfoFromWeb.aspx reads (settings wlsearch, bplisn,
# wlweb, welanimage in web.config; start.sh points them here). It answers the same requests in the page
# shape the page's scraper looks for, from the books in stubs/bookinfo_books.txt:
#   /search.aspx?q=ISBN          the search list (search site)      /booksearch.aspx?isbn=ISBN  the library search
#   /bookdetail.aspx?id=ISBN     the library's catalogue record     /SHOPID                     the shop's book page
#   /?SHOPID                     the cover picture (a PNG drawn here)
# Usage: python3 bookinfo_sites.py PORT
import os, struct, sys, zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs

FIELDS = "isbn shop title author press date price pages bookclass subject size packaging edition words summary".split()
BOOKS = []
with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), "bookinfo_books.txt"), encoding="utf-8") as f:
    for line in f:
        if line.strip() and not line.startswith("#"):
            BOOKS.append(dict(zip(FIELDS, line.rstrip("\n").split("\t"))))

def find(key, value):
    return [b for b in BOOKS if b[key] == value.replace("-", "").strip()]

def cover(b):
    # a 240x320 PNG in a colour of its own, with a dark band for the title
    w, h = 240, 320
    c = zlib.crc32(b["isbn"].encode())
    rgb = bytes([64 + c % 160, 64 + (c >> 8) % 160, 64 + (c >> 16) % 160])
    rows = b"".join(b"\0" + ((b"\x20\x20\x20" if 40 <= y < 90 else rgb) * w) for y in range(h))
    chunk = lambda t, d: struct.pack(">I", len(d)) + t + d + struct.pack(">I", zlib.crc32(t + d))
    return b"\x89PNG\r\n\x1a\n" + chunk(b"IHDR", struct.pack(">IIBBBBB", w, h, 8, 2, 0, 0, 0)) + chunk(b"IDAT", zlib.compress(rows)) + chunk(b"IEND", b"")

class Sites(BaseHTTPRequestHandler):
    def do_GET(self):
        u = urlsplit(self.path)
        q = parse_qs(u.query)
        me = "http://" + self.headers.get("Host", "")
        if u.path == "/search.aspx":
            items = "".join('<li><a href="%s/%s" target="_blank"><img src="%s/?%s"/>%s</a> %s %s</li>\r\n'
                            % (me, b["shop"], me, b["shop"], b["title"], b["author"], b["press"]) for b in find("isbn", q.get("q", [""])[0]))
            return self.send("<html><body><div>搜索结果</div>\r\n<!-- 图书分类显示模块 --><ul>\r\n" + items + "</ul>\r\n</body></html>")
        if u.path == "/booksearch.aspx":
            items = "".join('<a href="bookdetail.aspx?id=%s" style="display:inline-block;">%s</a><br/>\r\n' % (b["isbn"], b["title"])
                            for b in find("isbn", q.get("isbn", [""])[0]))
            return self.send("<html><body>\r\n" + (items or "没有找到相关图书") + "</body></html>")
        if u.path == "/bookdetail.aspx":
            for b in find("isbn", q.get("id", [""])[0]):
                rows = "".join("<tr><td>%s</td><td>%s</td></tr>\r\n" % (k, b[f]) for k, f in
                               [("题名", "title"), ("责任者", "author"), ("ISBN", "isbn"), ("出版社", "press"), ("出版日期", "date"),
                                ("价格", "price"), ("页数", "pages"), ("分类号", "bookclass"), ("主题词", "subject"), ("开本", "size")])
                return self.send('<html><body><table style="font-size: 13px; border-left: #000000 1px solid; width: 100%; border-bottom: #000000 1px solid;\r\n'
                                 '                    height: 274px">\r\n' + rows + "</table></body></html>")
        elif u.path == "/" and u.query:
            for b in find("shop", u.query):
                return self.send(cover(b), "image/png")
        elif u.path.strip("/").isdigit():
            for b in find("shop", u.path.strip("/")):
                return self.send('<html><body>\r\n<div class="pro layout blankbtm">\r\n                <h1>%s</h1>\r\n'
                                 "        作者：%s<br />\r\n      出版社：%s<br />\r\n    出版日期：%s<br />\r\n"
                                 "        版次：<span>%s</span>\r\n        字数：<span>%s</span>\r\n        开本：<span>%s</span>\r\n"
                                 "        包装：<span>%s</span>\r\n        页数：<span>%s</span>\r\n<p>定价：<span><del>%s</del></span></p>\r\n"
                                 "                    <h4>内容简介</h4>%s                </div>\r\n                <!-- 商品详细 -->\r\n</body></html>"
                                 % tuple(b[f] for f in "title author press date edition words size packaging pages price summary".split()))
        self.send("<html><body>没有这一页</body></html>", code=404)

    def send(self, body, ctype="text/html; charset=utf-8", code=200):
        data = body.encode("utf-8") if isinstance(body, str) else body
        self.send_response(code)
        self.send_header("Content-Type", ctype)
        self.send_header("Content-Length", str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def log_message(self, *args):
        pass

ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1])), Sites).serve_forever()
