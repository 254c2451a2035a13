#!/usr/bin/env python3
"""Stand-in for the OCR conversion service that the client talks to (contract IAutoOCRService2).

Not the real service: a small SOAP 1.1 server over HTTPS on localhost that serves only the six
operations the client calls, and converts for real with tesseract (PDF input is rasterised with
pdftoppm first). Status codes: 1 queued, 2 converting, 4 result ready, 6 failed.

    python3 stubs/ocr_service.py [--port 8001] [--user admin] [--password autoocr] [--profile NAME=LANG ...] [--cert FILE]
"""
import argparse, base64, glob, http.server, os, queue, shutil, ssl, subprocess, tempfile, threading, uuid
import xml.etree.ElementTree as ET
from xml.sax.saxutils import escape

VERSION = "1.0 (stand-in)"
TNS = "http://tempuri.org/"
DCNS = "http://schemas.datacontract.org/2004/07/AutoOCRCSCL.ServiceReference1"
QUEUED, CONVERTING, READY, FAILED = 1, 2, 4, 6

jobs, jobs_lock, work = {}, threading.Lock(), queue.Queue()


def run(cmd):
    done = subprocess.run(cmd, capture_output=True, text=True, errors="replace")
    if done.returncode != 0:
        lines = (done.stderr or done.stdout).strip().splitlines()
        raise RuntimeError(lines[-1] if lines else cmd[0] + " failed")


def convert(job, profiles):
    folder = tempfile.mkdtemp(prefix="ocr-job-")
    try:
        if job["profile"] not in profiles:
            raise RuntimeError("Unknown profile: " + job["profile"])
        source = os.path.join(folder, "input." + job["ext"].lower())
        with open(source, "wb") as f:
            f.write(job["data"])
        if job["ext"].lower() == "pdf":
            run(["pdftoppm", "-r", "300", "-png", source, os.path.join(folder, "page")])
            pages = sorted(glob.glob(os.path.join(folder, "page*.png")))
            source = os.path.join(folder, "pages.txt")
            with open(source, "w") as f:
                f.write("\n".join(pages) + "\n")
        run(["tesseract", source, os.path.join(folder, "out"), "-l", profiles[job["profile"]], "pdf"])
        with open(os.path.join(folder, "out.pdf"), "rb") as f:
            return f.read()
    finally:
        shutil.rmtree(folder, ignore_errors=True)


def worker(profiles):
    while True:
        guid = work.get()
        with jobs_lock:
            job = jobs[guid]
            job["status"] = CONVERTING
        try:
            result, status, errors = convert(job, profiles), READY, ""
        except Exception as e:
            result, status, errors = None, FAILED, str(e)
        with jobs_lock:
            job.update(result=result, status=status, errors=errors, data=None)


def job_result(guid, errors):
    return ('<a:Errors>%s</a:Errors><a:JobGuid>%s</a:JobGuid>' % (escape(errors), guid))


class Fault(Exception):
    pass


def dispatch(op, args, profiles):
    if op == "GetServerVersion":
        return escape(VERSION)
    if op == "GetSettingsCollection":
        return "".join('<a:EngineSettings><a:Description>%s</a:Description><a:SettingsName>%s</a:SettingsName></a:EngineSettings>'
                       % (escape(lang), escape(name)) for name, lang in profiles.items())
    if op == "UploadJobEx3":
        guid = str(uuid.uuid4())
        with jobs_lock:
            jobs[guid] = dict(ext=args.get("ext", ""), profile=args.get("settingsName", ""), status=QUEUED, errors="",
                              data=base64.b64decode(args.get("data", "")), result=None)
        work.put(guid)
        return job_result(guid, "")
    with jobs_lock:
        job = jobs.get(args.get("jobID", ""))
        if job is None:
            raise Fault("Unknown job: " + args.get("jobID", ""))
        if op == "GetStatus":
            return str(job["status"])
        if op == "GetJob":
            return job_result(args["jobID"], job["errors"])
        if op == "DownloadResult":
            if job["result"] is None:
                raise Fault("No result for job " + args["jobID"])
            return base64.b64encode(job["result"]).decode()
    raise Fault("Operation not served: " + op)


def envelope(body):
    return ('<s:Envelope xmlns:s="http://schemas.xmlsoap.org/soap/envelope/"><s:Body>%s</s:Body></s:Envelope>'
            % body).encode()


class Handler(http.server.BaseHTTPRequestHandler):
    protocol_version = "HTTP/1.1"

    def log_message(self, *args):
        pass

    def reply(self, code, body=b"", headers=()):
        self.send_response(code)
        for name, value in headers:
            self.send_header(name, value)
        self.send_header("Content-Length", str(len(body)))
        self.end_headers()
        self.wfile.write(body)

    def do_POST(self):
        request = self.rfile.read(int(self.headers.get("Content-Length", 0)))
        expected = "Basic " + base64.b64encode(("%s:%s" % (self.server.user, self.server.password)).encode()).decode()
        if self.headers.get("Authorization") != expected:
            return self.reply(401, headers=[("WWW-Authenticate", 'Basic realm="AutoOCRService2"')])
        xml = ("Content-Type", "text/xml; charset=utf-8")
        try:
            call = next(iter(ET.fromstring(request).find("{http://schemas.xmlsoap.org/soap/envelope/}Body")))
            op = call.tag.split("}")[-1]
            args = {child.tag.split("}")[-1]: child.text or "" for child in call}
            result = dispatch(op, args, self.server.profiles)
        except Exception as e:
            fault = ('<s:Fault><faultcode>s:Client</faultcode><faultstring xml:lang="en-US">%s</faultstring></s:Fault>'
                     % escape(str(e)))
            return self.reply(500, envelope(fault), [xml])
        body = ('<%sResponse xmlns="%s"><%sResult xmlns:a="%s" xmlns:i="http://www.w3.org/2001/XMLSchema-instance">%s</%sResult></%sResponse>'
                % (op, TNS, op, DCNS, result, op, op))
        self.reply(200, envelope(body), [xml])


def main():
    parser = argparse.ArgumentParser(description="Stand-in for the OCR conversion service")
    parser.add_argument("--port", type=int, default=8001)
    parser.add_argument("--user", default="admin")
    parser.add_argument("--password", default="autoocr")
    parser.add_argument("--profile", action="append", metavar="NAME=LANG")
    parser.add_argument("--cert", metavar="FILE", help="also write the certificate here, for the client to trust")
    options = parser.parse_args()
    profiles = dict(p.split("=", 1) for p in (options.profile or ["Standard=eng"]))

    context = ssl.SSLContext(ssl.PROTOCOL_TLS_SERVER)
    folder = tempfile.mkdtemp(prefix="ocr-cert-")
    try:
        # A subject of its own for each certificate: Mono's store files them by the subject's hash.
        run(["openssl", "req", "-x509", "-newkey", "rsa:2048", "-nodes", "-days", "2", "-subj", "/O=%s/CN=localhost" % uuid.uuid4(),
             "-keyout", os.path.join(folder, "key.pem"), "-out", os.path.join(folder, "cert.pem")])
        context.load_cert_chain(os.path.join(folder, "cert.pem"), os.path.join(folder, "key.pem"))
        if options.cert:
            shutil.copyfile(os.path.join(folder, "cert.pem"), options.cert)
    finally:
        shutil.rmtree(folder, ignore_errors=True)

    server = http.server.ThreadingHTTPServer(("127.0.0.1", options.port), Handler)
    server.daemon_threads = True
    server.socket = context.wrap_socket(server.socket, server_side=True, do_handshake_on_connect=False)
    server.user, server.password, server.profiles = options.user, options.password, profiles
    threading.Thread(target=worker, args=(profiles,), daemon=True).start()
    print("listening on https://localhost:%d/AutoOCRService2/" % options.port, flush=True)
    server.serve_forever()


if __name__ == "__main__":
    main()
