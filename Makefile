# Builds the library (ZENTERENUnits/), the page and control classes (web/*/*.cs) and stubs/ into web/bin,
# and the NUnit tests under tests/ into build/.
MCS = mcs
REFS = -r:System.Web.dll -r:System.Data.dll -r:System.Xml.dll -r:System.Configuration.dll -r:System.Drawing.dll \
       -r:System.DirectoryServices.dll -r:Mono.Data.Sqlite.dll -r:ICSharpCode.SharpZipLib.dll
SRC = $(wildcard ZENTERENUnits/*.cs) $(filter-out web/form/f.cs, $(wildcard web/*/*.cs)) $(shell find stubs -name '*.cs')
DLL = web/bin/ZENTEREN.dll
TESTDLL = build/ZENTEREN.Tests.dll
TESTSRC = $(wildcard tests/*.cs)

all: $(DLL)

$(DLL): $(SRC)
	mkdir -p web/bin
	$(MCS) -sdk:4.5 -target:library -nowarn:436,618,612,219,168,414,649,169,162,1591 -out:$@ $(REFS) $(SRC)

$(TESTDLL): $(DLL) $(TESTSRC)
	mkdir -p build
	$(MCS) -sdk:4.5 -target:library -pkg:nunit -nowarn:436,618 -out:$@ $(REFS) -r:$(DLL) $(TESTSRC)

test: $(TESTDLL)
	bash tests/run.sh $(TESTDLL)

clean:
	rm -rf web/bin build

.PHONY: all test clean
