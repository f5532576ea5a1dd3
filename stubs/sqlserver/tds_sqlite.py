#!/usr/bin/env python3
"""STAND-IN for Microsoft SQL Server, for this project's tests and example only.

SQL Server cannot be had on these machines, and System.Data.SqlClient only speaks SQL Server's
wire protocol (TDS). This small endpoint speaks the part of TDS 7.4 that SqlClient sends for this
project's jobs and runs the SQL on SQLite, after rewriting the few T-SQL forms the project uses.
It is not SQL Server: any login is accepted, nothing is encrypted, it listens on 127.0.0.1 only.

    python3 stubs/sqlserver/tds_sqlite.py --port N --db FILE [--init SCRIPT.sql ...]

The SQLite file is created when missing; each --init script runs as one batch before it serves.
One thread and one SQLite connection per client connection.
"""
import argparse
import datetime
import decimal
import re
import socket
import sqlite3
import struct
import threading

# Latin1_General, case-insensitive: the collation sent for the server and for string columns.
COLLATION = bytes([0x09, 0x04, 0xD0, 0x00, 0x34])
DONE, DONEPROC, DONEINPROC = 0xFD, 0xFE, 0xFF
DONE_MORE, DONE_ERROR, DONE_COUNT, DONE_ATTN = 0x01, 0x02, 0x10, 0x20
CURCMD = {'SELECT': 0xC1, 'INSERT': 0xC3, 'DELETE': 0xC4, 'UPDATE': 0xC5}
EPOCH = datetime.datetime(1900, 1, 1)

IDENTITY_COLUMN = re.compile(r'(\[?\w+\]?)(\s+\w+)\s+IDENTITY\s*\(\s*(-?\d+)\s*,\s*(-?\d+)\s*\)(\s+NOT\s+NULL)?', re.I)
CHECKIDENT = re.compile(r"^DBCC\s+CHECKIDENT\s*\(\s*'([^']*)'\s*,\s*RESEED\s*,\s*(-?\d+)\s*\)$", re.I)
# Quoted text and names stay as they are; what is left of a match is a parameter.
LITERAL_OR_PARAMETER = re.compile(r"('(?:[^']|'')*'|\"[^\"]*\"|\[[^\]]*\])|@\w+")

decimal.getcontext().prec = 38
sqlite3.register_adapter(decimal.Decimal, str)


# ---------------------------------------------------------------- values

def datetime_text(value):
    """The one text form of DATETIME values, so that they compare in order."""
    return value.strftime('%Y-%m-%d %H:%M:%S.%f')[:23]


def parse_datetime(value):
    text = str(value).strip().replace('T', ' ')
    for form in ('%Y-%m-%d %H:%M:%S.%f', '%Y-%m-%d %H:%M:%S', '%Y-%m-%d %H:%M', '%Y-%m-%d'):
        try:
            return datetime.datetime.strptime(text, form)
        except ValueError:
            pass
    raise ValueError('not a datetime: %r' % (value,))


def name_of(identifier):
    return identifier.strip('[]"')


def b_varchar(text):
    return bytes([len(text)]) + text.encode('utf-16-le')


def us_varchar(text):
    return struct.pack('<H', len(text)) + text.encode('utf-16-le')


# ---------------------------------------------------------------- columns

class Column:
    """A result column: its TDS TYPE_INFO and how one value is written in a ROW."""

    def __init__(self, name, kind, size=0, precision=18, scale=0):
        self.name, self.kind, self.size, self.precision, self.scale = name, kind, size, precision, scale

    def type_info(self):
        if self.kind == 'int':
            return bytes([0x26, self.size])
        if self.kind == 'bit':
            return b'\x68\x01'
        if self.kind == 'float':
            return b'\x6d\x08'
        if self.kind == 'decimal':
            return bytes([0x6A, 17, self.precision, self.scale])
        if self.kind == 'datetime':
            return b'\x6f\x08'
        return b'\xe7' + struct.pack('<H', 0xFFFF if self.size < 0 else 8000) + COLLATION

    def encode(self, value):
        if self.kind == 'text':
            if value is None:
                return b'\xff' * (8 if self.size < 0 else 2)
            data = str(value).encode('utf-16-le')
            if self.size >= 0:
                return struct.pack('<H', len(data)) + data
            # nvarchar(max): PLP, one chunk and the terminator.
            return struct.pack('<Q', len(data)) + (struct.pack('<I', len(data)) + data if data else b'') + b'\0\0\0\0'
        if value is None:
            return b'\x00'
        if self.kind == 'int':
            return bytes([self.size]) + int(value).to_bytes(self.size, 'little', signed=self.size != 1)
        if self.kind == 'bit':
            return b'\x01' + bytes([1 if int(value) else 0])
        if self.kind == 'float':
            return b'\x08' + struct.pack('<d', float(value))
        if self.kind == 'decimal':
            units = int((decimal.Decimal(str(value)).scaleb(self.scale)).to_integral_value(decimal.ROUND_HALF_UP))
            return bytes([17, 1 if units >= 0 else 0]) + abs(units).to_bytes(16, 'little')
        moment = parse_datetime(value)
        days = (moment.date() - EPOCH.date()).days
        midnight = datetime.datetime.combine(moment.date(), datetime.time())
        ticks = round((moment - midnight).total_seconds() * 300)
        return b'\x08' + struct.pack('<iI', days, ticks)


def declared_column(name, declared):
    """The column SQL Server would send for a declared type, or None for no declared type."""
    word = declared.upper().split('(')[0].strip()
    sizes = {'TINYINT': 1, 'SMALLINT': 2, 'INT': 4, 'INTEGER': 4, 'BIGINT': 8}
    if word in sizes:
        return Column(name, 'int', sizes[word])
    if word == 'BIT':
        return Column(name, 'bit')
    if word in ('FLOAT', 'REAL'):
        return Column(name, 'float')
    if word in ('DECIMAL', 'NUMERIC'):
        digits = [int(d) for d in re.findall(r'\d+', declared)] + [18, 0]
        return Column(name, 'decimal', precision=digits[0], scale=digits[1] if len(digits) > 3 else 0)
    if word in ('DATETIME', 'SMALLDATETIME', 'DATE', 'DATETIME2'):
        return Column(name, 'datetime')
    if word in ('CHAR', 'VARCHAR', 'NCHAR', 'NVARCHAR', 'TEXT', 'NTEXT'):
        return Column(name, 'text')
    return None


def value_column(name, values):
    """The column of an expression without a declared type: the type of its values."""
    present = [v for v in values if v is not None]
    if any(isinstance(v, str) for v in present):
        return Column(name, 'text')
    if any(isinstance(v, float) for v in present):
        return Column(name, 'float')
    if all(-2 ** 31 <= v < 2 ** 31 for v in present):
        return Column(name, 'int', 4)
    return Column(name, 'int', 8)


# ---------------------------------------------------------------- SQL

class Session:
    """One client connection: its SQLite connection and what T-SQL keeps per connection."""

    def __init__(self, path):
        self.db = sqlite3.connect(path, isolation_level=None, timeout=5)
        self.identity = None
        self.transaction = 0
        self.db.create_function('SCOPE_IDENTITY', 0, lambda: self.identity)
        self.db.create_function('__set_identity', 1, self.set_identity)
        self.db.create_function('YEAR', 1, lambda v: None if v is None else parse_datetime(v).year)

    def set_identity(self, value):
        self.identity = value
        return value

    def run(self, sql, parameters, done):
        """Runs each statement of a batch; returns the tokens of its results, an error ending them."""
        tokens = b''
        statements = split_statements(sql)
        for index, statement in enumerate(statements):
            more = DONE_MORE if done != DONE or index < len(statements) - 1 else 0
            try:
                tokens += self.statement(statement, parameters, done, more)
            except (sqlite3.Error, ValueError, TypeError, OverflowError) as error:
                return tokens + error_token(str(error)), DONE_ERROR
        return tokens, 0

    def statement(self, sql, parameters, done, more):
        if re.match(r'SET\s', sql, re.I):
            return done_token(done, more)
        reseed = CHECKIDENT.match(sql)
        if reseed:
            changed = self.db.execute('UPDATE __identity SET current = ? WHERE tbl = ?', (int(reseed.group(2)), name_of(reseed.group(1)))).rowcount
            if changed != 1:
                raise ValueError("Cannot check identity column for table '%s'." % reseed.group(1))
            return done_token(done, more)
        table = re.match(r'CREATE\s+TABLE\s+([^\s(]+)', sql, re.I)
        identities = IDENTITY_COLUMN.findall(sql) if table else []
        if table:  # IDENTITY columns become plain ones numbered by a trigger; (MAX) a length SQLite reads
            sql = re.sub(r'\(\s*MAX\s*\)', '(2147483647)', IDENTITY_COLUMN.sub(r'\1\2', sql), flags=re.I)
        sql = re.sub(r'@@ROWCOUNT', 'changes()', sql, flags=re.I)
        cursor = self.db.execute(sql, parameters)
        for column, _, seed, step, _ in identities:
            self.create_identity(name_of(table.group(1)), name_of(column), int(seed), int(step))
        if cursor.description is None:
            command = sql.split(None, 1)[0].upper()
            if command in CURCMD and cursor.rowcount >= 0:
                return done_token(done, more | DONE_COUNT, CURCMD[command], cursor.rowcount)
            return done_token(done, more)
        rows = cursor.fetchall()
        columns = self.columns(sql, [d[0] for d in cursor.description], rows)
        tokens = b'\x81' + struct.pack('<H', len(columns))
        for column in columns:
            tokens += struct.pack('<IH', 0, 1) + column.type_info() + b_varchar(column.name)
        for row in rows:
            tokens += b'\xd1' + b''.join(c.encode(v) for c, v in zip(columns, row))
        return tokens + done_token(done, more | DONE_COUNT, CURCMD['SELECT'], len(rows))

    def columns(self, sql, names, rows):
        """Declared types of a query's columns, read from a temporary view of it."""
        declared = [''] * len(names)
        if re.match(r'(SELECT|WITH)\s', sql, re.I):
            view = LITERAL_OR_PARAMETER.sub(lambda m: m.group(1) or 'NULL', sql)
            self.db.execute('DROP VIEW IF EXISTS temp.__columns')
            self.db.execute('CREATE TEMP VIEW __columns AS ' + view)
            declared = [row[2] for row in self.db.execute('PRAGMA temp.table_info(__columns)')]
            self.db.execute('DROP VIEW temp.__columns')
        columns = []
        for index, name in enumerate(names):
            column = declared_column(name, declared[index])
            if column is None:
                column = value_column(name, [row[index] for row in rows])
            if column.kind == 'text' and any(isinstance(r[index], str) and len(r[index]) > 4000 for r in rows):
                column.size = -1
            columns.append(column)
        return columns

    def create_identity(self, table, column, seed, step):
        """IDENTITY(seed, step): a counter in __identity and a trigger that numbers new rows."""
        self.db.execute('CREATE TABLE IF NOT EXISTS __identity (tbl TEXT PRIMARY KEY COLLATE NOCASE, current INTEGER, step INTEGER)')
        self.db.execute('INSERT OR REPLACE INTO __identity VALUES (?, ?, ?)', (table, seed - step, step))
        self.db.execute('''CREATE TRIGGER "{0}__identity" AFTER INSERT ON "{0}" WHEN NEW."{1}" IS NULL BEGIN
            UPDATE __identity SET current = current + step WHERE tbl = '{0}';
            UPDATE "{0}" SET "{1}" = (SELECT current FROM __identity WHERE tbl = '{0}') WHERE rowid = NEW.rowid;
            SELECT __set_identity("{1}") FROM "{0}" WHERE rowid = NEW.rowid;
        END'''.format(table, column))


def split_statements(sql):
    statements, start = [], 0
    for index, char in enumerate(sql):
        if char == ';' and sqlite3.complete_statement(sql[start:index + 1]):
            statements.append(sql[start:index])
            start = index + 1
    statements.append(sql[start:])
    # Leading comments are dropped, so that each statement starts with its keyword.
    statements = [re.sub(r'^(\s|--[^\n]*)*', '', s).strip() for s in statements]
    return [s for s in statements if s]


def done_token(kind, status=0, command=0, count=0):
    """DONE, DONEPROC or DONEINPROC: status, current command and row count."""
    return struct.pack('<BHHQ', kind, status, command, count)


def error_token(message):
    body = struct.pack('<iBB', 50000, 1, 16) + us_varchar(message[:4000]) + b_varchar('sqlite') + b_varchar('') + struct.pack('<i', 1)
    return b'\xaa' + struct.pack('<H', len(body)) + body


# ---------------------------------------------------------------- requests

def read_value(data, pos):
    """One typed RPC parameter value at data[pos]: (value, next position)."""
    kind = data[pos]
    pos += 1
    if kind in (0x26, 0x68, 0x6D, 0x6F):  # INTN, BITN, FLTN, DATETIMN
        size = data[pos + 1]
        raw, pos = data[pos + 2:pos + 2 + size], pos + 2 + size
        if size == 0:
            return None, pos
        if kind == 0x26:
            return int.from_bytes(raw, 'little', signed=size != 1), pos
        if kind == 0x68:
            return raw[0], pos
        if kind == 0x6D:
            return struct.unpack('<f' if size == 4 else '<d', raw)[0], pos
        if size == 4:
            days, minutes = struct.unpack('<HH', raw)
            return datetime_text(EPOCH + datetime.timedelta(days=days, minutes=minutes)), pos
        days, ticks = struct.unpack('<iI', raw)
        return datetime_text(EPOCH + datetime.timedelta(days=days, milliseconds=round(ticks * 10 / 3))), pos
    if kind in (0x6A, 0x6C):  # DECIMALN, NUMERICN
        scale, size = data[pos + 2], data[pos + 3]
        raw, pos = data[pos + 4:pos + 4 + size], pos + 4 + size
        if size == 0:
            return None, pos
        value = decimal.Decimal(int.from_bytes(raw[1:], 'little')).scaleb(-scale)
        return (value if raw[0] else -value), pos
    if kind in (0xA7, 0xAF, 0xE7, 0xEF):  # BIGVARCHR, BIGCHAR, NVARCHAR, NCHAR
        encoding = 'utf-16-le' if kind in (0xE7, 0xEF) else 'cp1252'
        maxlen = struct.unpack_from('<H', data, pos)[0]
        pos += 7
        if maxlen != 0xFFFF:
            size = struct.unpack_from('<H', data, pos)[0]
            if size == 0xFFFF:
                return None, pos + 2
            return data[pos + 2:pos + 2 + size].decode(encoding), pos + 2 + size
        if struct.unpack_from('<Q', data, pos)[0] == 0xFFFFFFFFFFFFFFFF:
            return None, pos + 8
        pos, text = pos + 8, b''
        while True:  # varchar(max) and nvarchar(max) come in chunks, the last one empty
            size = struct.unpack_from('<I', data, pos)[0]
            text, pos = text + data[pos + 4:pos + 4 + size], pos + 4 + size
            if size == 0:
                return text.decode(encoding), pos
    raise ValueError('parameter type 0x%02X is not supported by the stand-in' % kind)


def rpc(session, data):
    """sp_executesql: @stmt, @params, then the typed parameters."""
    pos = struct.unpack_from('<I', data)[0]
    length = struct.unpack_from('<H', data, pos)[0]
    if length == 0xFFFF:
        procedure, pos = struct.unpack_from('<H', data, pos + 2)[0], pos + 4
    else:
        procedure, pos = data[pos + 2:pos + 2 + 2 * length].decode('utf-16-le'), pos + 2 + 2 * length
    pos += 2
    if procedure not in (10, 'sp_executesql'):
        raise ValueError('Only sp_executesql is supported by the stand-in.')
    values = []
    while pos < len(data) and data[pos] not in (0x80, 0xFF):
        size = data[pos]
        name = data[pos + 1:pos + 1 + 2 * size].decode('utf-16-le')
        value, pos = read_value(data, pos + 2 + 2 * size)
        values.append((name, value))
    parameters = {name.lstrip('@'): value for name, value in values[2:]}
    if len(parameters) != len(values) - 2:
        raise ValueError('A parameter name has been given more than once.')
    tokens, status = session.run(values[0][1], parameters, DONEINPROC)
    return tokens + b'\x79' + struct.pack('<i', 0) + done_token(DONEPROC, status)


def transaction(session, data):
    """Begin (5), commit (7) and rollback (8), as SqlConnection.BeginTransaction, Commit and Rollback send them."""
    request = struct.unpack_from('<H', data, struct.unpack_from('<I', data)[0])[0]
    if request == 5:
        session.db.execute('BEGIN')
        session.transaction += 1
        change = envchange(8, b'\x08' + struct.pack('<Q', session.transaction), b'\x00')
    elif request in (7, 8):
        session.db.execute('COMMIT' if request == 7 else 'ROLLBACK')
        change = envchange(9 if request == 7 else 10, b'\x00', b'\x08' + struct.pack('<Q', session.transaction))
    else:
        raise ValueError('Transaction request %d is not supported by the stand-in.' % request)
    return change + done_token(DONE)


def envchange(kind, new, old):
    body = bytes([kind]) + new + old
    return b'\xe3' + struct.pack('<H', len(body)) + body


def login(data):
    """LOGIN7: any login is accepted; the answer sets database, collation and packet size."""
    packet_size = struct.unpack_from('<I', data, 8)[0] or 4096
    offset, length = struct.unpack_from('<HH', data, 68)
    database = data[offset:offset + 2 * length].decode('utf-16-le') or 'master'
    ack = b'\x01' + bytes([0x74, 0, 0, 4]) + b_varchar('SQLite stand-in') + bytes([16, 0, 0, 0])
    tokens = envchange(1, b_varchar(database), b_varchar('master'))
    tokens += envchange(7, bytes([5]) + COLLATION, b'\x00')
    tokens += envchange(4, b_varchar(str(packet_size)), b_varchar('4096'))
    tokens += b'\xad' + struct.pack('<H', len(ack)) + ack + done_token(DONE)
    return tokens, packet_size


def prelogin():
    """PRELOGIN answer: version, encryption not supported, no instance, no thread id, no MARS."""
    options = [(0, bytes([16, 0, 0, 0, 0, 0])), (1, b'\x02'), (2, b'\x00'), (3, b''), (4, b'\x00')]
    offset, table, payload = 5 * len(options) + 1, b'', b''
    for token, value in options:
        table += struct.pack('>BHH', token, offset + len(payload), len(value))
        payload += value
    return table + b'\xff' + payload


# ---------------------------------------------------------------- connection

def receive(sock, size):
    data = b''
    while len(data) < size:
        part = sock.recv(size - len(data))
        if not part:
            return None
        data += part
    return data


def read_message(sock):
    """One client message, its packets joined: (type, status of the first packet, data)."""
    data, first = b'', None
    while True:
        header = receive(sock, 8)
        if header is None:
            return None
        kind, status, length = struct.unpack_from('>BBH', header)
        first = status if first is None else first
        body = receive(sock, length - 8)
        if body is None:
            return None
        data += body
        if status & 0x01:
            return kind, first, data


def send(sock, data, packet_size):
    """A tabular result message, cut into packets of the negotiated size."""
    size, number, pos = packet_size - 8, 1, 0
    while True:
        part, pos = data[pos:pos + size], pos + size
        last = pos >= len(data)
        sock.sendall(struct.pack('>BBHHBB', 4, 1 if last else 0, len(part) + 8, 0, number % 256, 0) + part)
        number += 1
        if last:
            return


def serve(sock, path):
    session, packet_size = Session(path), 4096
    try:
        while True:
            message = read_message(sock)
            if message is None:
                return
            kind, status, data = message
            if status & 0x08 and session.db.in_transaction:  # the pool resets the connection
                session.db.execute('ROLLBACK')
            session.identity = None
            try:
                if kind == 0x12:
                    reply = prelogin()
                elif kind == 0x10:
                    reply, packet_size = login(data)
                elif kind == 0x01:
                    tokens, error = session.run(data[struct.unpack_from('<I', data)[0]:].decode('utf-16-le'), {}, DONE)
                    reply = tokens + (done_token(DONE, error) if error or not tokens else b'')
                elif kind == 0x03:
                    reply = rpc(session, data)
                elif kind == 0x0E:
                    reply = transaction(session, data)
                elif kind == 0x06:
                    reply = done_token(DONE, DONE_ATTN)
                else:
                    raise ValueError('Request type 0x%02X is not supported by the stand-in.' % kind)
            except (sqlite3.Error, ValueError, TypeError, struct.error) as error:
                reply = error_token(str(error)) + done_token(DONE, DONE_ERROR)
            send(sock, reply, packet_size)
    except (ConnectionError, OSError):
        return
    finally:
        session.db.close()
        sock.close()


def main():
    parser = argparse.ArgumentParser(description='SQL Server stand-in: TDS on 127.0.0.1, SQL run by SQLite.')
    parser.add_argument('--port', type=int, required=True)
    parser.add_argument('--db', required=True)
    parser.add_argument('--init', nargs='+', action='extend', default=[])
    arguments = parser.parse_args()

    session = Session(arguments.db)
    for script in arguments.init:
        with open(script, encoding='utf-8') as file:
            for statement in split_statements(file.read()):
                session.statement(statement, {}, DONE, 0)
    session.db.close()

    listener = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    listener.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    listener.bind(('127.0.0.1', arguments.port))
    listener.listen(16)
    print('listening on 127.0.0.1:%d' % arguments.port, flush=True)
    while True:
        client, _ = listener.accept()
        threading.Thread(target=serve, args=(client, arguments.db), daemon=True).start()


if __name__ == '__main__':
    main()
