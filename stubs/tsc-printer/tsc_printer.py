#!/usr/bin/env python3
"""Stand-in for a TSC label printer on a COM port (a device: not rebuilt, only answered).

Makes a pty, links COM<n> to it in the current directory (Mono opens SerialPort "COM<n>" as that
relative path) and answers what LabelPrinter sends as a TSC printer does: the status queries ESC!? and
ESC!S, ~!@ (mileage), ~!A (free memory), ~!C (real-time clock), ~!F (files), ~!I (code page, country),
and BASIC programs DOWNLOAD "Tmp.BAS" ... EOP run by the line Tmp, whose OUT "";GETSETTING$(...) lines
each answer one line. Everything else it receives (label TSPL) is appended to COM<n>.prn.

Usage: python3 tsc_printer.py [port number, default 1]; stop it with SIGTERM or Ctrl+C.
"""
import os
import re
import signal
import sys
import tty

# The stand-in's own settings, answered to GETSETTING$("APP","SECTION","KEY").
SETTINGS = {
    ("SYSTEM", "INFORMATION", "DPI"): "203",
    ("SYSTEM", "INFORMATION", "MODEL"): "TTP-244 Pro",
    ("SYSTEM", "INFORMATION", "SERIAL"): "STANDIN0001",
    ("SYSTEM", "INFORMATION", "VERSION"): "V1.0",
    ("FILE", "DRAM", "CAPACITY"): "8192",
    ("FILE", "DRAM", "AVAILABLE"): "4096",
    ("FILE", "FLASH", "CAPACITY"): "4096",
    ("FILE", "FLASH", "AVAILABLE"): "2048",
    ("FILE", "CARD", "CAPACITY"): "0",
    ("FILE", "CARD", "AVAILABLE"): "0",
    ("FILE", "CARD", "INSTALLED"): "0",
}
FILES = ["ARIALR.TTF", "DEMO.BAS"]
MILEAGE = "12"
REGION = "1251,RUS"

NO_ERROR = 0x40
IMMEDIATE = {
    b"\x1b!?": b"\x00",
    b"\x1b!S": bytes([0x02, NO_ERROR, NO_ERROR, NO_ERROR, NO_ERROR, 0x03, 0x0D, 0x0A]),
    b"~!@": MILEAGE.encode() + b"\r",
    b"~!A": ("DRAM:%s\rFLASH:%s\r" % (SETTINGS["FILE", "DRAM", "AVAILABLE"], SETTINGS["FILE", "FLASH", "AVAILABLE"])).encode(),
    b"~!C": b"1",
    b"~!F": b"".join(name.encode() + b"\r" for name in FILES) + b"\x1a",
    b"~!I": REGION.encode(),
}
GETSETTING = re.compile(r'OUT\s+"[^"]*";GETSETTING\$\("(\w+)","(\w+)","(\w+)"\)')
DOWNLOAD = re.compile(r'DOWNLOAD\s+"(\w+)\.BAS"', re.IGNORECASE)
KILL = re.compile(r'KILL\s+"(\w+)\.BAS"', re.IGNORECASE)


def serve(master, prn):
    programs, downloading, buffer = {}, None, b""
    while True:
        buffer += os.read(master, 4096)
        while buffer:
            if buffer[:3] in IMMEDIATE:
                os.write(master, IMMEDIATE[buffer[:3]])
                buffer = buffer[3:]
                continue
            if len(buffer) < 3 and any(command.startswith(buffer) for command in IMMEDIATE):
                break
            end = buffer.find(b"\n")
            if end < 0:
                break
            line, buffer = buffer[:end + 1], buffer[end + 1:]
            text = line.decode("cp1251").strip()
            if downloading is not None:
                if text == "EOP":
                    downloading = None
                else:
                    programs[downloading].append(text)
            elif DOWNLOAD.match(text):
                downloading = DOWNLOAD.match(text).group(1)
                programs[downloading] = []
            elif text in programs:
                for statement in programs[text]:
                    match = GETSETTING.match(statement)
                    if match:
                        os.write(master, SETTINGS.get(match.groups(), "").encode() + b"\n")
            elif KILL.match(text):
                programs.pop(KILL.match(text).group(1), None)
            elif text:
                prn.write(line)
                prn.flush()


def main():
    link = "COM%d" % (int(sys.argv[1]) if len(sys.argv) > 1 else 1)
    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    signal.signal(signal.SIGTERM, lambda *_: sys.exit(0))
    print("%s -> %s" % (link, os.ttyname(slave)), flush=True)
    try:
        with open(link + ".prn", "ab") as prn:
            serve(master, prn)
    except KeyboardInterrupt:
        pass
    finally:
        os.remove(link)


if __name__ == "__main__":
    main()
