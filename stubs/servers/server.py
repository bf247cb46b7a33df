# Stand-in for the HTTPS services the scripts call (sign-in, the PSD service, analytics, update checks), served
# on this machine: install.sh maps their host names to 127.0.0.1 and makes the certificate's authority trusted.
# The sign-in stand-in accepts any 6-digit code sent to a number it has texted; the PSD service is in psd.py.
# A route answers a dict (sent as JSON), a (content type, bytes) pair, or None (404).
import json, os, random, ssl, sys, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, urlsplit

import psd

texted = set()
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


def bi_collect(h, body):
    return {'result': 1}


def check_upgrade(h, body):
    return {'result': 1, 'canUpgrade': False}


ROUTES = {
    '/rest/app/login/sms/send': sms_send,
    '/rest/app/login/mobileCode': mobile_code,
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
    here = os.path.dirname(os.path.abspath(__file__))
    port = int(os.environ.get('STANDIN_PORT', '443'))
    server = ThreadingHTTPServer(('127.0.0.1', port), Handler)
    ctx = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    ctx.load_cert_chain(os.path.join(here, 'certs', 'server.pem'), os.path.join(here, 'certs', 'server.key'))
    server.socket = ctx.wrap_socket(server.socket, server_side=True)
    print('listening', flush=True)
    server.serve_forever()


if __name__ == '__main__':
    main()
