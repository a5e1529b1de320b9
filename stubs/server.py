#!/usr/bin/env python3
"""Stand-in servers for MusicBox on 127.0.0.1, all on one port (default 8741):
- Yandex Music service: API for the client library stand-in (stubs/Yandex.Music.Api), the sign-in
  page that hands out an account's token, and storage serving each track's audio (a placeholder);
  accounts and catalogue come from yandex.json beside this file.
- Report endpoint /assets/php/api.php: keeps each posted report as a JSON file in --reports.
- Update server /files/...: updater.zip holding the stand-in updater (--updater), and the version
  file for an update archive of version --version, which it builds and serves.
"""
import argparse, hashlib, io, json, os, re, urllib.parse, zipfile
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer

args = argparse.ArgumentParser()
args.add_argument("--port", type=int, default=8741)
args.add_argument("--data", default=os.path.join(os.path.dirname(os.path.abspath(__file__)), "yandex.json"))
args.add_argument("--reports", default="reports-received")
args.add_argument("--updater", default="")
args.add_argument("--version", default="0.0.0")
args = args.parse_args()
data = json.load(open(args.data, encoding="utf-8"))
REPORT_FIELDS = {"auth", "name", "contact", "message", "log"}


def zip_bytes(files):
    buffer = io.BytesIO()
    with zipfile.ZipFile(buffer, "w") as archive:
        for name, content in files.items():
            archive.writestr(name, content)
    return buffer.getvalue()


UPDATE = zip_bytes({"version.txt": args.version})


class Handler(BaseHTTPRequestHandler):
    def reply(self, status, body=b"", kind="application/json", headers=()):
        body = json.dumps(body, ensure_ascii=False).encode() if isinstance(body, (dict, list)) else body
        self.send_response(status)
        for header in headers:
            self.send_header(*header)
        self.send_header("Content-Type", kind)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def base(self):
        return "http://%s/" % self.headers["Host"]

    def account(self):
        token = (self.headers.get("Authorization") or "").replace("OAuth ", "")
        return next((a for a in data["accounts"] if a["token"] == token), None)

    def track(self, track_id):
        track = data["tracks"].get(track_id)
        if track is None:
            return {"id": track_id}
        return {"id": track_id, "title": track["title"], "artists": [{"name": n} for n in track["artists"]]}

    def do_GET(self):
        url = urllib.parse.urlsplit(self.path)
        path, query = url.path.strip("/"), dict(urllib.parse.parse_qsl(url.query))
        m = re.fullmatch(r"albums/([^/]+)(/with-tracks)?", path)
        if path == "account/status":
            a = self.account()
            return self.reply(200, {"firstName": a["firstName"], "lastName": a["lastName"]}) if a else self.reply(401, {"error": "unauthorized"})
        if m and m.group(1) in data["albums"]:
            album = data["albums"][m.group(1)]
            result = {"id": m.group(1), "title": album["title"]}
            if m.group(2):
                result["volumes"] = [[self.track(t) for t in volume] for volume in album["volumes"]]
            return self.reply(200, result)
        m = re.fullmatch(r"users/([^/]+)/playlists/([^/]+)", path)
        if m and "%s/%s" % m.groups() in data["playlists"]:
            playlist = data["playlists"]["%s/%s" % m.groups()]
            return self.reply(200, {"title": playlist["title"], "tracks": [self.track(t) for t in playlist["tracks"]]})
        m = re.fullmatch(r"tracks/([^/]+)(/download-info)?", path)
        if m and m.group(1) in data["tracks"]:
            if not m.group(2):
                return self.reply(200, self.track(m.group(1)))
            if self.account():
                return self.reply(200, {"link": self.base() + "storage/%s.mp3" % m.group(1)})
            return self.reply(401, {"error": "unauthorized"})
        m = re.fullmatch(r"storage/([^/]+)\.mp3", path)
        if m and m.group(1) in data["tracks"]:
            return self.reply(200, ("ID3 placeholder audio of track %s\n" % m.group(1)).encode() * 64, "audio/mpeg")
        if path == "authorize":
            account = next((a for a in data["accounts"] if a["login"] == query.get("login")), None)
            if account:
                target = self.base() + "verification_code#access_token=%s&token_type=bearer&expires_in=31536000" % account["token"]
                return self.reply(302, b"", "text/html", [("Location", target)])
            options = "".join('<option value="%s">%s %s</option>' % (a["login"], a["firstName"], a["lastName"]) for a in data["accounts"])
            page = '<form><select name="login">%s</select> <button>Войти</button></form>' % options
            return self.reply(200, page.encode(), "text/html; charset=utf-8")
        if path == "verification_code":
            return self.reply(200, "Скопируйте адрес этой страницы в MusicBox".encode(), "text/html; charset=utf-8")
        if path == "files/updater.zip" and args.updater:
            return self.reply(200, zip_bytes({"FennozoUpdater.exe": open(args.updater, "rb").read()}), "application/zip")
        if path == "files/win/current.json":
            return self.reply(200, {"version": args.version, "file": self.base() + "files/win/update-%s.zip" % args.version,
                                    "md5": hashlib.md5(UPDATE).hexdigest()})
        if path == "files/win/update-%s.zip" % args.version:
            return self.reply(200, UPDATE, "application/zip")
        self.reply(404, {"error": "not found"})

    def do_POST(self):
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode()
        form = dict(urllib.parse.parse_qsl(body, keep_blank_values=True))
        if self.path != "/assets/php/api.php" or set(form) != REPORT_FIELDS:
            return self.reply(400, {"error": "bad request"})
        os.makedirs(args.reports, exist_ok=True)
        count = len(os.listdir(args.reports))
        with open(os.path.join(args.reports, "report-%d.json" % (count + 1)), "w", encoding="utf-8") as f:
            json.dump(form, f, ensure_ascii=False)
        self.reply(200, {"status": "ok"})


ThreadingHTTPServer(("127.0.0.1", args.port), Handler).serve_forever()
