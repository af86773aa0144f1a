RUN ?= bin/run
# The registry key that Program.cs opens under HKEY_CLASSES_ROOT.
KEY := $(shell grep -o 'OpenSubKey."[^"]*' src/Program.cs | cut -d'"' -f2)
STUBS := bin/libinpout32.so bin/libuser32.so bin/libkernel32.so

all: bin/Program.exe $(STUBS) bin/Program.exe.config

bin:
	mkdir -p bin

bin/Program.exe: src/Program.cs | bin
	mcs -out:$@ $<

bin/lib%.so: stubs/%.c | bin
	gcc -shared -fPIC -o $@ $< $(if $(filter kernel32,$*),-liniparser)

bin/Program.exe.config: stubs/Program.exe.config | bin
	cp $< $@

run: export MONO_REGISTRY_PATH = $(abspath $(RUN))/registry
run: all
	mkdir -p $(RUN)/lpt
	test -f $(RUN)/csharp.ini || cp src/csharp.ini $(RUN)/
	csharp -e \
	  'Microsoft.Win32.Registry.ClassesRoot.CreateSubKey("$(KEY)").SetValue("INSTALLDIR", "$(abspath $(RUN))");'
	LPT_DIR=$(abspath $(RUN))/lpt mono bin/Program.exe

test: all
	bash tests/run.sh

.PHONY: all run test
