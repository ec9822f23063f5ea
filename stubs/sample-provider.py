#!/usr/bin/env python3
"""Stand-in for the provider's authorization server and REST API: an HTTP proxy on 127.0.0.1:8081 that serves
both hosts itself, approves client sampleconsumer at once and keeps all state in memory."""
import json
import secrets
import time
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qsl, urlencode, urlsplit

CLIENTS = {'sampleconsumer': 'samplesecret'}
codes, refresh_tokens, access_tokens = {}, {}, {}
resources = {name: {i: {'ID': i, 'Name': '%s %d' % (name, i)} for i in (1, 2, 3)} for name in ('Groups', 'WeeklyRatePlans')}
resources['RegisteredUsers'] = {i: {'ID': i, 'Login': login} for i, login in ((1, 'jdoe'), (2, 'asmith'))}


class Provider(BaseHTTPRequestHandler):
    protocol_version = 'HTTP/1.1'

    def answer(self, status, body=None, location=None):
        data = b'' if body is None else json.dumps(body).encode()
        self.send_response(status)
        if location:
            self.send_header('Location', location)
        self.send_header('Content-Type', 'application/json')
        self.send_header('Content-Length', str(len(data)))
        self.end_headers()
        self.wfile.write(data)

    def serve(self):
        url = urlsplit(self.path)
        body = self.rfile.read(int(self.headers.get('Content-Length') or 0))
        route = (url.hostname, url.path, self.command)
        if route == ('auth.sample-provider.example', '/OAuth/Authorize', 'GET'):
            self.authorize(dict(parse_qsl(url.query)))
        elif route == ('auth.sample-provider.example', '/OAuth/Token', 'POST'):
            self.token(dict(parse_qsl(body.decode())))
        elif url.hostname == 'api.sample-provider.example':
            self.api(url.path.split('/')[1:], body)
        else:
            self.answer(404)

    do_GET = do_POST = do_PUT = do_DELETE = serve

    def authorize(self, query):
        uri = query.get('redirect_uri')
        if query.get('client_id') not in CLIENTS or not uri:
            return self.answer(400)
        code = secrets.token_urlsafe()
        codes[code] = (query['client_id'], uri, query.get('scope', ''))
        back = {'code': code, **({'state': query['state']} if 'state' in query else {})}
        self.answer(302, location=uri + ('&' if '?' in uri else '?') + urlencode(back))

    def token(self, form):
        client, refresh = form.get('client_id'), form.get('refresh_token')
        if client not in CLIENTS or CLIENTS[client] != form.get('client_secret'):
            return self.answer(401)
        if form.get('grant_type') == 'authorization_code' and codes.get(form.get('code'), ())[:2] == (client, form.get('redirect_uri')):
            scope = codes.pop(form['code'])[2]
            refresh = secrets.token_urlsafe()
            refresh_tokens[refresh] = scope
        elif form.get('grant_type') == 'refresh_token' and refresh in refresh_tokens:
            scope = refresh_tokens[refresh]
        else:
            return self.answer(400)
        access = secrets.token_urlsafe()
        access_tokens[access] = (scope.split(), time.time() + 3600)
        self.answer(200, {'access_token': access, 'token_type': 'bearer', 'expires_in': 3600, 'refresh_token': refresh, 'scope': scope})

    def api(self, path, body):
        scope, expiry = access_tokens.get(self.headers.get('Authorization', '').partition('Bearer ')[2], ((), 0))
        if expiry < time.time():
            return self.answer(401)
        if path[0] != 'v1' or len(path) < 2 or path[1] not in resources:
            return self.answer(404)
        if path[1] not in scope:
            return self.answer(403)
        items = resources[path[1]]
        if len(path) == 2:
            if self.command == 'GET':
                return self.answer(200, list(items.values()))
            key = max(items, default=0) + 1
        else:
            key = int(path[2]) if path[2].isdigit() else None
            if key not in items:
                return self.answer(404)
            if self.command == 'GET':
                return self.answer(200, items[key])
        if path[1] != 'RegisteredUsers' or (len(path) == 2) != (self.command == 'POST'):
            return self.answer(405)
        if self.command == 'DELETE':
            del items[key]
            return self.answer(200)
        items[key] = dict(json.loads(body), ID=key)
        self.answer(200, items[key])


if __name__ == '__main__':
    ThreadingHTTPServer(('127.0.0.1', 8081), Provider).serve_forever()
