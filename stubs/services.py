#!/usr/bin/env python3
"""Stand-in for the three servers the program calls: the Twitter xAuth endpoint, the Droplr API and
the update server. It answers as an HTTP proxy on 127.0.0.1: plain requests arrive with their
absolute URL, https arrives by CONNECT and is served over TLS with a self-signed certificate made at
start with openssl. Python 3 standard library only.

    python3 stubs/services.py --port 0 --user alice:secret --consumer KEY:SECRET --latest 1.4.0

The port it listens on is printed alone on the first line of stdout.
"""
import argparse, base64, hashlib, hmac, http.server, os, re, secrets, socketserver, ssl, subprocess
import sys, tempfile, threading
from urllib.parse import parse_qsl, quote, unquote, urlsplit

VERIFY_URL = "https://api.twitter.com/1/account/verify_credentials.xml"
DROP_PREFIX = "http://api2.droplr.com/d/"


def encode(s):
    return quote(s, safe="")


def oauth_header_params(header):
    """The key="value" pairs of an 'OAuth ...' header, decoded."""
    if not header or not header.startswith("OAuth "):
        return None
    return {unquote(k): unquote(v) for k, v in re.findall(r'([\w%]+)="([^"]*)"', header[6:])}


def signature(method, url, params, consumer_secret, token_secret):
    """OAuth 1.0a HMAC-SHA1 over the method, the URL without its query and all parameters."""
    parts = urlsplit(url)
    pairs = [(k, v) for k, v in params if k != "oauth_signature"] + parse_qsl(parts.query)
    normalized = "&".join(sorted(encode(k) + "=" + encode(v) for k, v in pairs))
    base = "&".join([method, encode(f"{parts.scheme}://{parts.netloc}{parts.path}"), encode(normalized)])
    key = encode(consumer_secret) + "&" + encode(token_secret)
    return base64.b64encode(hmac.new(key.encode(), base.encode(), hashlib.sha1).digest()).decode()


class State:
    def __init__(self, users, consumer, latest):
        self.users = users                  # name -> password
        self.consumer_key, self.consumer_secret = consumer
        self.latest = latest
        self.tokens = {}                    # token -> (secret, user)
        self.api_keys = {}                  # user -> api key
        self.drops = {}                     # id -> (content type, bytes) or ("redirect", url)
        self.lock = threading.Lock()

    def check_signature(self, oauth, method, url, body_params, token_secret):
        if oauth is None or oauth.get("oauth_consumer_key") != self.consumer_key:
            return False
        if oauth.get("oauth_signature_method") != "HMAC-SHA1":
            return False
        expected = signature(method, url, list(oauth.items()) + body_params, self.consumer_secret, token_secret)
        return hmac.compare_digest(expected, oauth.get("oauth_signature", ""))


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"
    tunnel = None

    def log_message(self, fmt, *args):
        sys.stderr.write("services: " + (fmt % args) + "\n")

    def reply(self, status, body=b"", content_type="text/plain; charset=utf-8", headers=()):
        if isinstance(body, str):
            body = body.encode()
        self.send_response(status)
        self.send_header("Content-Type", content_type)
        self.send_header("Content-Length", str(len(body)))
        for name, value in headers:
            self.send_header(name, value)
        self.end_headers()
        self.wfile.write(body)

    def do_CONNECT(self):
        self.send_response(200, "Connection established")
        self.end_headers()
        self.wfile.flush()
        self.connection = self.server.tls.wrap_socket(self.connection, server_side=True)
        self.rfile = self.connection.makefile("rb")
        self.wfile = self.connection.makefile("wb", buffering=0)
        self.tunnel = self.path.split(":")[0]
        self.close_connection = False

    def url(self):
        return f"https://{self.tunnel}{self.path}" if self.tunnel else self.path

    def body(self):
        return self.rfile.read(int(self.headers.get("Content-Length", 0)))

    def do_GET(self):
        state = self.server.state
        url = self.url()
        if urlsplit(url).netloc == "update-server.example" and urlsplit(url).path == "/updates":
            return self.reply(200, state.latest)
        if url.startswith(DROP_PREFIX):
            drop = state.drops.get(url[len(DROP_PREFIX):])
            if drop is None:
                return self.reply(404, "no such drop")
            if drop[0] == "redirect":
                return self.reply(302, headers=[("Location", drop[1])])
            return self.reply(200, drop[1], drop[0])
        self.reply(404, "unknown url " + url)

    def do_POST(self):
        url, body = self.url(), self.body()
        routes = {
            "https://api.twitter.com/oauth/access_token": self.access_token,
            "https://api2.droplr.com/handshake.php": self.handshake,
            "https://api2.droplr.com/put-post.php": self.put_post,
            "https://api2.droplr.com/post.php": self.post,
        }
        route = routes.get(url.split("?")[0])
        if route is None:
            return self.reply(404, "unknown url " + url)
        route(url, body)

    def access_token(self, url, body):
        state = self.server.state
        params = parse_qsl(body.decode(), keep_blank_values=True)
        form = dict(params)
        oauth = oauth_header_params(self.headers.get("Authorization"))
        if not state.check_signature(oauth, "POST", url, params, ""):
            return self.reply(401, "invalid signature")
        user = form.get("x_auth_username")
        if form.get("x_auth_mode") != "client_auth" or user not in state.users \
                or state.users[user] != form.get("x_auth_password"):
            return self.reply(401, "invalid username or password")
        token, secret = secrets.token_hex(16), secrets.token_hex(16)
        with state.lock:
            state.tokens[token] = (secret, user)
        user_id = int(hashlib.sha1(user.encode()).hexdigest()[:8], 16)
        self.reply(200, f"oauth_token={token}&oauth_token_secret={secret}&user_id={user_id}&screen_name={user}")

    def handshake(self, url, body):
        state = self.server.state
        if self.headers.get("X-Auth-Service-Provider") != VERIFY_URL:
            return self.reply(200, "0 unknown service provider")
        oauth = oauth_header_params(self.headers.get("X-Verify-Credentials-Authorization"))
        issued = state.tokens.get((oauth or {}).get("oauth_token"))
        if issued is None or not state.check_signature(oauth, "GET", VERIFY_URL, [], issued[0]):
            return self.reply(200, "0 invalid credentials")
        with state.lock:
            key = state.api_keys.setdefault(issued[1], secrets.token_hex(16))
        self.reply(200, "1 " + key)

    def authorized(self):
        auth = self.headers.get("Authorization", "")
        if not auth.startswith("Basic "):
            return False
        login, _, key = base64.b64decode(auth[6:]).decode().partition(":")
        return login == "welberel" and key in self.server.state.api_keys.values()

    def store(self, drop):
        state = self.server.state
        with state.lock:
            drop_id = secrets.token_hex(6)
            state.drops[drop_id] = drop
        self.reply(200, "1 " + DROP_PREFIX + drop_id)

    def put_post(self, url, body):
        if not self.authorized():
            return self.reply(200, "0 not authorized")
        match = re.search(r"boundary=([^;\s]+)", self.headers.get("Content-Type", ""))
        if not match:
            return self.reply(200, "0 not multipart")
        for part in body.split(b"--" + match.group(1).encode()):
            head, _, content = part.partition(b"\r\n\r\n")
            if b'name="file"' in head and content.endswith(b"\r\n"):
                return self.store(("application/octet-stream", content[:-2]))
        self.reply(200, "0 no file part")

    def post(self, url, body):
        if not self.authorized():
            return self.reply(200, "0 not authorized")
        form = dict(parse_qsl(body.decode(), keep_blank_values=True))
        if form.get("fields[type]") == "Text" and "fields[text]" in form:
            return self.store(("text/plain; charset=utf-8", form["fields[text]"].encode()))
        if form.get("fields[type]") == "Link" and "fields[link]" in form:
            return self.store(("redirect", form["fields[link]"]))
        self.reply(200, "0 unknown drop type")


class Server(socketserver.ThreadingMixIn, http.server.HTTPServer):
    daemon_threads = True


def make_tls_context(folder):
    cert, key = os.path.join(folder, "cert.pem"), os.path.join(folder, "key.pem")
    subprocess.run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "2",
                    "-subj", "/CN=services stand-in", "-keyout", key, "-out", cert],
                   check=True, capture_output=True)
    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    context.load_cert_chain(cert, key)
    return context


def main():
    parser = argparse.ArgumentParser(description=__doc__.splitlines()[0])
    parser.add_argument("--port", type=int, default=0)
    parser.add_argument("--user", action="append", default=[], help="NAME:PASSWORD")
    parser.add_argument("--consumer", default="YOUR_CONSUMER_KEY:YOUR_CONSUMER_SECRET", help="KEY:SECRET")
    parser.add_argument("--latest", default="0.0.0")
    args = parser.parse_args()

    with tempfile.TemporaryDirectory() as folder:
        server = Server(("127.0.0.1", args.port), Handler)
        server.tls = make_tls_context(folder)
        server.state = State(dict(u.split(":", 1) for u in args.user),
                             tuple(args.consumer.split(":", 1)), args.latest)
        print(server.server_address[1], flush=True)
        try:
            server.serve_forever()
        except KeyboardInterrupt:
            pass


if __name__ == "__main__":
    main()
