# Build the tool, the pseudo-terminal helper and the tests; run them; start the tool with the hub stand-in.
STUB := $(CURDIR)/stubs/pty_modem.so
HUB_LINK ?= /tmp/ttyHUB0
export MONO_IOMAP := all

all: $(STUB)
	dotnet build src/RS485_HUB.csproj

$(STUB): stubs/pty_modem.c
	gcc -shared -fPIC -O2 -o $@ $< -ldl

test: $(STUB)
	LD_PRELOAD=$(STUB) xvfb-run -a dotnet test tests/RS485_HUB.Tests

run: all
	python3 stubs/hub_device.py $(HUB_LINK) $(HUB_LINK).firmware & \
	LD_PRELOAD=$(STUB) mono src/bin/Debug/net48/RS485_HUB.exe; kill $$!

.PHONY: all test run
