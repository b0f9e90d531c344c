#!/usr/bin/env python3
"""Host stand-in for the Evdenia terminal (not the real host system).

A small script server: it listens on 127.0.0.1, accepts one client, sends exactly what a script
says and prints everything it receives, with control bytes made visible. It has no answers of its
own.

Script lines (from a file, or typed on standard input when no file is given):
    send TEXT       send TEXT
    expect TEXT     wait until TEXT has arrived (--timeout seconds at most)
    sleep SECONDS   wait
    close           close the connection
    # ...           comment
TEXT escapes: \\e \\r \\n \\t \\\\ \\xNN (a raw byte), {b64:TEXT} (base64 of the UTF-8 text),
{b64file:PATH} (base64 of a file), {b64file:PATH:START:COUNT} (base64 of COUNT bytes from byte
START, for sending a file in blocks). Other characters are encoded with --encoding.
"""
import argparse
import base64
import re
import socket
import ssl
import sys
import threading
import time

TOKEN = re.compile(r"\\x([0-9A-Fa-f]{2})|\\(.)|\{b64:(.*?)\}|\{b64file:([^}:]*)(?::(\d+):(\d+))?\}|(.)", re.S)
ESCAPES = {"e": b"\x1b", "r": b"\r", "n": b"\n", "t": b"\t", "\\": b"\\"}


def parse_text(text, encoding):
    out = bytearray()
    for hexbyte, escape, b64, b64file, start, count, char in TOKEN.findall(text):
        if hexbyte:
            out += bytes([int(hexbyte, 16)])
        elif escape:
            out += ESCAPES.get(escape, escape.encode(encoding))
        elif b64:
            out += base64.b64encode(b64.encode("utf-8"))
        elif b64file:
            with open(b64file, "rb") as f:
                f.seek(int(start or 0))
                out += base64.b64encode(f.read(int(count) if count else -1))
        else:
            out += char.encode(encoding)
    return bytes(out)


def visible(data):
    names = {0x1B: "\\e", 0x0D: "\\r", 0x0A: "\\n\n", 0x09: "\\t", 0x5C: "\\\\"}
    return "".join(names.get(b, chr(b) if 0x20 <= b < 0x7F else "\\x%02x" % b) for b in data)


class Host:
    def __init__(self, conn, timeout):
        self.conn = conn
        self.timeout = timeout
        self.received = bytearray()
        self.closed = False
        self.cond = threading.Condition()

    def receive(self):
        while True:
            try:
                data = self.conn.recv(65536)
            except OSError:
                data = b""
            if data:
                print("<< " + visible(data), flush=True)
            with self.cond:
                self.received += data
                self.closed = not data
                self.cond.notify_all()
            if not data:
                print("-- client closed the connection", flush=True)
                return

    def expect(self, wanted):
        deadline = time.monotonic() + self.timeout
        with self.cond:
            while wanted not in self.received:
                left = deadline - time.monotonic()
                if self.closed or left <= 0:
                    print("-- expected text did not arrive: " + visible(wanted), flush=True)
                    return False
                self.cond.wait(left)
            del self.received[:self.received.index(wanted) + len(wanted)]
        return True

    def run(self, line, encoding):
        command, _, argument = line.rstrip("\r\n").partition(" ")
        if command == "send":
            data = parse_text(argument, encoding)
            print(">> " + visible(data), flush=True)
            self.conn.sendall(data)
        elif command == "expect":
            return self.expect(parse_text(argument, encoding))
        elif command == "sleep":
            time.sleep(float(argument))
        elif command == "close":
            # shutdown wakes the receiving thread; close alone would not end the connection.
            self.conn.shutdown(socket.SHUT_RDWR)
            self.conn.close()
        elif command and not command.startswith("#"):
            print("-- unknown script line: " + line.strip(), flush=True)
        return True


def main():
    parser = argparse.ArgumentParser(description="Host stand-in for the Evdenia terminal.")
    parser.add_argument("script", nargs="?", help="script file; standard input when left out")
    parser.add_argument("--port", type=int, default=2323)
    parser.add_argument("--tls", nargs=2, metavar=("CERT", "KEY"), help="serve TLS with this certificate")
    parser.add_argument("--encoding", default="cp1250", help="encoding of the script's plain text")
    parser.add_argument("--timeout", type=float, default=30.0, help="seconds an expect waits")
    args = parser.parse_args()

    server = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind(("127.0.0.1", args.port))
    server.listen(1)
    print("-- listening on 127.0.0.1:%d" % args.port, flush=True)
    conn, address = server.accept()
    while args.tls:
        # A client that refuses the certificate at first connects again once it is accepted.
        context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
        context.load_cert_chain(*args.tls)
        try:
            conn = context.wrap_socket(conn, server_side=True)
            break
        except (ssl.SSLError, OSError) as error:
            print("-- TLS handshake failed: %s" % error, flush=True)
            conn, address = server.accept()
    print("-- client %s:%d connected" % address, flush=True)

    host = Host(conn, args.timeout)
    receiver = threading.Thread(target=host.receive, daemon=True)
    receiver.start()
    lines = open(args.script, encoding="utf-8") if args.script else sys.stdin
    ok = all(host.run(line, args.encoding) for line in lines)
    receiver.join()
    sys.exit(0 if ok else 1)


if __name__ == "__main__":
    main()
