# Stand-in for the HTTPS services the scripts call (sign-in, analytics, update checks), served on this
# machine: install.sh maps their host names to 127.0.0.1 and makes the certificate's authority trusted.
# The sign-in stand-in accepts any 6-digit code sent to a number it has texted.
import json, os, random, ssl, sys, threading
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, urlsplit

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


def version_key(v):
    parts = [int(x) for x in v.split('.') if x.isdigit()]
    return parts + [0] * (4 - len(parts))


def check_upgrade(h, body):
    # The latest version on offer is the one written in the file latest-version beside this script;
    # without it (the default) nothing newer is offered. It is read at each check.
    f = form(body)
    sent = f.get('appver', '')
    try:
        with open(os.path.join(os.path.dirname(os.path.abspath(__file__)), 'latest-version')) as fh:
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
    '/rest/wd/common/log/collect/misc2': bi_collect,
    '/rest/zt/appsupport/checkupgrade': check_upgrade,
}


class Handler(BaseHTTPRequestHandler):
    def handle_any(self):
        n = int(self.headers.get('Content-Length') or 0)
        body = self.rfile.read(n) if n else b''
        route = ROUTES.get(urlsplit(self.path).path)
        if route is None:
            self.send_error(404)
            return
        data = json.dumps(route(self, body), ensure_ascii=False).encode('utf-8')
        self.send_response(200)
        self.send_header('Content-Type', 'application/json; charset=utf-8')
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
