# Stand-in for a network receipt printer (ESC/POS over TCP, as PrinterSettings' "Mrežni" printer):
# appends every byte it receives to a file.  Usage: python3 printer-sink.py <ip> <port> <file>
import socketserver
import sys


class Sink(socketserver.StreamRequestHandler):
    def handle(self):
        with open(sys.argv[3], "ab") as out:
            for chunk in iter(lambda: self.rfile.read1(4096), b""):
                out.write(chunk)
                out.flush()


socketserver.ThreadingTCPServer.allow_reuse_address = True
socketserver.ThreadingTCPServer((sys.argv[1], int(sys.argv[2])), Sink).serve_forever()
