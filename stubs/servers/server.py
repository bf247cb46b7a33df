# Stand-in for the HTTPS services the scripts call (sign-in, the PSD service, analytics, update checks), served
# on this machine: install.sh maps their host names to 127.0.0.1 and makes the certificate's authority trusted.
# The sign-in stand-in accepts any 6-digit code sent to a number it has texted; for the QR sign-in it serves a
# blank code image and reports the scan, then the phone's confirmation, a moment later each. The PSD service is
# in psd.py. Analytics events are kept, one JSON line a request ({"common": ..., "logs": ...}), in bi.log beside
# this file. While a file qr-expire is beside this file, every QR code expires instead of being scanned.
# A route answers a dict (sent as JSON), a (content type, bytes) pair, or None (404).
import base64, json, os, random, ssl, struct, sys, threading, time, zlib
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, urlsplit

import psd

texted = set()
qr_codes = {}  # token -> the signature the next poll must carry
here = os.path.dirname(os.path.abspath(__file__))
lock = threading.Lock()


def form(body):
    return dict(parse_qsl(body.decode('ascii', 'replace'), keep_blank_values=True))


def sms_send(h, body):
    mobile = form(body).get('mobile', '')
    if not (mobile.isdigit() and len(mobile) == 11):
        return {'result': 1, 'error_msg': '手机号格式错误'}
    with lock:
        texted.add(mobile)
    return {'result': 0}


def mobile_code(h, body):
    f = form(body)
    mobile, code = f.get('mobile', ''), f.get('code', '')
    with lock:
        ok = mobile in texted
    if not ok or not (code.isdigit() and len(code) == 6):
        return {'result': 1, 'error_msg': '验证码错误'}
    return {'result': 0, 'mobile': mobile, 'userid': str(int(mobile) % 100000000), 'username': 'user' + mobile[-4:],
            'acPasstoken': '%032x' % random.getrandbits(128), 'avatar': ''}


def blank_png(w, h):
    def chunk(kind, data):
        return struct.pack('>I', len(data)) + kind + data + struct.pack('>I', zlib.crc32(kind + data))
    rows = b''.join(b'\0' + b'\xff' * (w * 3) for _ in range(h))
    return (b'\x89PNG\r\n\x1a\n' + chunk(b'IHDR', struct.pack('>IIBBBBB', w, h, 8, 2, 0, 0, 0))
            + chunk(b'IDAT', zlib.compress(rows)) + chunk(b'IEND', b''))


def qr_start(h, body):
    token, sig = '%016x' % random.getrandbits(64), '%016x' % random.getrandbits(64)
    with lock:
        qr_codes[token] = sig
    return {'result': 0, 'imageData': 'data:image/png;base64,' + base64.b64encode(blank_png(120, 120)).decode(),
            'qrLoginToken': token, 'qrLoginSignature': sig}


def qr_poll(body, reply):
    """One long poll: a moment passes (the phone acts), then the code moves on with a new signature."""
    f = form(body)
    time.sleep(1)
    with lock:
        if qr_codes.get(f.get('qrLoginToken')) != f.get('qrLoginSignature'):
            return {'result': 1, 'error_msg': '二维码无效'}
        if os.path.exists(os.path.join(here, 'qr-expire')):
            del qr_codes[f['qrLoginToken']]
            return {'result': 1, 'error_msg': '二维码已过期'}
        sig = qr_codes[f['qrLoginToken']] = '%016x' % random.getrandbits(64)
    return dict(reply, result=0, qrLoginSignature=sig)


def qr_scan(h, body):
    return qr_poll(body, {})


def qr_accept(h, body):
    return qr_poll(body, {'userId': '20000001', 'ac_username': 'qruser', 'acPasstoken': '%032x' % random.getrandbits(128),
                          'ac_userimg': ''})


def bi_collect(h, body):
    boundary = h.headers.get('Content-Type', '').split('boundary=')[-1].encode()
    parts = {}
    for part in body.split(b'--' + boundary)[1:-1]:
        head, _, value = part.strip(b'\r\n').partition(b'\r\n\r\n')
        parts[head.decode().split('name="')[-1].rstrip('"')] = json.loads(value.decode('utf-8'))
    with lock, open(os.path.join(here, 'bi.log'), 'a', encoding='utf-8') as log:
        log.write(json.dumps(parts, ensure_ascii=False) + '\n')
    return {'result': 1}


def version_key(v):
    parts = [int(x) for x in v.split('.') if x.isdigit()]
    return parts + [0] * (4 - len(parts))


def check_upgrade(h, body):
    # The latest version on offer is the one written in the file latest-version beside this script;
    # without it (the default) nothing newer is offered. It is read at each check.
    f = form(body)
    sent = f.get('appver', '')
    try:
        with open(os.path.join(here, 'latest-version')) as fh:
            latest = fh.read().strip()
    except OSError:
        latest = ''
    if not latest or version_key(latest) <= version_key(sent):
        return {'result': 1, 'canUpgrade': False}
    k = version_key(latest)
    info = {'version': latest, 'versionCode': k[0] * 10000 + k[1] * 100 + k[2],
            'downloadUrl': 'https://%s/download/%s/%s' % (h.headers.get('Host', ''), f.get('kpn', ''), latest),
            'title': '发现新版本', 'message': '新版本 V%s 可以更新了' % latest,
            'useMarket': False, 'forceUpdate': False, 'silentUpdate': False}
    return {'result': 1, 'canUpgrade': True, 'releaseInfo': info}


ROUTES = {
    '/rest/app/login/sms/send': sms_send,
    '/rest/app/login/mobileCode': mobile_code,
    '/rest/pc-direct/qr/start': qr_start,
    '/rest/pc-direct/qr/scanResult': qr_scan,
    '/rest/pc-direct/qr/acceptResult': qr_accept,
    '/rest/wd/common/log/collect/misc2': bi_collect,
    '/rest/zt/appsupport/checkupgrade': check_upgrade,
}
ROUTES.update(psd.ROUTES)


class Handler(BaseHTTPRequestHandler):
    def handle_any(self):
        n = int(self.headers.get('Content-Length') or 0)
        body = self.rfile.read(n) if n else b''
        route = ROUTES.get(urlsplit(self.path).path)
        answer = route(self, body) if route else None
        if answer is None:
            self.send_error(404)
            return
        if isinstance(answer, dict):
            answer = 'application/json; charset=utf-8', json.dumps(answer, ensure_ascii=False).encode('utf-8')
        kind, data = answer
        self.send_response(200)
        self.send_header('Content-Type', kind)
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    do_GET = do_POST = handle_any

    def log_message(self, fmt, *args):
        sys.stderr.write('%s %s\n' % (self.headers.get('Host', ''), fmt % args))


def main():
    port = int(os.environ.get('STANDIN_PORT', '443'))
    server = ThreadingHTTPServer(('127.0.0.1', port), Handler)
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(os.path.join(here, 'certs', 'server.pem'), os.path.join(here, 'certs', 'server.key'))
    server.socket = ctx.wrap_socket(server.socket, server_side=True)
    print('listening', flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
