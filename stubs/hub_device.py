#!/usr/bin/env python3
"""Stand-in for the five-port RS-485 hub (a device, not rebuilt; not part of the tool).

Opens a pseudo-terminal, links the path given on the command line to it, prints that path and
answers the hub's frames (shared DEVICE.md): reads of the 748-byte settings image, saves that
replace it, restart, factory reset, configuration mode and firmware frames. A frame with a wrong
CRC gets no answer; every answer goes out about 10 ms after its frame arrived.

    python3 hub_device.py LINK [FIRMWARE_OUT]

FIRMWARE_OUT is where the bytes of a finished firmware upgrade are written.
"""
import os
import select
import struct
import sys
import time
import tty

HEAD, TAIL = b'\x68\x3a', b'\x45\x2e'
DATA = 520
IMAGE_LEN = 748


def crc16(data):
    crc = 0xFFFF
    for b in data:
        crc ^= b
        for _ in range(8):
            crc = (crc >> 1) ^ 0xA001 if crc & 1 else crc >> 1
    return bytes((crc & 0xFF, crc >> 8))


def default_image():
    board = b'1.02' + bytes((0x20, 0x24, 0x05, 0x20)) + bytes(4)
    info = b'1.30' + b'RS485-4HUB  ' + bytes((0x20, 0x24, 0x06, 0x18))
    info += struct.pack('<3I', 0x0032001F, 0x31385107, 0x35363830)
    port = struct.pack('<4B2H', 0, ord('N'), 8, 2, 1000, 10) + bytes(2 * (16 + 16 + 32)) + struct.pack('<I', 115200)
    image = board + info + port * 5 + bytes((1, 0, 0, 3))
    assert len(image) == IMAGE_LEN
    return image


class Hub:
    def __init__(self, firmware_out):
        self.image = default_image()
        self.saving = bytearray()
        self.firmware = bytearray()
        self.firmware_out = firmware_out

    def frame_length(self, buf):
        """Length of the frame that starts buf, 0 when its command is unknown."""
        cmd = buf[2:4]
        if cmd == b'\x52\x01':
            return 11
        if cmd in (b'\x57\x01', b'\x57\x05'):
            return 9 + DATA + 4
        if cmd in (b'\x57\x03', b'\x57\x04', b'\x53\x01'):
            return 6
        return 0

    def answer(self, frame):
        """The hub's reply to one whole frame, or None."""
        if frame[-2:] != TAIL:
            return None
        cmd, sub = frame[2], frame[3]
        if cmd == 0x52:
            i = frame[6]
            data = self.image[DATA * i:DATA * (i + 1)].ljust(DATA, b'\0')
            return frame[:7] + b'\x02\x08' + data + crc16(data) + TAIL
        if len(frame) == 6:
            if sub == 0x04:
                self.image = default_image()
            return frame
        data = frame[9:9 + DATA]
        if crc16(data) != frame[9 + DATA:11 + DATA]:
            return None
        index = frame[5] << 8 | frame[6]
        last = frame[4] == 0x00
        if sub == 0x01:
            self.saving[DATA * index:DATA * (index + 1)] = data
            if last:
                self.image = bytes(self.saving[:IMAGE_LEN]).ljust(IMAGE_LEN, b'\0')
                self.saving = bytearray()
                return HEAD + b'\x57\x02' + TAIL
            return frame[:9] + TAIL
        length = frame[7] << 8 | frame[8]
        if index == 0:
            self.firmware = bytearray()
        self.firmware[DATA * index:DATA * index + length] = data[:length]
        if last and self.firmware_out:
            with open(self.firmware_out, 'wb') as f:
                f.write(self.firmware)
        return frame[:9] + TAIL


def main():
    link = sys.argv[1]
    hub = Hub(sys.argv[2] if len(sys.argv) > 2 else None)
    master, slave = os.openpty()
    tty.setraw(slave)
    if os.path.lexists(link):
        os.remove(link)
    os.symlink(os.ttyname(slave), link)
    print(link, flush=True)
    buf = b''
    while True:
        ready, _, _ = select.select([master], [], [], 0.5)
        if not ready:
            buf = b''           # a broken frame is dropped once the line goes quiet
            continue
        buf += os.read(master, 4096)
        while len(buf) >= 6:
            if buf[:2] != HEAD:
                buf = buf[1:]
                continue
            length = hub.frame_length(buf)
            if length == 0:
                buf = buf[1:]
                continue
            if len(buf) < length:
                break
            frame, buf = buf[:length], buf[length:]
            reply = hub.answer(frame)
            if reply is not None:
                time.sleep(0.01)
                os.write(master, reply)


if __name__ == '__main__':
    main()
