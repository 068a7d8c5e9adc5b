#!/usr/bin/env python3
"""Stand-in for the Arduino board (a device, not rebuilt), written from what src/iArduino.cs
sends and parses. It opens a pty pair in raw mode, links its device to LINK and serves until
killed: `127, cmd` requests get their reports, `127, cmd, a, b` commands change the pins, and
every other byte is echoed back as the board's text. --stall cuts its first time report short, as a
board that restarts while it reports, and it answers again from the next request on.

python3 stubs/board.py LINK [--leonard] [--analog CH=VALUE]... [--high PIN]... [--var NAME=VALUE]...
                            [--program FILE] [--stall]
"""
import argparse
import errno
import os
import select
import struct
import time
import tty

STX = 127
REQUESTS = {0, 1, 2, 3, 4, 13, 14, 15}
COMMANDS = {16, 17, 18, 19, 20}

# Bit of each pin in the three ports of the digital report, in the order the report sends them.
MEGA_PORTS = [{p: p for p in range(8)}, {p: p - 8 for p in range(8, 14)}, {p: p - 14 for p in range(14, 20)}]
LEONARD_PORTS = [{0: 2, 1: 3, 2: 1, 3: 0, 4: 4, 6: 7, 12: 6},
                 {14: 7, 15: 6, 16: 5, 17: 4, 18: 1, 19: 0},
                 {5: 2, 7: 0, 8: 4, 9: 5, 10: 6, 11: 7, 13: 3}]
# Analog channel of each pin: 0-5 are pins 14-19, Leonard's 6-11 are pins 4, 6, 8, 9, 10, 12.
MEGA_CHANNELS = {14 + c: c for c in range(6)}
LEONARD_CHANNELS = {**MEGA_CHANNELS, 4: 6, 6: 7, 8: 8, 9: 9, 10: 10, 12: 11}


class Board:
    def __init__(self, args):
        self.leonard = args.leonard
        self.stall = args.stall
        self.ports = LEONARD_PORTS if self.leonard else MEGA_PORTS
        self.channels = LEONARD_CHANNELS if self.leonard else MEGA_CHANNELS
        self.analog = dict(args.analog)
        self.high = set(args.high)
        self.variables = [0] * 26
        for name, value in args.var:
            self.variables[ord(name) - ord("a")] = value
        self.program = b""
        if args.program:
            with open(args.program, "rb") as f:
                self.program = f.read()
        self.lines = []
        offset = 0
        for line in self.program.split(b"\n"):
            if line.strip():
                self.lines.append((offset, len(line)))
            offset += len(line) + 1
        self.start = time.monotonic()
        self.ddr = set()
        self.port = set()
        self.pwm = {}
        self.servo_pins = {}
        self.servo_angles = {}
        # A set config bit means the channel's pin is digital; Leonard's channels 6-11 start so.
        self.config = 0xFC0 if self.leonard else 0
        self.next_position = None
        self.position = 0

    def report(self, cmd):
        out = bytes([STX, cmd])
        if cmd == 0:
            out += bytes([1 if self.leonard else 0])
        elif cmd == 15:
            out += struct.pack(">I", int((time.monotonic() - self.start) * 1000) & 0xFFFFFFFF)
            if self.stall:
                self.stall = False
                return out[:4]
        elif cmd == 1:
            out += struct.pack(">26h", *self.variables)
        elif cmd == 2:
            for bits in self.ports:
                for group in (self.ddr, self.port, self.reading()):
                    out += bytes([sum(1 << bit for pin, bit in bits.items() if pin in group)])
        elif cmd == 3:
            count = 12 if self.leonard else 6
            out += struct.pack(">H", self.config) if self.leonard else bytes([self.config])
            for channel in range(count):
                digital = self.config & (1 << channel)
                out += struct.pack(">H", 0 if digital else self.analog.get(channel, 0))
        elif cmd == 4:
            servo = {pin: self.servo_angles.get(slot, 0) for slot, pin in self.servo_pins.items()}
            out += struct.pack(">HH", sum(1 << p for p in self.pwm if p < 16), sum(1 << p for p in servo if p < 16))
            out += bytes([self.pwm.get(p, servo.get(p, 0)) for p in range(16)])
        elif cmd == 13:
            out += self.program + bytes([STX])
        elif cmd == 14:
            if self.next_position is None:
                self.next_position = time.monotonic()
            return b""
        return out

    def reading(self):
        # An output pin reads back its PORT bit, an input pin reads 1 where --high names it.
        return {p for p in range(20) if ((p in self.port) if p in self.ddr else (p in self.high))}

    def clear_flags(self, pin):
        self.pwm.pop(pin, None)
        for slot in [s for s, p in self.servo_pins.items() if p == pin]:
            del self.servo_pins[slot]

    def command(self, cmd, a, b):
        if cmd == 16:
            self.clear_flags(a)
            if b == 1:
                self.ddr.add(a)
            else:
                self.ddr.discard(a)
            channel = self.channels.get(a)
            if channel is not None:
                if b == 2:
                    self.config &= ~(1 << channel)
                else:
                    self.config |= 1 << channel
        elif cmd == 17:
            self.clear_flags(a)
            if b:
                self.port.add(a)
            else:
                self.port.discard(a)
        elif cmd == 18:
            self.pwm[a] = b
        elif cmd == 19:
            self.servo_angles[a] = b
        elif cmd == 20:
            self.servo_pins[a] = b

    def position_report(self):
        """The next line of the program in turn, every half second once asked for."""
        if self.next_position is None or not self.lines or time.monotonic() < self.next_position:
            return b""
        self.next_position += 0.5
        start, length = self.lines[self.position % len(self.lines)]
        self.position += 1
        return bytes([STX, 14]) + struct.pack(">HH", start, length)


def pair(text, convert):
    name, value = text.split("=", 1)
    return convert(name), int(value)


def main():
    parser = argparse.ArgumentParser(description="Stand-in Arduino board on a pseudo-terminal")
    parser.add_argument("link")
    parser.add_argument("--leonard", action="store_true")
    parser.add_argument("--analog", action="append", default=[], type=lambda t: pair(t, int))
    parser.add_argument("--high", action="append", default=[], type=int)
    parser.add_argument("--var", action="append", default=[], type=lambda t: pair(t, str))
    parser.add_argument("--program")
    parser.add_argument("--stall", action="store_true")
    args = parser.parse_args()
    board = Board(args)
    link = args.link

    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    os.close(slave)

    pending = b""
    while True:
        readable, _, _ = select.select([master], [], [], 0.05)
        try:
            data = os.read(master, 4096) if readable else b""
        except OSError as e:
            if e.errno != errno.EIO:
                raise
            # No one has the device open: wait for the next connection.
            board.next_position = None
            pending = b""
            time.sleep(0.05)
            continue
        pending += data
        out = b""
        while pending:
            if pending[0] != STX:
                out += pending[:1]
                pending = pending[1:]
            elif len(pending) < 2:
                break
            elif pending[1] in REQUESTS:
                out += board.report(pending[1])
                pending = pending[2:]
            elif pending[1] in COMMANDS:
                if len(pending) < 4:
                    break
                board.command(pending[1], pending[2], pending[3])
                pending = pending[4:]
            else:
                out += pending[:2]
                pending = pending[2:]
        out += board.position_report()
        if out:
            os.write(master, out)


if __name__ == "__main__":
    main()
