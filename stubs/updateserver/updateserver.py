#!/usr/bin/env python3
"""Stand-in for the product's update and licence server (the remote party the updater asks).

It is a licence server, so it always refuses: every reply, in the XML that the updater's
UpdateInfo.Parse reads, says the licence is not valid (servicestate 0 = Expired in the
SubscriptionStatus order) and offers no software and no database. Downloads are refused.

It listens on 127.0.0.1 at the port of the updater's own setting UpdateServerUrl
(002_JalviBexMobileAntiVirusUpdater/App.config, shipped as JalviBexUpdater.exe.config).
Every request is logged to stdout; stubs/device/start.sh starts it when it is not running
(log in build/updateserver.log);
the updater's tests start it the same way.

    python3 stubs/updateserver/updateserver.py [--config <App.config>] [--delay <seconds>]

--delay holds each reply for that long, as a slow mobile link would (default 0).
"""
import argparse
import os
import sys
import time
import xml.etree.ElementTree as ET
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import urlsplit, parse_qs

DEFAULT_CONFIG = os.path.join(os.path.dirname(os.path.abspath(__file__)), '..', '..',
                              '002_JalviBexMobileAntiVirusUpdater', 'App.config')

REFUSAL = """<?xml version="1.0" encoding="utf-8"?>
<avupdate>
  <product>
    <license_information>
      <devicechanged>0</devicechanged>
      <ticketnumber></ticketnumber>
      <servicestate>0</servicestate>
      <key></key>
      <servicewarningnotification></servicewarningnotification>
      <servicecriticalwarningnotification></servicecriticalwarningnotification>
      <updatewarningnotification></updatewarningnotification>
      <updatecriticalwarningnotification></updatecriticalwarningnotification>
    </license_information>
    <software>
      <version></version>
      <size>0</size>
      <filename></filename>
    </software>
    <database>
      <lastsignatureid></lastsignatureid>
      <softwareversionrequired></softwareversionrequired>
      <size>0</size>
      <filename></filename>
    </database>
    <subscriptionexpires></subscriptionexpires>
  </product>
</avupdate>
""".encode('utf-8')


def server_url(config_path):
    """The updater's UpdateServerUrl setting."""
    for add in ET.parse(config_path).getroot().iter('add'):
        if add.get('key') == 'UpdateServerUrl':
            return add.get('value')
    raise SystemExit('no UpdateServerUrl in ' + config_path)


def log(text):
    print(time.strftime('%Y-%m-%d %H:%M:%S ') + text, flush=True)


class Handler(BaseHTTPRequestHandler):
    delay = 0.0
    path_prefix = '/'

    def do_GET(self):
        url = urlsplit(self.path)
        query = {k: v[0] for k, v in parse_qs(url.query).items()}
        action = query.get('action', '')
        log('%s %s action=%s device=%s version=%s signatures=%s file=%s' % (
            self.client_address[0], url.path, action, query.get('device', ''), query.get('version', ''),
            query.get('signatures', ''), query.get('file', '')))
        if self.delay:
            time.sleep(self.delay)
        if url.path != self.path_prefix:
            self.reply(404, b'')
            log('  -> 404 unknown path')
        elif action == 'download':
            self.reply(403, REFUSAL)
            log('  -> 403 download refused: no licence')
        else:
            self.reply(200, REFUSAL)
            log('  -> 200 licence not valid (servicestate 0), nothing offered')

    def reply(self, status, body):
        try:
            self.send_response(status)
            self.send_header('Content-Type', 'text/xml; charset=utf-8')
            self.send_header('Content-Length', str(len(body)))
            self.end_headers()
            self.wfile.write(body)
        except (BrokenPipeError, ConnectionResetError):
            log('  (the updater closed the connection first: a cancelled run)')

    def log_message(self, format, *args):
        pass


def main():
    parser = argparse.ArgumentParser(description='Update and licence server stand-in (always refuses).')
    parser.add_argument('--config', default=DEFAULT_CONFIG)
    parser.add_argument('--delay', type=float, default=0.0)
    args = parser.parse_args()
    url = urlsplit(server_url(args.config))
    if url.hostname != '127.0.0.1':
        raise SystemExit('UpdateServerUrl must point at 127.0.0.1, not ' + str(url.hostname))
    Handler.delay = args.delay
    Handler.path_prefix = url.path or '/'
    server = ThreadingHTTPServer(('127.0.0.1', url.port), Handler)
    log('update server stand-in listening on %s (always refuses)' % server_url(args.config))
    try:
        server.serve_forever()
    except KeyboardInterrupt:
        pass


if __name__ == '__main__':
    sys.exit(main())
