# Builds alarmdecodergui.exe, its four plug-in modules and the stand-ins in stubs/ into bin/.
MCS = mcs -debug -nowarn:618,169,649,414,219,67
GTK = -pkg:gtk-sharp-2.0
BIN = bin
MODULES = $(BIN)/modules
STUBS = $(BIN)/IgeMacIntegration.dll $(BIN)/OSXIntegration.Framework.dll $(BIN)/webkit-sharp.dll
EXE = $(BIN)/alarmdecodergui.exe
EXE_SRC = $(wildcard ad2usbgui/src/*.cs ad2usbgui/src/*/*.cs ad2usbgui/src/*/*/*.cs)
RES = ad2usbgui/resources
EXE_RES = -resource:$(RES)/BrileRel.ico,BrileRel.ico -resource:$(RES)/BrileRel-1.ico,BrileRel-1.ico \
	-resource:$(RES)/led-off.png,led-off.png -resource:$(RES)/unknown-icon.png,unknown-icon.png \
	-resource:$(RES)/log-icon.png,ad2usbgui.resources.log-icon.png \
	-resource:$(RES)/layout-icon.png,ad2usbgui.resources.layout-icon.png \
	-resource:$(RES)/items-icon.png,ad2usbgui.resources.items-icon.png
MODULE_DLLS = $(MODULES)/MyExample.dll $(MODULES)/keypad.dll $(MODULES)/MyStuff.dll $(MODULES)/webkit.dll
MODULE_REFS = $(GTK) -pkg:glade-sharp-2.0 -r:$(EXE)
TESTS = $(BIN)/tests.dll

all: $(EXE) $(MODULE_DLLS) $(BIN)/ptysignals.so

$(BIN)/ptysignals.so: stubs/ptysignals.c
	@mkdir -p $(BIN)
	gcc -shared -fPIC -o $@ $< -ldl

$(BIN)/%.dll: stubs/%.cs
	@mkdir -p $(BIN)
	$(MCS) -target:library $(GTK) -out:$@ $<

$(EXE): $(EXE_SRC) $(STUBS) $(wildcard $(RES)/*) ad2usbgui/alarmdecodergui.exe.config
	@mkdir -p $(BIN)/resources $(MODULES)
	$(MCS) -target:winexe -out:$@ $(GTK) -r:Mono.Posix -r:System.Configuration -r:System.Web \
		-r:ICSharpCode.SharpZipLib -r:$(BIN)/IgeMacIntegration.dll -r:$(BIN)/OSXIntegration.Framework.dll \
		$(EXE_RES) $(EXE_SRC)
	cp ad2usbgui/alarmdecodergui.exe.config $(BIN)/
	cp $(RES)/*.png $(BIN)/resources/

# Each module: its sources, its glade file embedded under its own name, its config and images.
define module
$(MODULES)/$(1).dll: $(EXE) $(wildcard $(2)/src/*)
	$(MCS) -target:library -out:$$@ $(MODULE_REFS) $(3) -resource:$(2)/src/$(4),$(4) $(wildcard $(2)/src/*.cs)
	cp $(2)/src/*.config $(MODULES)/ 2>/dev/null || true
	cp $(2)/resources/*.png $(BIN)/resources/ 2>/dev/null || true
endef
$(eval $(call module,MyExample,ad2usbguidynamicmodules/MyExample,,glade-example.glade))
$(eval $(call module,keypad,ad2usbguidynamicmodules/keypad,,glade-keypad.glade))
$(eval $(call module,MyStuff,ad2usbguidynamicmodules/MyStuff,-r:System.Xml,glade-mystuff.glade))
$(eval $(call module,webkit,ad2usbguidynamicmodules/webkit,-r:$(BIN)/webkit-sharp.dll,glade-webkit.glade))

$(TESTS): all $(wildcard tests/*.cs)
	$(MCS) -target:library -out:$@ $(MODULE_REFS) -pkg:nunit -r:System.Configuration -r:ICSharpCode.SharpZipLib -r:$(BIN)/webkit-sharp.dll \
		$(wildcard tests/*.cs)

test: $(TESTS)
	cd $(BIN) && xvfb-run -a env LD_PRELOAD=$$PWD/ptysignals.so nunit-console -nologo tests.dll

clean:
	rm -rf $(BIN)

.PHONY: all test clean
