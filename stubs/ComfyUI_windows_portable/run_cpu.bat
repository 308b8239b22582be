#!/bin/sh
# Stand-in for the portable ComfyUI's CPU launcher, not the real one: it starts the ComfyUI
# stand-in server (stubs/ComfyUI, built) with this folder's ComfyUI/input and ComfyUI/output.
# COMFYUI_PORT sets the port (default 8188); COMFYUI_EXE points at another ComfyUI.exe.
cd "$(dirname "$0")"
exe="${COMFYUI_EXE:-../ComfyUI/bin/Debug/net48/ComfyUI.exe}"
exec mono "$exe" --port "${COMFYUI_PORT:-8188}" --input ComfyUI/input --output ComfyUI/output
