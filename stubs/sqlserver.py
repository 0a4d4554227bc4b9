#!/usr/bin/env python3
"""Stand-in for the program's SQL Server, for machines where SQL Server cannot run.

It speaks the part of TDS 4.2 that FreeTDS's ODBC driver uses with TDS_Version=4.2 (plain SQL
batches, with the ODBC '?' values already written into the text) and hands each statement to
SQLite, turning only the T-SQL forms the program sends into SQLite's: top N, getdate(),
CONVERT(varchar(n), x, 120), cast(x as numeric(p,s)) and cast(x as varchar), 'dd/MMM/yyyy' dates,
dbo.fnformatdate, exec [procedure], INFORMATION_SCHEMA.TABLES and sys.procedures. The tables come from src/Database.sql; prUpdateFileImportApproval, the server's own
business, is a plain stand-in.

    python3 stubs/sqlserver.py PORT DATABASE_FILE [--schema src/Database.sql] [--verbose]
"""
import datetime
import decimal
import os
import re
import socket
import sqlite3
import struct
import sys
import threading

PROCEDURES = ['prUpdateFileImportApproval']


# ---- T-SQL to SQLite ----------------------------------------------------------------------------

def _split_args(text, start):
    """Reads the comma-separated arguments of a call whose '(' is at text[start]; returns them and
    the index after the closing ')'."""
    depth, quoted, args, current = 0, False, [], ''
    i = start + 1
    while i < len(text):
        c = text[i]
        if quoted:
            current += c
            if c == "'":
                quoted = False
        elif c == "'":
            quoted = True
            current += c
        elif c == '(':
            depth += 1
            current += c
        elif c == ')':
            if depth == 0:
                args.append(current.strip())
                return args, i + 1
            depth -= 1
            current += c
        elif c == ',' and depth == 0:
            args.append(current.strip())
            current = ''
        else:
            current += c
        i += 1
    raise ValueError('unbalanced parentheses')


def _rewrite_calls(sql, name, rewrite):
    pattern = re.compile(r'\b' + name + r'\s*\(', re.I)
    while True:
        match = pattern.search(sql)
        if not match:
            return sql
        args, end = _split_args(sql, match.end() - 1)
        sql = sql[:match.start()] + rewrite(args) + sql[end:]


def _convert(args):
    size = re.match(r'varchar\s*\(\s*(\d+)\s*\)', args[0], re.I)
    if size and len(args) == 3 and args[2] == '120':
        return 'substr(%s, 1, %s)' % (args[1], size.group(1))
    raise ValueError('CONVERT form not supported: %r' % args)


def _casts(sql):
    """cast(x as numeric(p,s)) rounds as SQL Server does; cast(x as varchar) writes numbers as it does."""
    while True:
        starts = [m.start() for m in re.finditer(r'\bcast\s*\(', sql, re.I)]
        if not starts:
            return sql.replace('CAST_KEPT(', 'CAST(')
        start = starts[-1]
        inner, end = _split_args(sql, sql.index('(', start))
        inner = ','.join(inner)
        split = list(re.finditer(r'\s+as\s+', inner, re.I))[-1]
        value, target = inner[:split.start()], inner[split.end():].strip()
        numeric = re.match(r'(numeric|decimal)\s*\(\s*\d+\s*,\s*(\d+)\s*\)', target, re.I)
        if numeric:
            text = 'tsql_numeric(%s, %s)' % (value, numeric.group(2))
        elif re.match(r'n?varchar\b', target, re.I):
            text = 'tsql_varchar(%s)' % value
        else:
            text = 'CAST_KEPT(%s AS %s)' % (value, target)
        sql = sql[:start] + text + sql[end:]


def _date_literal(match):
    date = datetime.datetime.strptime(match.group(1) + ' ' + match.group(2).title() + ' ' + match.group(3), '%d %b %Y')
    return "'%s'" % date.strftime('%Y-%m-%d %H:%M:%S')


def translate(sql):
    sql = re.sub(r'\bdbo\.', '', sql, flags=re.I)
    # A 'dd/MMM/yyyy' text compared with a datetime column is a date, as SQL Server reads it.
    sql = re.sub(r"'(\d{1,2})[-/ .]([A-Za-z]{3})[-/ .](\d{4})'", _date_literal, sql)
    sql = _casts(sql)
    sql = re.sub(r'\bgetdate\s*\(\s*\)', "datetime('now','localtime')", sql, flags=re.I)
    sql = _rewrite_calls(sql, 'CONVERT', _convert)
    top = re.search(r'\bselect\s+top\s+(\d+)\s', sql, re.I)
    if top:
        sql = sql[:top.start()] + 'select ' + sql[top.end():] + ' LIMIT ' + top.group(1)
    if re.search(r'\bunion\b', sql, re.I):
        # SQL Server lets a union be ordered by a qualified column; SQLite wants its position.
        columns = _split_args('(' + re.search(r'select\s+(.*?)\s+from\s', sql, re.I | re.S).group(1) + ')', 0)[0]
        names = [re.split(r'[\s.]', c.strip())[-1].lower() for c in columns]

        def position(match):
            name = match.group(2).lower()
            return match.group(1) + (str(names.index(name) + 1) if name in names else match.group(0))
        sql = re.sub(r'(\border\s+by\s+)\w+\.(\w+)', position, sql, flags=re.I)
    return sql


# ---- the database -------------------------------------------------------------------------------

def fnformatdate(value, pattern):
    """dbo.fnformatdate(date, format): the date written in the pattern, read without regard to case
    as the server's collation does ('mm' is the month)."""
    if value is None or pattern is None:
        return None
    date = parse_date(value)
    if date is None:
        return None
    tokens = [('yyyy', '%Y'), ('yy', '%y'), ('mmmm', '%B'), ('mmm', '%b'), ('mm', '%m'), ('dd', '%d'),
              ('hh', '%H'), ('ss', '%S'), ('tt', '%p')]
    out, i, lower = '', 0, pattern.lower()
    while i < len(pattern):
        for token, code in tokens:
            if lower.startswith(token, i):
                out += date.strftime(code)
                i += len(token)
                break
        else:
            if lower[i] == 'm':
                out += str(date.month)
            elif lower[i] == 'd':
                out += str(date.day)
            else:
                out += pattern[i]
            i += 1
    return out


def tsql_numeric(value, scale):
    if value is None:
        return None
    return str(decimal.Decimal(repr(value)).quantize(decimal.Decimal(1).scaleb(-scale), rounding=decimal.ROUND_HALF_UP))


def tsql_varchar(value):
    if isinstance(value, float) and value.is_integer():
        return str(int(value))
    return None if value is None else str(value)


def parse_date(value):
    text = str(value).strip()
    for form in ('%Y-%m-%d %H:%M:%S', '%Y-%m-%d %H:%M:%S.%f', '%Y-%m-%d', '%d/%b/%Y', '%d-%b-%Y', '%d/%m/%Y',
                 '%d-%m-%Y'):
        try:
            return datetime.datetime.strptime(text, form)
        except ValueError:
            pass
    return None


class Database:
    def __init__(self, path, schema):
        self.lock = threading.Lock()
        fresh = not os.path.exists(path)
        self.db = sqlite3.connect(path, isolation_level=None, check_same_thread=False)
        self.db.create_function('fnformatdate', 2, fnformatdate)
        self.db.create_function('tsql_numeric', 2, tsql_numeric)
        self.db.create_function('tsql_varchar', 1, tsql_varchar)
        if fresh and schema:
            with open(schema) as f:
                self.db.executescript(f.read())
        self.db.execute("ATTACH ':memory:' AS sys")
        self.db.execute('CREATE TABLE sys.procedures (name TEXT)')
        self.db.executemany('INSERT INTO sys.procedures VALUES (?)', [(p,) for p in PROCEDURES])
        self.db.execute("ATTACH ':memory:' AS INFORMATION_SCHEMA")
        self.db.execute('CREATE TABLE INFORMATION_SCHEMA.TABLES (TABLE_NAME TEXT, TABLE_TYPE TEXT)')

    def execute(self, sql):
        """Runs one statement; returns (column names, rows) for a query, else (None, row count)."""
        with self.lock:
            text = sql.strip().rstrip(';').strip()
            if re.match(r'(set|use)\b', text, re.I):
                return None, 0
            if re.match(r'if\s+@@trancount\s*>\s*0\s+commit\b', text, re.I):
                if self.db.in_transaction:
                    self.db.execute('COMMIT')
                return None, 0
            if re.match(r'if\s+@@trancount\s*>\s*0\s+rollback\b', text, re.I):
                if self.db.in_transaction:
                    self.db.execute('ROLLBACK')
                return None, 0
            if re.match(r'select\s+@@spid\s*$', text, re.I):
                return ['spid'], [(51,)]
            if re.match(r'begin\s+tran', text, re.I):
                self.db.execute('BEGIN')
                return None, 0
            call = re.match(r'exec(?:ute)?\s+\[?(\w+)\]?\s*(.*)$', text, re.I | re.S)
            if call:
                return self.procedure(call.group(1), call.group(2))
            if re.search(r'information_schema\.tables', text, re.I):
                self.db.execute('DELETE FROM INFORMATION_SCHEMA.TABLES')
                self.db.execute("INSERT INTO INFORMATION_SCHEMA.TABLES SELECT name, 'BASE TABLE' FROM main.sqlite_master "
                                "WHERE type = 'table'")
            cursor = self.db.execute(translate(text))
            if cursor.description is not None:
                return [d[0] for d in cursor.description], cursor.fetchall()
            return None, cursor.rowcount

    def procedure(self, name, arguments):
        if name.lower() != 'prupdatefileimportapproval':
            raise sqlite3.OperationalError("Could not find stored procedure '%s'." % name)
        # Plain stand-in: the approval itself is the server's own business.
        return None, 0


# ---- TDS 4.2 ------------------------------------------------------------------------------------

def token_done(count=None, error=False):
    status = (0x10 if count is not None else 0) | (0x02 if error else 0)
    return struct.pack('<BHHI', 0xFD, status, 0, count if count is not None and count >= 0 else 0)


def token_error(message, number=50000):
    msg = message.encode('latin-1', 'replace')[:400]
    server = b'STANDIN'
    body = struct.pack('<iBBH', number, 1, 16, len(msg)) + msg + bytes([len(server)]) + server + b'\x00' + \
        struct.pack('<H', 1)
    return struct.pack('<BH', 0xAA, len(body)) + body


def token_envchange(kind, new, old):
    body = bytes([kind, len(new)]) + new + bytes([len(old)]) + old
    return struct.pack('<BH', 0xE3, len(body)) + body


def column_kind(values):
    present = [v for v in values if v is not None]
    if present and all(isinstance(v, int) and -2 ** 31 <= v < 2 ** 31 for v in present):
        return 'int'
    if present and all(isinstance(v, (int, float)) for v in present):
        return 'float'
    return 'text'


def encode_result(names, rows):
    kinds = [column_kind([row[i] for row in rows]) for i in range(len(names))]
    encoded = [n.encode('latin-1', 'replace')[:255] for n in names]
    name_bytes = b''.join(bytes([len(n)]) + n for n in encoded)
    out = struct.pack('<BH', 0xA0, len(name_bytes)) + name_bytes
    fmt = b''
    for kind in kinds:
        fmt += struct.pack('<HH', 0, 0x01)
        if kind == 'int':
            fmt += bytes([0x26, 4])
        elif kind == 'float':
            fmt += bytes([0x6D, 8])
        else:
            fmt += bytes([0x23]) + struct.pack('<iH', 0x7FFFFFFF, 0)
    out += struct.pack('<BH', 0xA1, len(fmt)) + fmt
    for row in rows:
        out += b'\xD1'
        for value, kind in zip(row, kinds):
            if value is None:
                out += b'\x00'
            elif kind == 'int':
                out += struct.pack('<Bi', 4, value)
            elif kind == 'float':
                out += struct.pack('<Bd', 8, float(value))
            else:
                data = tsql_varchar(value).encode('latin-1', 'replace')
                out += bytes([16]) + b'\x00' * 24 + struct.pack('<i', len(data)) + data
    return out + token_done(len(rows))


class Client(threading.Thread):
    def __init__(self, sock, database, verbose):
        super().__init__(daemon=True)
        self.sock, self.database, self.verbose = sock, database, verbose

    def receive(self):
        """Reads one message (packets up to the end-of-message bit); returns (type, payload)."""
        payload, kind = b'', None
        while True:
            header = self.read(8)
            if header is None:
                return None, None
            kind, status, length = header[0], header[1], struct.unpack('>H', header[2:4])[0]
            body = self.read(length - 8)
            if body is None:
                return None, None
            payload += body
            if status & 0x01:
                return kind, payload

    def read(self, n):
        data = b''
        while len(data) < n:
            chunk = self.sock.recv(n - len(data))
            if not chunk:
                return None
            data += chunk
        return data

    def send(self, data):
        size = 512 - 8
        pieces = [data[i:i + size] for i in range(0, len(data), size)] or [b'']
        for number, piece in enumerate(pieces, 1):
            last = number == len(pieces)
            self.sock.sendall(struct.pack('>BBHHBB', 0x04, 0x01 if last else 0x00, len(piece) + 8, 0, number % 256, 0)
                              + piece)

    def run(self):
        try:
            while True:
                kind, payload = self.receive()
                if kind is None:
                    break
                if kind == 0x02:
                    self.login()
                elif kind == 0x01:
                    self.batch(payload.decode('latin-1'))
                elif kind == 0x06:
                    self.send(struct.pack('<BHHI', 0xFD, 0x20, 0, 0))
                else:
                    self.send(token_error('Unsupported request %d' % kind) + token_done(error=True))
        except (ConnectionError, OSError):
            pass
        finally:
            self.sock.close()

    def login(self):
        name = b'Microsoft SQL Server'
        body = bytes([1, 4, 2, 0, 0, len(name)]) + name + bytes([7, 0, 0, 0])
        self.send(struct.pack('<BH', 0xAD, len(body)) + body + token_envchange(1, b'master', b'master') +
                  token_done(51))

    def batch(self, sql):
        if self.verbose:
            sys.stderr.write('SQL: %s\n' % sql)
        try:
            names, result = self.database.execute(sql)
            reply = encode_result(names, result) if names is not None else token_done(result)
        except (sqlite3.Error, ValueError) as e:
            if self.verbose:
                sys.stderr.write('ERROR: %s\n' % e)
            reply = token_error(str(e)) + token_done(error=True)
        self.send(reply)


def main():
    args = [a for a in sys.argv[1:] if not a.startswith('--')]
    verbose = '--verbose' in sys.argv
    schema = None
    if '--schema' in sys.argv:
        schema = sys.argv[sys.argv.index('--schema') + 1]
        args.remove(schema)
    else:
        schema = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', 'src', 'Database.sql')
    port, path = int(args[0]), args[1]
    database = Database(path, schema)
    server = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind(('127.0.0.1', port))
    server.listen(16)
    print('listening on 127.0.0.1:%d' % port, flush=True)
    while True:
        sock, _ = server.accept()
        Client(sock, database, verbose).start()


if __name__ == '__main__':
    main()
