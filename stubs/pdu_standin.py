#!/usr/bin/python3
# Stand-in for the PDU device, for tests and tries only: it is not part of the library.
# It speaks the PDU's SSH command line on 127.0.0.1 port 22 (the port PDUDevice fixes; run it as
# root) so that PDUDevice runs unchanged. Needs Debian's python3-paramiko.
# Logs in only PDU_USERNAME with the Base64-decoded PDU_ENCRYPTED_PASS, as PduCredentials reads them.
import base64
import os
import socket
import threading

import paramiko

PROMPT = "# "
USER = os.environ["PDU_USERNAME"]
PASSWORD = base64.b64decode(os.environ["PDU_ENCRYPTED_PASS"]).decode("utf-8")
HOST_KEY = paramiko.RSAKey.generate(2048)
outlets = {}  # outlet number -> True when On; every outlet starts Off
lock = threading.Lock()


class Server(paramiko.ServerInterface):
    def __init__(self):
        self.shell = threading.Event()

    def get_allowed_auths(self, username):
        return "password"

    def check_auth_password(self, username, password):
        if username == USER and password == PASSWORD:
            return paramiko.AUTH_SUCCESSFUL
        return paramiko.AUTH_FAILED

    def check_channel_request(self, kind, chanid):
        if kind == "session":
            return paramiko.OPEN_SUCCEEDED
        return paramiko.OPEN_FAILED_ADMINISTRATIVELY_PROHIBITED

    def check_channel_pty_request(self, *args):
        return True

    def check_channel_shell_request(self, channel):
        self.shell.set()
        return True


def answer(line):
    words = line.split()
    try:
        if len(words) == 5 and words[:2] == ["power", "outlets"] and words[3] in ("on", "off") and words[4] == "/y":
            numbers = [int(n) for n in words[2].split(",")]
            with lock:
                for n in numbers:
                    outlets[n] = words[3] == "on"
            return "Outlet(s) %s switched %s\r\n" % (words[2], words[3])
        if len(words) == 3 and words[:2] == ["show", "outlets"]:
            n = int(words[2])
            with lock:
                state = "On" if outlets.get(n) else "Off"
            return "Outlet %d:\r\n  Power state: %s\r\n" % (n, state)
    except ValueError:
        pass
    if words == ["show", "pdu", "details"]:
        return "Model: PDU stand-in\r\nSerial Number: SN0001\r\nFirmware Version: 1.0\r\n"
    return "Error: unknown command: %s\r\n" % line


def serve(sock):
    transport = paramiko.Transport(sock)
    transport.add_server_key(HOST_KEY)
    server = Server()
    try:
        transport.start_server(server=server)
        channel = transport.accept(30)
        if channel is None or not server.shell.wait(30):
            return
        channel.sendall("PDU stand-in\r\n" + PROMPT)
        pending = b""
        while True:
            data = channel.recv(1024)
            if not data:
                return
            pending += data
            while b"\n" in pending:
                line, pending = pending.split(b"\n", 1)
                line = line.decode("utf-8").strip()
                # Each answer goes out in one write that ends with the prompt.
                channel.sendall((answer(line) if line else "") + PROMPT)
    except (paramiko.SSHException, EOFError, OSError):
        pass
    finally:
        transport.close()


def main():
    listener = socket.socket(socket.AF_INET, socket.SOCK_STREAM)
    listener.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    listener.bind(("127.0.0.1", 22))
    listener.listen(8)
    while True:
        sock, _ = listener.accept()
        threading.Thread(target=serve, args=(sock,), daemon=True).start()


if __name__ == "__main__":
    main()
