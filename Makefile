# Builds the program and its tests with the dotnet SDK; they run under Mono with stubs/ptyserial.so
# preloaded, so that Mono's SerialPort opens the stand-in board's pseudo-terminal.

.PHONY: build test run

stubs/ptyserial.so: stubs/ptyserial.c
	gcc -shared -fPIC -Wall -o $@ $< -ldl

build:
	dotnet build src

test: stubs/ptyserial.so
	LD_PRELOAD=$(CURDIR)/stubs/ptyserial.so dotnet test tests

run: build stubs/ptyserial.so
	python3 stubs/board.py /tmp/ttyBOARD & board=$$!; \
	LD_PRELOAD=$(CURDIR)/stubs/ptyserial.so mono src/bin/Debug/net48/arduinoMonitor.exe; \
	kill $$board
