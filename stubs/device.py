#!/usr/bin/env python3
"""Stand-in for the network devices (hardware these machines lack), for the stand-in LAN of lan.sh.

Usage: device.py IP MAC PORT NETMASK GATEWAY [IP MAC PORT NETMASK GATEWAY ...]
Listens on UDP port 5000; answers a good read query (command 0x005F, DATA 02) with one answer
per device, and applies a good write (DATA 01 + NetInfo) to the device with that MAC. All answers
go by broadcast to port 5000. Bad CRC or unknown frames get no answer."""
import socket
import struct
import sys

CMD = 0x005F
NETINFO = struct.Struct("<4s6sH4s4s")  # IP, MAC, port (low byte first), netmask, gateway


def crc16(data):
    crc = 0xFFFF
    for byte in data:
        crc ^= byte
        for _ in range(8):
            crc = (crc >> 1) ^ 0x8408 if crc & 1 else crc >> 1
    return crc


def frame(addr, status, data):
    body = bytes([0xCF, addr, CMD >> 8, CMD & 0xFF, len(data) + 1, status]) + data
    return body + struct.pack(">H", crc16(body))


def main():
    args = sys.argv[1:]
    devices = []
    for i in range(0, len(args), 5):
        ip, mac, port, netmask, gateway = args[i:i + 5]
        devices.append([socket.inet_aton(ip), bytes.fromhex(mac.replace("-", "")), int(port),
                        socket.inet_aton(netmask), socket.inet_aton(gateway)])
    sock = socket.socket(socket.AF_INET, socket.SOCK_DGRAM)
    sock.setsockopt(socket.SOL_SOCKET, socket.SO_BROADCAST, 1)
    sock.bind(("", 5000))
    while True:
        data, _ = sock.recvfrom(2048)
        if (len(data) < 8 or data[0] != 0xCF or data[4] + 7 != len(data)
                or (data[2] << 8 | data[3]) != CMD or crc16(data[:-2]) != struct.unpack(">H", data[-2:])[0]):
            continue
        answers = []
        if data[4] == 1 and data[5] == 0x02:
            answers = [frame(n + 1, 0x00, b"\x02" + NETINFO.pack(*d)) for n, d in enumerate(devices)]
        elif data[4] == 1 + NETINFO.size and data[5] == 0x01:
            new = list(NETINFO.unpack(data[6:-2]))
            for n, d in enumerate(devices):
                if d[1] == new[1]:
                    d[:] = new
                    answers = [frame(n + 1, 0x00, b"\x01")]
        for answer in answers:
            sock.sendto(answer, ("255.255.255.255", 5000))


if __name__ == "__main__":
    main()
