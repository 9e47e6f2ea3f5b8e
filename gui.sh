#!/usr/bin/env bash
# Starts the GUI tool (008), after ./build.sh and ./agent.sh start; under Xvfb where there is no
# display. Arguments go to the tool (/w:<width> /h:<height>).
cd "$(dirname "$0")"
export MONO_IOMAP=all
gui=008_TalreRixGuiTool/bin/Release/net48/TalreRix.GuiTool.exe
if [ -n "$DISPLAY" ]; then
    exec mono "$gui" "$@"
else
    exec xvfb-run -a -s "-screen 0 1280x900x24" mono "$gui" "$@"
fi
