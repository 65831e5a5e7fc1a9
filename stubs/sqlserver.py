# Stand-in for SQL Server: speaks the TDS that SqlClient uses to log in and run a batch, on
# 127.0.0.1:PORT, and runs each batch on SQLite in DBFILE. Usage: python3 sqlserver.py PORT DBFILE
import socketserver, sqlite3, struct, sys

def b_varchar(text):
    data = text.encode('utf-16le')
    return bytes([len(data) // 2]) + data

def done(status, count=0):
    return struct.pack('<BHHQ', 0xFD, status, 0xC1, count)

def answer(db, kind, payload):
    if kind == 0x12:  # PRELOGIN: VERSION, then ENCRYPTION not supported
        return bytes([0, 0, 11, 0, 6, 1, 0, 17, 0, 1, 0xFF, 10, 0, 0, 0, 0, 0, 2])
    if kind == 0x10:  # LOGIN7
        ack = b'\x01\x74\x00\x00\x04' + b_varchar('sqlserver.py') + b'\x01\x00\x00\x00'
        return struct.pack('<BH', 0xAD, len(ack)) + ack + done(0)
    query = payload[struct.unpack('<I', payload[:4])[0]:].decode('utf-16le')
    try:
        cursor = db.execute(query)
        if cursor.description is None:
            return done(0x10, max(cursor.rowcount, 0))
        out = struct.pack('<BH', 0x81, len(cursor.description))
        for column in cursor.description:
            out += struct.pack('<IHBH', 0, 1, 0xE7, 8000) + b'\x09\x04\xd0\x00\x34' + b_varchar(column[0])
        count = 0
        for row in cursor:
            out += b'\xd1'
            for value in row:
                if value is None:
                    out += b'\xff\xff'
                else:
                    data = str(value).encode('utf-16le')
                    out += struct.pack('<H', len(data)) + data
            count += 1
        return out + done(0x10, count)
    except sqlite3.Error as error:
        message = str(error).encode('utf-16le')
        body = struct.pack('<IBBH', 50000, 1, 16, len(message) // 2) + message
        body += b_varchar('sqlserver.py') + b_varchar('') + struct.pack('<I', 1)
        return struct.pack('<BH', 0xAA, len(body)) + body + done(0x02)

class Connection(socketserver.BaseRequestHandler):
    def read(self, size):
        data = b''
        while len(data) < size:
            part = self.request.recv(size - len(data))
            if not part:
                raise EOFError
            data += part
        return data

    def handle(self):
        db = sqlite3.connect(sys.argv[2], isolation_level=None)
        try:
            while True:
                payload, status = b'', 0
                while not status & 0x01:
                    kind, status, length = struct.unpack('>BBH4x', self.read(8))
                    payload += self.read(length - 8)
                reply = answer(db, kind, payload)
                for start in range(0, len(reply), 4000):
                    part = reply[start:start + 4000]
                    last = 1 if start + 4000 >= len(reply) else 0
                    self.request.sendall(struct.pack('>BBHHBB', 4, last, len(part) + 8, 0, 1, 0) + part)
        except EOFError:
            db.close()

socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer(('127.0.0.1', int(sys.argv[1])), Connection).serve_forever()
