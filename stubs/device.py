#!/usr/bin/env python3
"""Stand-in for the microcontroller that runs the task manager.

It serves a pseudo-terminal, linked at the path given (default /dev/ttyUSB9, a name that
Mono's SerialPort.GetPortNames() lists), and speaks the device's line protocol: every line ends
in CR LF, every command gets one "ACK:" reply computed from the stand-in's own task list,
"taskmgr" streams a task table ("<>" header, one line per task starting with two spaces) every
period, and a counting printf line, now and then followed by a blank line, comes every second.

    python3 device.py [PATH] [--encoding GB2312|UTF-8]

It runs until it is sent SIGTERM or SIGINT, and removes its link then.
"""
import argparse
import os
import select
import signal
import sys
import time
import tty

PRINTF_PERIOD = 1.0


class Device:
    def __init__(self, encoding):
        self.encoding = encoding
        self.period = 1.0
        self.running = False
        self.next_table = 0.0
        self.printf_count = 0
        # id: [name, priority, state, run ticks]
        self.tasks = {
            1: ["idle", 0, "ready", 0],
            2: ["led_blink", 3, "ready", 0],
            3: ["uart_rx", 5, "blocked", 0],
            4: ["sensor", 2, "ready", 0],
        }

    def command(self, line):
        """Returns the reply to one command line, without its CR LF."""
        words = line.split()
        if not words:
            return "ACK:error: empty command"
        cmd, args = words[0], words[1:]
        if cmd == "taskmgr":
            for a in args:
                if not a.startswith("/s=") or not a[3:].isdigit() or int(a[3:]) == 0:
                    return "ACK:error: usage: taskmgr [/s=MS]"
                self.period = int(a[3:]) / 1000.0
            if not self.running:
                self.running = True
                self.next_table = time.monotonic()
            return "ACK:taskmgr on, every %d ms" % round(self.period * 1000)
        if cmd == "exit":
            self.running = False
            return "ACK:taskmgr off"
        wanted = {"resume": 1, "suspend": 1, "reset": 1, "delete": 1, "clrblk": 1, "setpri": 2}
        if cmd not in wanted:
            return "ACK:error: unknown command '%s'" % cmd
        if len(args) != wanted[cmd] or not all(a.isdigit() for a in args):
            return "ACK:error: usage: %s ID%s" % (cmd, " PRIORITY" if cmd == "setpri" else "")
        tid = int(args[0])
        task = self.tasks.get(tid)
        if task is None:
            return "ACK:error: no task %d" % tid
        if cmd == "resume":
            if task[2] != "suspended":
                return "ACK:error: task %d is not suspended" % tid
            task[2] = "ready"
        elif cmd == "suspend":
            task[2] = "suspended"
        elif cmd == "reset":
            task[2], task[3] = "ready", 0
        elif cmd == "delete":
            del self.tasks[tid]
        elif cmd == "clrblk":
            if task[2] != "blocked":
                return "ACK:error: task %d is not blocked" % tid
            task[2] = "ready"
        else:
            task[1] = int(args[1])
        return "ACK:%s %s ok" % (cmd, " ".join(args))

    def table(self):
        """One table; each ready task runs in proportion to its priority plus one."""
        ready = [t for t in self.tasks.values() if t[2] == "ready"]
        slice_total = sum(t[1] + 1 for t in ready)
        for t in ready:
            t[3] += t[1] + 1
        lines = ["<> ID  NAME        PRI  STATE      CPU%   RUNS"]
        for tid in sorted(self.tasks):
            name, pri, state, runs = self.tasks[tid]
            cpu = 100.0 * (pri + 1) / slice_total if state == "ready" else 0.0
            lines.append("  %-3d %-11s %-4d %-10s %5.1f  %d" % (tid, name, pri, state, cpu, runs))
        return lines

    def printf(self):
        self.printf_count += 1
        lines = ["计数 count=%d" % self.printf_count]
        if self.printf_count % 3 == 0:
            lines.append("")
        return lines


def main():
    ap = argparse.ArgumentParser()
    ap.add_argument("path", nargs="?", default="/dev/ttyUSB9")
    ap.add_argument("--encoding", default="GB2312", choices=["GB2312", "UTF-8"])
    opts = ap.parse_args()

    master, slave = os.openpty()
    # Raw mode until the program sets its own; the slave stays open here so that the terminal
    # lives on while the program closes and reopens it.
    tty.setraw(slave)
    os.set_blocking(master, False)
    if os.path.lexists(opts.path):
        os.unlink(opts.path)
    os.symlink(os.ttyname(slave), opts.path)

    def stop(*_):
        if os.path.islink(opts.path):
            os.unlink(opts.path)
        sys.exit(0)

    signal.signal(signal.SIGTERM, stop)
    signal.signal(signal.SIGINT, stop)

    dev = Device(opts.encoding)

    def send(lines):
        data = "".join(line + "\r\n" for line in lines).encode(dev.encoding)
        try:
            os.write(master, data)
        except BlockingIOError:
            pass  # nobody reads the port and its buffer is full: the output is lost, as on a wire

    print("device on %s (%s)" % (opts.path, os.ttyname(slave)), flush=True)
    pending = b""
    next_printf = time.monotonic() + PRINTF_PERIOD
    while True:
        now = time.monotonic()
        due = [next_printf] + ([dev.next_table] if dev.running else [])
        readable, _, _ = select.select([master], [], [], max(0.0, min(due) - now))
        if readable:
            try:
                pending += os.read(master, 4096)
            except (BlockingIOError, OSError):
                pass
            while b"\n" in pending:
                raw, pending = pending.split(b"\n", 1)
                line = raw.rstrip(b"\r").decode(dev.encoding, "replace")
                send([dev.command(line)])
        now = time.monotonic()
        if dev.running and now >= dev.next_table:
            send(dev.table())
            dev.next_table = now + dev.period
        if now >= next_printf:
            send(dev.printf())
            next_printf = now + PRINTF_PERIOD


if __name__ == "__main__":
    main()
