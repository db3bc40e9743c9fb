#!/usr/bin/env python3
"""Stand-in for the web translation service Blur's Translator calls.

Answers GET /translate?v=1.0&q=<text>&langpair=<src>|<dest> with
{"responseData": {"translatedText": ...}, "responseDetails": ..., "responseStatus": ...}.
The translating is done by Apertium (Debian's apertium with its language pairs). An empty
source language is detected: each installed pair into the destination is run and the one
leaving the fewest unknown words wins. Usage: server.py [port] (default 8731), on 127.0.0.1.
"""
import json
import re
import subprocess
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from urllib.parse import parse_qs, urlparse

# Two-letter codes to Apertium's.
CODES = {"ar": "ara", "ca": "cat", "de": "deu", "en": "eng", "es": "spa", "fr": "fra", "gl": "glg",
         "it": "ita", "ja": "jpn", "nl": "nld", "pt": "por", "ru": "rus", "zh": "zho"}
UNKNOWN_MARK = re.compile(r"(?<!\S)[*#@]")


def installed_pairs():
    listed = subprocess.run(["apertium", "-l"], capture_output=True, text=True).stdout.split()
    return {tuple(mode.split("-")) for mode in listed if re.fullmatch(r"[a-z]{3}-[a-z]{3}", mode)}


def apertium(pair, text):
    return subprocess.run(["apertium", "-f", "txt", "-".join(pair)], input=text, capture_output=True,
                          text=True, check=True).stdout.strip()


def translate(text, src, dest):
    """The translated text, or raises LookupError when no installed pair fits."""
    pairs = installed_pairs()
    target = CODES.get(dest)
    if src:
        candidates = [(CODES.get(src), target)]
    else:
        candidates = sorted(pair for pair in pairs if pair[1] == target)
    candidates = [pair for pair in candidates if pair in pairs]
    if not candidates:
        raise LookupError("the language pair %s|%s is not available" % (src, dest))
    outputs = [apertium(pair, text) for pair in candidates]
    best = min(outputs, key=lambda output: len(UNKNOWN_MARK.findall(output)))
    return UNKNOWN_MARK.sub("", best)


class Handler(BaseHTTPRequestHandler):
    def do_GET(self):
        url = urlparse(self.path)
        if url.path != "/translate":
            self.send_error(404)
            return
        query = parse_qs(url.query, keep_blank_values=True)
        src, _, dest = query.get("langpair", ["|"])[0].partition("|")
        try:
            answer = {"responseData": {"translatedText": translate(query.get("q", [""])[0], src, dest)},
                      "responseDetails": None, "responseStatus": 200}
        except LookupError as error:
            answer = {"responseData": None, "responseDetails": str(error), "responseStatus": 400}
        body = json.dumps(answer).encode("utf-8")
        self.send_response(200)
        self.send_header("Content-Type", "application/json; charset=utf-8")
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)


if __name__ == "__main__":
    port = int(sys.argv[1]) if len(sys.argv) > 1 else 8731
    ThreadingHTTPServer(("127.0.0.1", port), Handler).serve_forever()
