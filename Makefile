# `make` builds both programs, the example and the stand-ins; `make test` also runs the tests.
SHELL := /bin/bash
.SHELLFLAGS := -o pipefail -c
export DOTNET_NOLOGO := 1
export DOTNET_CLI_TELEMETRY_OPTOUT := 1

all: stubs/mss32/libmss32.so
	dotnet build KlangKollektor/KlangKollektor.csproj
	dotnet build Xml2ResConverter/Xml2ResConverter.csproj
	dotnet build examples/UtilitiesExample/UtilitiesExample.csproj

stubs/mss32/libmss32.so: stubs/mss32/mss32.c
	gcc -Wall -O2 -shared -fPIC -o $@ $< -lmpg123

test: all
	dotnet test tests/Tests.csproj | tee tests/test.log
	@sed -n 's/.*Failed: *\([0-9]*\), Passed: *\([0-9]*\), Skipped: *\([0-9]*\).*/\2 passed, \1 failed, \3 skipped/p' tests/test.log

.PHONY: all test
