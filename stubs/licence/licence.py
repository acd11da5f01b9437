#!/usr/bin/env python3
# Stand-in of the maker's licence server (MSF.CreateCHK): refuses every registration check.
# Usage: licence.py [port] (default 5050), listening on 127.0.0.1.
import socketserver
import sys


class Refuse(socketserver.StreamRequestHandler):
    def handle(self):
        self.rfile.readline()
        self.wfile.write("NO\tРегистрация не подтверждена сервером\n".encode())


socketserver.TCPServer.allow_reuse_address = True
socketserver.TCPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 5050), Refuse).serve_forever()
