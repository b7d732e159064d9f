#!/usr/bin/env python3
"""Stand-in for the AlarmDecoder (AD2USB) device: not the device, a small program that speaks its
CR LF line protocol over TCP on 127.0.0.1 so the program can be run and tested without one.

    python3 stubs/ad2usb-device.py PORT

It prints every line or key it receives ("<< ...") and every line it sends (">> ..."). About once a
second it sends a keypad status line; what it sends is chosen by lines typed on its standard input:

    ready | notready | armed | disarmed | program | normal   panel state of the status lines
    bell on|off  fire on|off  sticky on|off                  alarm bell, fire and alarm-event flags
    cursor N | cursor off                                    cursor position in the 32 characters
    address N                                                keypad address of the status lines
    text SOME TEXT                                           the 32 display characters
    quiet | talk                                             stop or restart the status lines
    !ANY LINE                                                sent as it is (!RFX:, !EXP:, !REL:, !LRR:)
    drop                                                     closes the client's connection

Received: "V" gives a !VER: line, "C" the !CONFIG> line, "C<settings>" stores the settings.
"=" restarts into the boot loader, which sends "!boot"; a second "=" while it waits gives "!load",
then one "!." line for each ":" line; after the end record :00000001FF it sends "!Ready.". A lone
"=" ends in "!Ready." after its wait.
"""
import socket
import sys
import threading
import time

VERSION = "V2.2a.8.8"
FLAGS = ["ready", "armed_away", "armed_home", "backlight", "program", "beeps", "bypass", "ac",
         "chime", "sticky", "bell", "lowbat", "entrydelay", "fire", "checkzone", "perimeter"]


class Device:
    def __init__(self):
        self.flags = dict.fromkeys(FLAGS, 0)
        self.flags.update(ready=1, backlight=1, ac=1)
        self.address = 0
        self.cursor = -1
        self.text = "****DISARMED****  Ready to Arm  "
        self.config = "ADDRESS=18&CONFIGBITS=ff00&LRR=N&EXP=NNNNN&REL=NNNN&MASK=ffffffff&DEDUPLICATE=N"
        self.talking = True
        self.boot = None  # None: running; "wait": boot loader waits for "="; "load": taking lines
        self.conn = None
        self.lock = threading.Lock()

    def send(self, line):
        print(">> " + line, flush=True)
        with self.lock:
            if self.conn:
                try:
                    self.conn.sendall((line + "\r\n").encode("latin-1"))
                except OSError:
                    self.conn = None

    def status_line(self):
        flags = "".join(str(self.flags[f]) for f in FLAGS)
        # The address mask is in the program's order: addresses 0-7 in the top byte.
        mask = 1 << ((3 - self.address // 8) * 8 + self.address % 8)
        cursor = "00" if self.cursor < 0 else "%02x" % self.cursor
        panel = "[%02x%08x%06x%02x%02x%s]" % (0xf7, mask, 0, 0x1c, 1 if self.cursor >= 0 else 0, cursor)
        return '[%s----],008,%s,"%s"' % (flags, panel, self.text[:32].ljust(32))

    def received(self, line):
        print("<< " + repr(line)[1:-1], flush=True)
        if self.boot == "load":
            if line.startswith(":"):
                self.send("!.")
                if line.strip().upper() == ":00000001FF":
                    self.boot = None
                    self.send("!Ready.")
            return
        if line == "=":
            if self.boot == "wait":
                self.boot = "load"
                self.send("!load")
            else:
                self.boot = "wait"
                self.send("!boot")
                threading.Timer(3.0, self.boot_timeout).start()
        elif line == "V":
            self.send("!VER:ffffffff,%s,TX;RX;SM;VZ;RF;ZX;RE;AU;3X;CG;DD;MF;LR;KE;MK" % VERSION)
        elif line == "C":
            self.send("!CONFIG>" + self.config)
        elif line.startswith("C") and "=" in line:
            self.config = line[1:]
            self.send("!CONFIG>" + self.config)

    def boot_timeout(self):
        if self.boot == "wait":
            self.boot = None
            self.send("!Ready.")

    def command(self, cmd):
        words = cmd.split()
        if not words:
            return
        on = len(words) > 1 and words[1] == "on"
        if cmd.startswith("!"):
            self.send(cmd)
        elif words[0] in ("ready", "notready", "disarmed"):
            self.flags.update(ready=int(words[0] != "notready"), armed_away=0, armed_home=0)
            self.text = "****DISARMED****  Ready to Arm  " if words[0] != "notready" else "****DISARMED****Hit * for faults"
        elif words[0] == "armed":
            self.flags.update(ready=0, armed_away=1)
            self.text = "ARMED ***AWAY***May Exit Now    "
        elif words[0] in ("program", "normal"):
            self.flags["program"] = int(words[0] == "program")
        elif words[0] in ("bell", "fire", "sticky"):
            self.flags[words[0]] = int(on)
        elif words[0] == "cursor":
            self.cursor = -1 if words[1] == "off" else int(words[1])
        elif words[0] == "address":
            self.address = int(words[1])
        elif words[0] == "text":
            self.text = cmd[5:]
        elif words[0] in ("quiet", "talk"):
            self.talking = words[0] == "talk"
        elif words[0] == "drop":
            with self.lock:
                if self.conn:
                    self.conn.close()
                    self.conn = None

    def serve(self, conn):
        pending = ""
        while True:
            try:
                data = conn.recv(4096)
            except OSError:
                data = b""
            if not data:
                break
            pending += data.decode("latin-1")
            # Lines end in CR, LF or both; keys such as "=" or the keypad digits come alone.
            while True:
                cut = [i for i in (pending.find("\r"), pending.find("\n")) if i >= 0]
                if not cut:
                    break
                line, pending = pending[:min(cut)], pending[min(cut) + 1:]
                if line:
                    self.received(line)
            if pending and self.boot != "load" and not pending.startswith((":", "C")):
                self.received(pending)
                pending = ""
        print("-- client left", flush=True)

    def ticker(self):
        while True:
            time.sleep(1.0)
            if self.talking and self.boot is None and self.conn:
                self.send(self.status_line())


def main():
    port = int(sys.argv[1])
    device = Device()
    server = socket.socket()
    server.setsockopt(socket.SOL_SOCKET, socket.SO_REUSEADDR, 1)
    server.bind(("127.0.0.1", port))
    server.listen(1)
    print("-- device stand-in listening on 127.0.0.1:%d" % port, flush=True)
    threading.Thread(target=device.ticker, daemon=True).start()

    def accept():
        while True:
            conn, _ = server.accept()
            with device.lock:
                device.conn = conn
            print("-- client connected", flush=True)
            threading.Thread(target=device.serve, args=(conn,), daemon=True).start()
    threading.Thread(target=accept, daemon=True).start()
    for cmd in sys.stdin:
        device.command(cmd.strip())
    while True:
        time.sleep(3600)


if __name__ == "__main__":
    main()
