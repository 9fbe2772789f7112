# Builds OneFile.exe for net48 with Mono, and the Windows stand-in of stubs/ (see README.md)
SOURCES = $(wildcard src/*.cs)

all: bin/OneFile.exe bin/libADVAPI32.so

bin/OneFile.Form1.resources: src/Form1.resx src/pictureBox1.png src/Form1.ico
	mkdir -p bin
	resgen src/Form1.resx $@

bin/OneFile.exe: $(SOURCES) bin/OneFile.Form1.resources
	mcs -sdk:4.8 -target:winexe -r:System.Windows.Forms -r:System.Drawing -resource:bin/OneFile.Form1.resources,OneFile.Form1.resources -out:$@ $(SOURCES)

bin/libADVAPI32.so: stubs/windows.c
	mkdir -p bin
	gcc -shared -fPIC -O2 -Wall -Wl,-soname,libADVAPI32.so -o $@ $<

test: all
	xvfb-run -a tests/run

clean:
	rm -rf bin

.PHONY: all test clean
