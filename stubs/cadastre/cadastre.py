#!/usr/bin/env python3
# Stand-in of the state cadastre service (FrmWebClientRequest, FormWebClientEvents): keeps the requests posted to it
# in memory, each under the next number. A POST of form fields action=send, snils, type, gkn, number and zip (the
# request's zip file as base64, each file in it with its detached signature file.sig) answers the request's number;
# action=state with snils and type answers, as JSON, [number, gkn, cadastral number, state] of that engineer's requests
# of that kind. Usage: cadastre.py [port] (default 5060), listening on 127.0.0.1.
import base64
import http.server
import io
import json
import sys
import urllib.parse
import zipfile

requests = []


class Cadastre(http.server.BaseHTTPRequestHandler):
    def do_POST(self):
        form = {k: v[0] for k, v in urllib.parse.parse_qs(self.rfile.read(int(self.headers["Content-Length"])).decode()).items()}
        if form.get("action") == "send":
            try:
                names = zipfile.ZipFile(io.BytesIO(base64.b64decode(form["zip"]))).namelist()
            except (KeyError, ValueError, zipfile.BadZipFile):
                names = []
            files = [n for n in names if not n.endswith(".sig")]
            if not files or any(n + ".sig" not in names for n in files) or not form.get("snils") or not form.get("number"):
                return self.answer(400, "Запрос без файлов, их подписей, СНИЛС или номера")
            requests.append([str(len(requests) + 1), form["snils"], form.get("type", ""), form.get("gkn") or None, form["number"], "Принят"])
            return self.answer(200, requests[-1][0])
        if form.get("action") == "state":
            return self.answer(200, json.dumps([[r[0], r[3], r[4], r[5]] for r in requests if r[1:3] == [form.get("snils"), form.get("type")]], ensure_ascii=False))
        self.answer(400, "Неизвестное действие")

    def answer(self, code, text):
        body = text.encode()
        self.send_response(code)
        self.send_header("Content-Type", "text/plain; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


http.server.HTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 5060), Cadastre).serve_forever()
