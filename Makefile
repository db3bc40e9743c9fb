# Builds Blur, its tests and the stand-ins; `make test` runs the tests, `make start` starts Blur
# here under Xvfb with its stand-ins (see README.md).
OUT = src/bin/Debug/net48
TESTS = tests/bin/Debug/net48
DISPLAY ?= :99
export MONO_IOMAP = all
export LD_LIBRARY_PATH := $(CURDIR)/stubs/user32

build:
	$(MAKE) -C stubs/user32
	dotnet build tests/Blur.Tests.csproj
	# Mono runs Blur under a copy of itself named after the program, so that the process is
	# called Blur, as on Windows (its single-instance check looks for that name).
	cp /usr/bin/mono-sgen $(OUT)/Blur

# Ends with a plain "N passed, N failed" line taken from the xunit summary.
test: build
	cd $(TESTS) && { xvfb-run -a -s "-screen 0 1280x800x24" mono \
		"$$(dotnet nuget locals global-packages -l | sed 's/^global-packages: //')xunit.runner.console/2.9.3/tools/net472/xunit.console.exe" \
		Blur.Tests.dll -noshadow > test-output.txt 2>&1; status=$$?; cat test-output.txt; \
	sed -n 's/.*Total: \([0-9]*\), Errors: \([0-9]*\), Failed: \([0-9]*\), Skipped: \([0-9]*\).*/\1 \2 \3 \4/p' test-output.txt | \
		{ read total errors failed skipped && echo "$$((total - errors - failed - skipped)) passed, $$((errors + failed)) failed, $$skipped skipped"; }; \
	exit $$status; }

start: build
	(Xvfb $(DISPLAY) -screen 0 1280x800x24 >/dev/null 2>&1 &); sleep 1
	(python3 stubs/translate-server/server.py 8731 &)
	cd $(OUT) && DISPLAY=$(DISPLAY) ./Blur Blur.exe

.PHONY: build test start
