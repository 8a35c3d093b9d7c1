#!/usr/bin/env python3
"""Stand-in for the OptoSpin device, which these machines lack.

Opens a pseudo-terminal in raw mode, prints the path of its terminal end on one line, then answers
each command the way src/OptoSpinCOMInterface.cs expects the device to: IDENTIFY (00 40) gets
FF 02 01 05 (version 1.5), its last two bytes 200 ms after the first two, 00 00 gets nothing, any
other command gets error code 01 and a newline.
The bytes of one read are one command. Runs until it is ended.
"""
import os
import pty
import time
import tty

# The stub keeps its own terminal end open, so reads go on between the program's connections.
master, slave = pty.openpty()
tty.setraw(slave)
print(os.ttyname(slave), flush=True)

while True:
    command = os.read(master, 1024)
    if command == b"\x00\x40":
        os.write(master, b"\xff\x02")
        time.sleep(0.2)
        os.write(master, b"\x01\x05")
    elif command != b"\x00\x00":
        os.write(master, b"\x01\x0a")
