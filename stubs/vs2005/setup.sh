#!/usr/bin/env bash
# Stand-in for an installation of Visual Studio 2005, which is not rebuilt here.
# Usage: setup.sh ROOT
# Lays out ROOT/Common7/IDE/ with the stand-in devenv.exe.config and a devenv.exe that is a copy of
# Mono's xsd.exe (so the code generator reads devenv.exe.config and loads the installed extension),
# makes ROOT/Common7/IDE/PrivateAssemblies/, and writes the registry value InstallDir = ROOT/ under
# ROOT/registry, to be used with MONO_REGISTRY_PATH=ROOT/registry.
set -e
[ $# -eq 1 ] || { echo "usage: $0 ROOT" >&2; exit 2; }
here=$(cd "$(dirname "$0")" && pwd)
mkdir -p "$1"
root=$(cd "$1" && pwd)
ide="$root/Common7/IDE"
mkdir -p "$ide/PrivateAssemblies"
cp "$here/devenv.exe.config" "$ide/devenv.exe.config"
cp /usr/lib/mono/4.5/xsd.exe "$ide/devenv.exe"
values="$root/registry/LocalMachine/software/microsoft/visualstudio/8.0"
mkdir -p "$values"
printf '<values><value name="InstallDir" type="string">%s/</value></values>\n' "$root" > "$values/values.xml"
