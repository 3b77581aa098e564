"""Stand-in for the detection server: sends each client the lines of a frames file, over and over.

python3 stubs/detection_server.py FRAMES [PORT]   (listens on 127.0.0.1, port 53607 by default)
"""
import socket
import sys
import time

lines = open(sys.argv[1]).read().splitlines()
port = int(sys.argv[2]) if len(sys.argv) > 2 else 53607
with socket.create_server(("127.0.0.1", port)) as server:
    while True:
        client, _ = server.accept()
        with client:
            try:
                while True:
                    for line in lines:
                        client.sendall((line + "\n").encode())
                        if line == "end":
                            time.sleep(0.1)
            except OSError:
                pass
