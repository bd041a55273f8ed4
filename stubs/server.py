#!/usr/bin/env python3
"""Stand-in for the issuing web API and the token-compliance service, which are not to be had here.
Serves under /api/ on 127.0.0.1 only, answering in the shapes of src/Handshake/ApiEntity.cs.
Applications, the current version and the blocked tokens come from server-data.json beside it;
saved CSRs are kept in memory. Use: python3 stubs/server.py [port] (8642 when not given)."""
import json
import sys
from http.server import BaseHTTPRequestHandler, ThreadingHTTPServer
from pathlib import Path
from urllib.parse import parse_qsl, urlsplit

DATA = json.loads((Path(__file__).parent / "server-data.json").read_text())
saved_csrs = {}


def response(status, message, data=None, **extra):
    return 200, dict(Status=status, Message=message, Data=data, **extra)


def find_application(number):
    return next((a for a in DATA["applications"] if str(a["details"]["ApplicationNo"]) == str(number)), None)


def check_version(fields):
    current = fields.get("version") == DATA["currentVersion"]
    return response(1 if current else 0, "Version is current" if current else "A newer version is available",
                    Version=DATA["currentVersion"])


def get_signed_data(fields):
    application = find_application(fields.get("applicationno"))
    if application is None or application["downloadKey"] != fields.get("downloadkey"):
        return response(0, "Application number or download key is not valid")
    return response(1, "Application found", application["details"])


def save_csr_request(fields):
    if find_application(fields.get("applicationnumber")) is None:
        return response(0, "Application number is not valid")
    if not fields.get("csr"):
        return response(0, "CSR is empty")
    saved_csrs[str(fields["applicationnumber"])] = fields
    return response(1, "CSR saved")


def validate_token_compliance(fields):
    names = ["TokenSerialNo", "TokenManufacturer", "TokenModel"]
    errors = {name: [f"The {name} field is required."] for name in names if not fields.get(name.lower())}
    if errors:
        return 400, {"title": "One or more validation errors occurred.", "status": 400, "errors": errors}
    reason = next((b["reason"] for b in DATA["blockedTokens"] if b["tokenSerialNo"] == fields["tokenserialno"]), None)
    return 200, {"isBlocked": reason is not None, "reason": reason}


ENDPOINTS = {
    "/api/application/checkversion": (("GET", "POST"), check_version),
    "/api/application/getsigneddata": (("POST",), get_signed_data),
    "/api/application/savecsrrequest": (("POST",), save_csr_request),
    "/api/public/validate-token-compliance": (("POST",), validate_token_compliance),
}


class Handler(BaseHTTPRequestHandler):
    def answer(self):
        url = urlsplit(self.path)
        methods, endpoint = ENDPOINTS.get(url.path.lower(), ((), None))
        if endpoint is None:
            return self.send(404, {"title": f"No endpoint {self.command} {url.path}"})
        if self.command not in methods:
            return self.send(405, {"title": f"Method {self.command} is not allowed on {url.path}"})
        body = self.rfile.read(int(self.headers.get("Content-Length") or 0)).decode()
        fields = dict(parse_qsl(url.query))
        if "x-www-form-urlencoded" in (self.headers.get("Content-Type") or ""):
            fields.update(parse_qsl(body))
        elif body:
            try:
                fields.update(json.loads(body))
            except (ValueError, TypeError):
                return self.send(400, {"title": "The request body must be a JSON object or a form."})
        self.send(*endpoint({key.lower(): value for key, value in fields.items()}))

    do_GET = do_POST = do_PUT = do_DELETE = answer

    def send(self, code, body):
        content = json.dumps(body).encode()
        self.send_response(code)
        self.send_header("Content-Type", "application/json")
        self.send_header("Content-Length", str(len(content)))
        self.end_headers()
        self.wfile.write(content)


if __name__ == "__main__":
    ThreadingHTTPServer(("127.0.0.1", int(sys.argv[1]) if len(sys.argv) > 1 else 8642), Handler).serve_forever()
