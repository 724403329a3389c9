"""Stand-in for SQL Server: speaks the TDS protocol that Mono's SqlClient uses and
runs every statement in SQLite, in memory, loaded at start from the given SQL files.
Usage: python3 sqlserver.py PORT FILE.sql...   (listens on 127.0.0.1:PORT)"""
import re
import socketserver
import sqlite3
import struct
import sys
import threading

COLLATION = bytes([0x04, 0x08, 0xD0, 0x00, 0x00])  # Chinese_PRC_CI_AS: VARCHAR comes as GBK
db = sqlite3.connect(":memory:", check_same_thread=False, isolation_level=None)
lock = threading.Lock()
procedures = {}  # CREATE PROCEDURE name @p ... AS EXEC(@p): name -> p


def load(path):
    text = open(path, encoding="utf-8").read()
    for batch in re.split(r"^\s*GO\s*$", text, flags=re.M | re.I):
        proc = re.match(r"\s*CREATE\s+PROC(?:EDURE)?\s+(\w+)\b.*\bAS\s+EXEC\s*\(\s*@(\w+)\s*\)\s*$", batch, re.S | re.I)
        if proc:
            procedures[proc.group(1).lower()] = proc.group(2).lower()
        elif batch.strip():
            db.executescript(batch)


def us(text):  # 1-byte char count + UTF-16LE
    return bytes([len(text)]) + text.encode("utf-16-le")


def done(token, status, count=0):
    return struct.pack("<BHHQ", token, status, 0, count)


def error(message):
    body = struct.pack("<iBBH", 50000, 1, 16, len(message)) + message.encode("utf-16-le")
    body += us("sqlserver") + us("") + struct.pack("<i", 1)
    return b"\xAA" + struct.pack("<H", len(body)) + body, 0x02, 0


def column(values):
    """Type info, and how to write a value, for a column typed from all its values."""
    values = [v for v in values if v is not None]
    if values and all(isinstance(v, int) for v in values):
        return b"\x26\x08", b"\x00", lambda v: b"\x08" + struct.pack("<q", v)
    if values and all(isinstance(v, (int, float)) for v in values):
        return b"\x6D\x08", b"\x00", lambda v: b"\x08" + struct.pack("<d", v)
    text = lambda v: str(v).encode("utf-16-le")
    return b"\xE7\x40\x1F" + COLLATION, b"\xFF\xFF", lambda v: struct.pack("<H", len(text(v))) + text(v)


def run(sql, params=None):
    """One statement: its rows as COLMETADATA and ROW tokens, the DONE status and the count."""
    with lock:
        try:
            cur = db.execute(sql, params or {})
            rows = cur.fetchall()
        except sqlite3.Error as e:
            return error(str(e))
    if cur.description is None:
        return b"", 0x10, max(cur.rowcount, 0)
    out = b"\x81" + struct.pack("<H", len(cur.description))
    columns = []
    for i, name in enumerate(d[0] for d in cur.description):
        info, null, write = column([row[i] for row in rows])
        out += struct.pack("<IH", 0, 1) + info + us(name)
        columns.append((null, write))
    for row in rows:
        out += b"\xD1" + b"".join(null if v is None else write(v) for v, (null, write) in zip(row, columns))
    return out, 0x10, len(rows)


def rpc(data):
    """An RPC request: sp_executesql with named parameters, or a procedure by name."""
    pos = struct.unpack_from("<I", data)[0]
    n = struct.unpack_from("<H", data, pos)[0]
    if n == 0xFFFF:
        name, pos = "sp_executesql" if data[pos + 2] == 10 else "", pos + 4
    else:
        name, pos = data[pos + 2:pos + 2 + 2 * n].decode("utf-16-le").lower(), pos + 2 + 2 * n
    pos += 2
    params = []
    while pos < len(data):
        n = data[pos]
        pname = data[pos + 1:pos + 1 + 2 * n].decode("utf-16-le").lstrip("@")
        kind = data[pos + 2 + 2 * n]
        pos += 3 + 2 * n
        if kind in (0xE7, 0xA7, 0xEF, 0xAF):
            size = struct.unpack_from("<H", data, pos + 7)[0]
            raw, pos = data[pos + 9:pos + 9 + size], pos + 9 + (0 if size == 0xFFFF else size)
            value = None if size == 0xFFFF else raw.decode("utf-16-le" if kind in (0xE7, 0xEF) else "gbk")
        elif kind in (0x26, 0x6D):
            size = data[pos + 1]
            raw, pos = data[pos + 2:pos + 2 + size], pos + 2 + size
            value = None if size == 0 else struct.unpack("<d" if kind == 0x6D else {1: "<b", 2: "<h", 4: "<i", 8: "<q"}[size], raw)[0]
        else:
            return answer(error("parameter type 0x%02X is not supported" % kind), True)
        params.append((pname, value))
    if name == "sp_executesql":
        return answer(run(params[0][1], dict(params[2:])), True)
    if name in procedures:
        return answer(run({k.lower(): v for k, v in params}[procedures[name]]), True)
    return answer(error("Could not find stored procedure '%s'." % name), True)


def answer(result, procedure=False):
    tokens, status, count = result
    if not procedure:
        return tokens + done(0xFD, status, count)
    return tokens + done(0xFF, status | 0x01, count) + b"\x79\x00\x00\x00\x00" + done(0xFE, status)


def prelogin():
    data = [b"\x0E\x00\x00\x00\x00\x00", b"\x02", b"\x00", b"", b"\x00"]  # version, no encryption, instopt, threadid, mars
    out, offset = b"", 5 * len(data) + 1
    for token, value in enumerate(data):
        out += struct.pack(">BHH", token, offset, len(value))
        offset += len(value)
    return out + b"\xFF" + b"".join(data)


def login():
    database = bytes([1]) + us("YX") + us("")
    collation = bytes([7, 5]) + COLLATION + b"\x00"
    ack = b"\x01\x74\x00\x00\x04" + us("Microsoft SQL Server") + b"\x0E\x00\x00\x00"
    return b"".join(token + struct.pack("<H", len(body)) + body for token, body in
                    ((b"\xE3", database), (b"\xE3", collation), (b"\xAD", ack))) + done(0xFD, 0)


class Connection(socketserver.BaseRequestHandler):
    def handle(self):
        while True:
            kind, data = self.receive()
            if kind is None:
                return
            if kind == 0x12:
                out = prelogin()
            elif kind == 0x10:
                out = login()
            elif kind == 0x01:
                out = answer(run(data[struct.unpack_from("<I", data)[0]:].decode("utf-16-le")))
            elif kind == 0x03:
                out = rpc(data)
            else:
                out = done(0xFD, 0x20)
            for i in range(0, len(out), 4088):
                part = out[i:i + 4088]
                last = 1 if i + 4088 >= len(out) else 0
                self.request.sendall(struct.pack(">BBHHBB", 0x04, last, len(part) + 8, 0, 1, 0) + part)

    def receive(self):
        kind, data = None, b""
        while True:
            header = self.read(8)
            if header is None:
                return None, None
            kind, status, length = struct.unpack(">BBH", header[:4])
            data += self.read(length - 8) or b""
            if status & 0x01:
                return kind, data

    def read(self, n):
        data = b""
        while len(data) < n:
            part = self.request.recv(n - len(data))
            if not part:
                return None
            data += part
        return data


if __name__ == "__main__":
    for path in sys.argv[2:]:
        load(path)
    socketserver.ThreadingTCPServer.allow_reuse_address = True
    server = socketserver.ThreadingTCPServer(("127.0.0.1", int(sys.argv[1])), Connection)
    server.daemon_threads = True
    server.serve_forever()
